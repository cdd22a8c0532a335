#region Usings
using IPETRONIK.IPEmotion.Acquisition.MalApi;
#endregion

namespace Profibus
{
	/// <summary>
	/// System node extension for a connector that holds a single system.
	/// </summary>
	public class PROFIusbSystem : IMalNodeExtension
	{
		#region Fields
		private IMalNode malNode;
		#endregion
		#region IMalNodeExtension members
		
		/* Creation of a new configuration */
		public void InitAfterUserCreate()
		{
			var extension = malNode.Extension;
			if (extension == null)
				return;
			//System is created once and the connector has only the System as child
			extension.MalNode.SetParameter("deviceId", 0);
		}
		
		/* Loading a configuration/binary configuration */
		public void InitAfterLoad()
		{}
				
		public void CleanupBeforeUserDelete()
		{}
		
		public IMalNode MalNode
		{
			set { malNode = value; }
			get { return malNode; }
		}
		#endregion
		#region Methods
		public string ValidateDeviceId(object newValue)
		{
			return string.Empty;
		}
		#endregion
	}
}

#region Usings
using IPETRONIK.IPEmotion.Acquisition.MalApi;
#endregion

namespace Profibus
{
	/// <summary>
	/// System node extension that numbers each new system by its position under the parent.
	/// </summary>
	public class IsProSystem : IMalNodeExtension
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
			//System was added in the child list of current parent 
			extension.MalNode.SetParameter("deviceId", extension.MalNode.ParentMalNode.ChildMalNodeList.Count);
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

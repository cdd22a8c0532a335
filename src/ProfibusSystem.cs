/*
 * System node extension that only stores its node through MalNode, with creation, load and delete
 * hooks that do nothing.
 */
#region Usings
using IPETRONIK.IPEmotion.Acquisition.MalApi;
#endregion

namespace Profibus
{
	public class ProfibusSystem : IMalNodeExtension
	{
		#region Fields
		private IMalNode malNode;
		#endregion
		#region IMalNodeExtension members
		
		/* Creation of a new configuration */
		public void InitAfterUserCreate()
		{}
		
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
	}
}

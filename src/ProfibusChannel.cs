/*
 * Gives a newly created channel a name that no other channel in the configuration holds. A name of
 * the form base-suffix becomes base-1, base-2 and so on, and the first free one is kept.
 */
#region Usings
using System;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
#endregion

namespace Profibus
{
	public class ProfibusChannel : IMalNodeExtension
	{
		#region members
		private IMalNode malNode;
		#endregion
		#region IMalNodeExtension Members
		public void InitAfterUserCreate()
		{
			// Assign a valid name
			string name = malNode.Name;
			string[] parts = name.Split("-".ToCharArray());
			// Names with no hyphen or with more than one are left unchanged.
			if (parts.Length == 2)
			{
				string baseName = parts[0];
				int id = 1;
				var channels = malNode.MalConfiguration.GetChannelList();
				string currentName;
				do
				{
					currentName = baseName + "-" + id;
					bool found = false;
					foreach (var channel in channels)
					{
						// The node itself is ignored, so its own name never counts as taken. Each
						// clash moves to the next id and rescans all channels.
						if (channel.Name.Equals(currentName) && channel != malNode)
						{
							++id;
							found = true;
							break;
						}
					}
					if (!found) break;
				} while(true);
				malNode.Name = currentName;
			}
		}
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

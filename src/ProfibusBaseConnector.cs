/*
 * Backs a Profibus connector node. It rejects a DP address that a child node already holds, and it
 * hides or shows child nodes when the bus subscriber type switches between master and slave. It
 * also limits when a slave may be added. GetAllDpAdresses collects the distinct byte DP addresses
 * of a connector's children, and slave nodes use it as well.
 */
#region Usings
using System.Collections.Generic;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
#endregion

namespace Profibus
{
	public class ProfibusBaseConnector : IMalNodeExtension
	{
		#region Constants
		public const int MASTER = 0;
		public const int SLAVE = 1;
		public const int MAX_DP = 125;
		#endregion

		#region Fields
		private IMalNode malNode;
		#endregion
		#region IMalNodeExtension Members
		public void InitAfterUserCreate()
		{}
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
		public string ValidateDpAddress(object newValue)
		{
			// Only the child addresses are compared here, so the connector's own dpAddress is not
			// treated as taken.
			byte dpAddress = (byte)newValue;
			if (GetAllDpAdresses(malNode, null, false).Contains(dpAddress))
			{
				return Configuration.Resources.DpAllreadyUsedMessage;
			}
			return string.Empty;
		}

		/// <summary>
		/// In slave mode, every child after the first is hidden, and a Slave node is added if there
		/// are no children. In master mode, all children become visible again.
		/// </summary>
		public void NotifyBusSubscriberType(object newValue)
		{
			int count = malNode.ChildMalNodeList.Count;
			sbyte busSubscriberType = (sbyte)newValue;
			if (busSubscriberType == SLAVE) // slave
			{
				if (malNode.ChildMalNodeList.Count > 1)
				{
					// GetRange(1, count - 1) skips the first child, so with 3 children only
					// children 1 and 2 are hidden.
					foreach (IMalNode node in malNode.ChildMalNodeList.GetRange(1, count - 1))
					{
						node.Visible = false;
					}
				}	
				if (malNode.ChildMalNodeList.Count == 0)
				{
					malNode.AddComponent("Slave");
				}
			}
			else // master
			{
				foreach (IMalNode node in malNode.ChildMalNodeList)
				{
					node.Visible = true;
				}
			}
		}
		
		/// <summary>
		/// A master accepts any new node, but a slave connector accepts one only while it has no
		/// children.
		/// </summary>
		public bool ValidateAddSlave(string strType)
		{
			sbyte busSubscriberType = (sbyte)malNode.GetParameter("busSubscriberType");
			return busSubscriberType == MASTER || malNode.ChildMalNodeList.Count == 0;
		}

		/// <summary>
		/// Children whose dpAddress is not a byte, and the excluding node, are skipped. Each
		/// address appears once, and the connector's own address, when included, is the first
		/// entry.
		/// </summary>
		public static List<byte> GetAllDpAdresses(IMalNode connector, IMalNode excluding, bool includingConnector)
		{
			var dpAddresses = new List<byte>();
			if (includingConnector)
			{
				dpAddresses.Add((byte)connector.GetParameter("dpAddress"));
			}
			foreach (IMalNode node in connector.ChildMalNodeList)
			{
				if (node != excluding && node.GetParameter("dpAddress") is byte)
				{
					var dpad = (byte)node.GetParameter("dpAddress");
					if (!dpAddresses.Contains(dpad))
					{
						dpAddresses.Add(dpad);
					}
				}
			}
			return dpAddresses;
		}
		#endregion
	}
}

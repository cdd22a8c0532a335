/*
 * Backs a Profibus module node by checking the manufacturer data text and creating channels from
 * the module's configuration bytes. GenerateStandardChannels takes a set of nodes and, for each
 * one whose extension is a ProfibusModule, reads configBase, configExtend1 and configExtend2. From
 * these it works out how many output and input channels the bytes describe and adds that many
 * Channel components under the module. The counts are swapped when the connector two levels up is
 * not a master.
 */
#region Usings
using System;
using System.Globalization;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
#endregion

namespace Profibus
{
	public class ProfibusModule : IMalNodeExtension
	{
		#region members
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
		public string ValidateConfigBase(object newValue)
		{
			return string.Empty;
		}
		public void NotifyConfigBase(object newValue)
		{}
		public string ValidateConfigExtend1(object newValue)
		{
			return string.Empty;
		}
		public string ValidateConfigExtend2(object newValue)
		{
			return string.Empty;
		}
		/// <summary>
		/// Empty or whitespace-only text is accepted. Otherwise each comma-separated part must
		/// parse as a hex byte: "0A,FF" passes, while "100" overflows and "G1" fails to parse, and
		/// both of those return the error message.
		/// </summary>
		public string ValidateManufacturerData(object newValue)
		{
			if (((String)newValue).Trim().Length == 0)
			{
				return string.Empty;
			}
			var aValues = ((String)newValue).Split(',');

			try
			{
				foreach (var value in aValues)
				{
					byte.Parse(value, NumberStyles.HexNumber);
				}
			}
			catch (FormatException)
			{
				return Configuration.Resources.WrongUserParameterMessage;
			}
			catch (OverflowException)
			{
				return Configuration.Resources.WrongUserParameterMessage;
			}
			
			return string.Empty;
		}
		public string GenerateStandardChannels(IMalNode[] nodes)
		{
			foreach (IMalNode node in nodes)
			{
				var module = node.Extension as ProfibusModule;
				if (module != null)
				{
					module.DoGenerateStandardChannels();
				}
			}
			return string.Empty;
		}
		private void DoGenerateStandardChannels()
		{
			// Each parameter is unboxed straight to byte, so each one must hold a byte value.
			var cBase = (byte)MalNode.GetParameter("configBase");
			var cExtend1 = (byte)MalNode.GetParameter("configExtend1");
			var cExtend2 = (byte)MalNode.GetParameter("configExtend2");
			// Calculate number of inputs and outputs
			byte outs = 0;
			byte ins = 0;
			var outsFloat = false;
			var insFloat = false;
			// Special Format
			if ((cBase & 0x30) == 0) // standard moduls
			{
				if ((cBase & 0x40) > 0)
				{
					outs = (byte) ((cExtend1 & 0x3F) + 1);
					if ((cExtend1 & 0x40) > 0)
					{
						outsFloat = true;
					}
				}
				if ((cBase & 0x80) > 0)
				{
					ins = (byte) ((cExtend2 & 0x3F) + 1);
					if ((cExtend2 & 0x40) > 0)
					{
						insFloat = true;
					}
				}
			}
			else // special moduls
			{
				// Here the low four bits plus one give the count for outputs when bit 4 is set and
				// for inputs when bit 5 is set, so configBase 0x37 yields 8 of each.
				if ((cBase & 0x10) > 0)
				{
					outs = (byte) ((cBase & 0xF) + 1);
				}
				if ((cBase & 0x20) > 0)
				{
					ins = (byte) ((cBase & 0xF) + 1);
				}
				if ((cBase & 0x40) > 0)
				{
					outsFloat = true;
					insFloat = true;
				}
			}
			// handle the Direction-Variable
			var busType = malNode.ParentMalNode.ParentMalNode.GetParameter("busSubscriberType");
			// Any subscriber type other than MASTER swaps the counts and the float flags, so a
			// slave module's inputs become outputs and its outputs become inputs.
			if ((sbyte)busType != ProfibusBaseConnector.MASTER)
			{
				// slave
				// exchange the direction-conditions
				var tmp = ins; ins = outs; outs = tmp;
				var btmp = insFloat; insFloat = outsFloat; outsFloat = btmp;
			}
			// Create Channels
			
			// Outputs
			for (byte count=0; count<outs; count++)
			{
				// Output channels are added before input channels, and each one is set active with
				// type DT_FP4BYTE.
				var channel = (IMalPacket)malNode.AddComponent("Channel");
				channel.Active = true;
				channel.DataType = outsFloat ? DataType.DT_FP4BYTE : DataType.DT_FP4BYTE;
			}
			// Inpus
			for (byte count=0; count<ins; count++)
			{
				var channel = (IMalPacket)malNode.AddComponent("Channel");
				channel.Active = true;
				channel.DataType = insFloat ? DataType.DT_FP4BYTE : DataType.DT_FP4BYTE;
			}			
		}
		#endregion
	}
}

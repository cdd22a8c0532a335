/*
 * Backs a Profibus slave node by picking a free DP address on creation, checking a changed DP
 * address and the user parameter text, and importing settings from a GSD text file. ImportGsd
 * reads the file and pulls key = value lines through ReadGsdValue and its integer wrappers. It
 * then writes to the node the ident number, the user parameter bytes as comma-separated hex, the
 * freeze and sync flags, and a vendor-plus-model name. ProfibusBaseConnector.GetAllDpAdresses
 * supplies the addresses already held by the parent connector and the other children.
 */
#region usings
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
#endregion

namespace Profibus
{
	public class ProfibusSlave : IMalNodeExtension
	{
		#region Members
		private IMalNode malNode;

		public void InitAfterUserCreate()
		{
			var aDpAds = ProfibusBaseConnector.GetAllDpAdresses(malNode.ParentMalNode, malNode, true);
			byte dpad = 1;
			// The search starts at 1 and takes the first address that neither the parent nor a
			// sibling holds. If 1 through 124 are all taken, the loop stops at MAX_DP, 125, even
			// if that address is taken too.
			while (aDpAds.Contains(dpad) && dpad < ProfibusBaseConnector.MAX_DP)
			{
				++dpad;
			}
			malNode.SetParameter("dpAddress", dpad);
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
		#region Methods
		public string ValidateDpAddress(object newValue)
		{
			byte dpAddress = (byte)newValue;
			// Unlike the connector's check, this one treats the parent's own address as taken and
			// ignores this node's current address.
			if (ProfibusBaseConnector.GetAllDpAdresses(malNode.ParentMalNode, malNode, true).Contains(dpAddress))
			{
				return Configuration.Resources.DpAllreadyUsedMessage;
			}
			return string.Empty;
		}
		public void NotifyWatchdogEnabled(object newValue)
		{}		

		public string ValidateUserParameter(object newValue)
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
		public string ImportGsd(string sFilename)
		{
			// Gsd-File einlesen
			string sContent;
			// A missing file is read as empty text, so every key comes back empty or 0 and the
			// node is still updated, ending with the name " ".
			if (File.Exists(sFilename))
			{
				StreamReader oStream = new StreamReader(sFilename, Encoding.Default);
				sContent = oStream.ReadToEnd();
				oStream.Close();
			}
			else
			{
				sContent = "";
			}
			// IdentNumber auslesen
			var iIdent = ReadGsdIntValue("Ident_Number", sContent);
			malNode.SetParameter("identNumber", iIdent);
		
			// Modular station
			ReadGsdIntValue("Modular_Station", sContent);
		
			// User Prms auslesen
			var iUserLen = ReadGsdIntValue("User_Prm_Data_Len", sContent);
			// If User_Prm_Data_Len is zero, missing or unparsable, Max_User_Prm_Data_Len is used
			// instead.
			if (iUserLen == 0)
			{
				iUserLen = ReadGsdIntValue("Max_User_Prm_Data_Len", sContent);
			}
			var iUserDataList = ReadGsdIntList("User_Prm_Data", sContent);
			// Without a User_Prm_Data list, each Ext_User_Prm_Data_Const(i) entry is copied in
			// starting at offset i, and values past iUserLen are dropped. For example, with
			// iUserLen 4, a (2) entry of 0x10,0x20,0x30 fills only indexes 2 and 3.
			if (iUserDataList.Length == 0)
			{
				// Max_User_Prm_Data_Len-Byte aus User_Prm_Data\s*\(\d\) rauslesen
				iUserDataList = new int[iUserLen];
				for (int i = 0; i < iUserLen; i++)
				{
					var iBuffer = ReadGsdIntList("Ext_User_Prm_Data_Const\\s*\\("+i+"\\)", sContent);
					for (int y = 0; y < iBuffer.Length; y++)
					{
						if (i + y < iUserDataList.Length)
						{
							iUserDataList[i + y] = iBuffer[y];
						}
						
					}
				}			
			}
			string sUserParameter = "";
			// Writes iUserLen hex values without leading zeros, e.g. 10,0,255 becomes "A,0,FF"; values
			// missing from a shorter list are written as 0.
			for (int i = 0; i < iUserLen; i++)
			{
				if (i > 0)
				{
					sUserParameter += ",";
				}
				sUserParameter += (i < iUserDataList.Length ? iUserDataList[i] : 0).ToString("X");
			}
			malNode.SetParameter("userParameter", sUserParameter);

			// Freeze_Mode_supp
			bool bFreeze = ReadGsdIntValue("Freeze_Mode_supp", sContent) == 1;
			// Sync_Mode_supp
			bool bSync = ReadGsdIntValue("Sync_Mode_supp", sContent) == 1;
			// Disable Freeze
			if (!bFreeze)
			{
				// A mode counts as supported only when its value is exactly 1, and a supported
				// mode leaves the node's existing flag unchanged.
				malNode.SetParameter("freezeEnabled", false);
			}
			// Disable Sync
			if (!bSync)
			{
				malNode.SetParameter("syncEnabled", false);
			}
			// Modelname?
			string sModelName = ReadGsdValue("Model_Name", sContent).Replace("\"", "");
			// Vendor?
			string sVendorName = ReadGsdValue("Vendor_Name", sContent).Replace("\"", "");
			// Set Slave-Name
			malNode.Name = sVendorName + " " + sModelName;
			// Model_Name and Vendor_Name have their quote characters removed before being joined
			// with a space.
			return "";
		}
		public string ReadGsdValue(string sKey, string sContent)
		{
			// sKey is used as a regex pattern, which is how the Ext_User_Prm_Data_Const pattern
			// with an index works; the key must start its line and the first match wins.
			Regex oRx = new Regex("^\\s*" + sKey + "\\s*=\\s*([^\r\n]*)", RegexOptions.Multiline);
			Match oMatch = oRx.Match(sContent);
			if (oMatch.Success)
			{
				return oMatch.Groups[1].Value;
			}
			else
			{
				return "";
			}
		}
		
		/// <summary>
		/// Values starting with 0x or 0X are parsed as hex, and any other value as a decimal
		/// number, so "0x1234" gives 4660. A missing key or unparsable text is traced and returns
		/// 0.
		/// </summary>
		public int ReadGsdIntValue(string sKey, string sContent)
		{
			try
			{
				string sValue = ReadGsdValue(sKey, sContent);
				if (sValue.Trim().StartsWith("0x") || sValue.Trim().StartsWith("0X"))
				{
					return Int32.Parse(sValue.Substring(2), NumberStyles.HexNumber);
				}
				else
				{
					return Int32.Parse(sValue, NumberStyles.Number);
				}
			}
			catch (FormatException oFormatException)
			{
				malNode.TraceInformation(String.Format("ReadGsdIntValue: {0}", oFormatException));
				return 0;
			}
		}
				
		/// <summary>
		/// Each comma-separated part is parsed the same way as in ReadGsdIntValue. One bad part, or
		/// a missing key, makes the whole result an empty array, which ImportGsd treats as absent.
		/// </summary>
		public int[] ReadGsdIntList(string sKey, string sContent)
		{
			try
			{
				string sValue = ReadGsdValue(sKey, sContent);
				string[] sValues = sValue.Split(',');
				int[] iValues = new int[sValues.Length];
				int i = 0;
				foreach (string sSingleValue in sValues)
				{
					if (sSingleValue.Trim().StartsWith("0x") || sSingleValue.Trim().StartsWith("0X"))
					{
						iValues[i] = Int32.Parse(sSingleValue.Trim().Substring(2), NumberStyles.HexNumber);
					}
					else
					{
						iValues[i] = Int32.Parse(sSingleValue, NumberStyles.Number);
					}
					i++;
				}
				return iValues;
			}
			catch (FormatException)
			{
				return new int[0];
			}
		}
		#endregion
	}
}

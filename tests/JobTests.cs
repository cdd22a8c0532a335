/*
 * Runs the plug-in's jobs end to end through Program.Execute, using the same command lines a user
 * would type, on a fresh configuration built from Components.xml. Connector builds the shared
 * base: an IsProSystem at "0" with an IsProConnector at "0/0", then runs any extra lines. Run
 * concatenates the printed answers, so one assertion can check several commands at once. The
 * expected results are read back from node parameters, names and visibility via Find and
 * GetParameter.
 */
#region Usings
using System;
using System.IO;
using System.Linq;
using Host;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
using Profibus.Example;
using Xunit;
#endregion

namespace Profibus.Tests
{
	/// <summary>
	/// The jobs, run through the start's commands on a configuration made from Components.xml.
	/// </summary>
	public class JobTests
	{
		#region Helpers
		/// <summary>
		/// Refusal messages exactly as the validators return them, with the "\n" that Execute
		/// appends; the wording is kept as-is.
		/// </summary>
		private const string Used = "This dp address is allready used by one of the slaves.\n";
		private const string WrongList = "User Parameters must be a list of hex-byte-values separated through ','\n";

		/// <summary>
		/// The output of the setup commands is discarded; a test that cares about an answer runs
		/// that command separately.
		/// </summary>
		private static MalConfiguration Connector(params string[] lines)
		{
			var configuration = new MalConfiguration(Path.Combine(AppContext.BaseDirectory, "Components.xml"));
			Run(configuration, new[] { "add / IsProSystem", "add 0 IsProConnector" }.Concat(lines).ToArray());
			return configuration;
		}

		private static string Run(MalConfiguration configuration, params string[] lines)
		{
			return string.Concat(lines.Select(line => Program.Execute(configuration, line)));
		}

		/// <summary>
		/// Writes the GSD text to a temporary file, imports it into the first slave at "0/0/0",
		/// then deletes the file. The slave must already exist.
		/// </summary>
		private static IMalNode Slave(MalConfiguration configuration, string gsd)
		{
			var file = Path.GetTempFileName();
			File.WriteAllText(file, gsd);
			Run(configuration, "import 0/0/0 " + file);
			File.Delete(file);
			return Program.Find(configuration, "0/0/0");
		}
		#endregion

		[Fact]
		public void IsProSystemsAreNumberedByPositionPROFIusbByZero()
		{
			var configuration = Connector("add / IsProSystem", "add / PROFIusbSystem");
			// The root's children are the Connector's IsProSystem, a second IsProSystem and a
			// PROFIusbSystem. The IsPro systems get 1 and 2 by position, and the PROFIusb system
			// gets 0.
			Assert.Equal(new object[] { 1, 2, 0 }, configuration.Root.ChildMalNodeList.Select(node => node.GetParameter("deviceId")));
		}

		[Fact]
		public void ConnectorRefusesAddressOfItsSlaves()
		{
			var configuration = Connector("add 0/0 Slave");
			// The only slave holds address 1, so 1 is refused for the connector, while 5 is
			// accepted and stored as a byte.
			Assert.Equal(Used, Run(configuration, "set 0/0 dpAddress 1"));
			Assert.Equal("", Run(configuration, "set 0/0 dpAddress 5"));
			Assert.Equal((byte)5, Program.Find(configuration, "0/0").GetParameter("dpAddress"));
		}

		[Fact]
		public void SlaveModeHidesAllButFirstChildAndAddsOneWhereNone()
		{
			// busSubscriberType 1 (slave mode) with two slaves hides the second. Setting 0 shows
			// both again. A connector with no slaves switched to 1 gets exactly one child added.
			var configuration = Connector("add 0/0 Slave", "add 0/0 Slave", "set 0/0 busSubscriberType 1");
			var children = Program.Find(configuration, "0/0").ChildMalNodeList;
			Assert.Equal(new[] { true, false }, children.Select(node => node.Visible));
			Run(configuration, "set 0/0 busSubscriberType 0");
			Assert.Equal(new[] { true, true }, children.Select(node => node.Visible));
			Assert.Single(Program.Find(Connector("set 0/0 busSubscriberType 1"), "0/0").ChildMalNodeList);
		}

		[Fact]
		public void SlaveConnectorWithChildRefusesSlaveMasterAccepts()
		{
			var configuration = Connector("add 0/0 Slave", "set 0/0 busSubscriberType 1");
			// In slave mode with a child, ValidateAddSlave refuses. Back in mode 0, the add
			// succeeds and prints the second child's path.
			Assert.Equal("cannot add Slave\n", Run(configuration, "add 0/0 Slave"));
			Run(configuration, "set 0/0 busSubscriberType 0");
			Assert.Equal("0/0/1\n", Run(configuration, "add 0/0 Slave"));
		}

		[Fact]
		public void NewSlaveTakesLowestFreeAddress()
		{
			var configuration = Connector("set 0/0 dpAddress 2", "add 0/0 Slave", "add 0/0 Slave", "add 0/0 Slave");
			// With the connector at 2, each new slave takes the lowest address not in use: 1, then
			// 3, then 4.
			Assert.Equal(new object[] { (byte)1, (byte)3, (byte)4 }, Program.Find(configuration, "0/0").ChildMalNodeList.Select(node => node.GetParameter("dpAddress")));
		}

		[Fact]
		public void SlaveRefusesAddressOfConnectorOrOtherSlaveAcceptsOwn()
		{
			var configuration = Connector("set 0/0 dpAddress 2", "add 0/0 Slave", "add 0/0 Slave");
			// Slaves hold 1 and 3. The first slave is refused 2 (the connector) and 3 (the other
			// slave) but may set its own 1 again.
			Assert.Equal(Used, Run(configuration, "set 0/0/0 dpAddress 2"));
			Assert.Equal(Used, Run(configuration, "set 0/0/0 dpAddress 3"));
			Assert.Equal("", Run(configuration, "set 0/0/0 dpAddress 1"));
		}

		[Fact]
		public void UserParameterMustBeHexBytes()
		{
			var configuration = Connector("add 0/0 Slave");
			// Both commands are refused in one Run: "ZZ" is not hex and "100" does not fit a byte,
			// so the message appears twice. An accepted list is stored as typed, and a trailing
			// space stores "".
			Assert.Equal(WrongList + WrongList, Run(configuration, "set 0/0/0 userParameter 0A,ZZ", "set 0/0/0 userParameter 100"));
			Assert.Equal("", Run(configuration, "set 0/0/0 userParameter 0A,FF"));
			Assert.Equal("0A,FF", Program.Find(configuration, "0/0/0").GetParameter("userParameter"));
			Assert.Equal("", Run(configuration, "set 0/0/0 userParameter "));
			Assert.Equal("", Program.Find(configuration, "0/0/0").GetParameter("userParameter"));
		}

		[Fact]
		public void ImportGsdReadsHexAndDecimalValuesPaddedToFixedLength()
		{
			// 0x0A,0,255 becomes "A,0,FF": uppercase hex without leading zeros, padded with 0 to
			// User_Prm_Data_Len 4. Sync_Mode_supp 1 sets syncEnabled; freeze stays false. The name
			// is vendor and model joined by a space.
			var slave = Slave(Connector("add 0/0 Slave"), "Vendor_Name = \"Acme\"\nModel_Name = \"IO 8\"\nIdent_Number = 0x1234\nSync_Mode_supp = 1\nMax_User_Prm_Data_Len = 5\nUser_Prm_Data_Len = 4\nUser_Prm_Data = 0x0A,0,255\n");
			Assert.Equal(0x1234, slave.GetParameter("identNumber"));
			Assert.Equal("A,0,FF,0", slave.GetParameter("userParameter"));
			Assert.Equal(false, slave.GetParameter("freezeEnabled"));
			Assert.Equal(true, slave.GetParameter("syncEnabled"));
			Assert.Equal("Acme IO 8", slave.Name);
		}

		[Fact]
		public void ImportGsdBuildsUserParameterFromConstantsWhereListHasBadPart()
		{
			// "zz" spoils the list, so the value is built from the constants instead: 1,2 at
			// offset 0 and 16 (hex 10) at offset 2, padded to length 4.
			var slave = Slave(Connector("add 0/0 Slave"), "Max_User_Prm_Data_Len = 4\nUser_Prm_Data = 0x01,zz\nExt_User_Prm_Data_Const(0) = 0x01,0x02\nExt_User_Prm_Data_Const(2) = 16\n");
			Assert.Equal("1,2,10,0", slave.GetParameter("userParameter"));
		}

		[Fact]
		public void ImportGsdReadsMissingFileAsEmpty()
		{
			// A random name makes the file surely absent. The defaults follow, and the name is " "
			// because an empty vendor and an empty model are joined by a space.
			var configuration = Connector("add 0/0 Slave", "import 0/0/0 " + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
			var slave = Program.Find(configuration, "0/0/0");
			Assert.Equal(new object[] { 0, "", false, false }, new[] { "identNumber", "userParameter", "freezeEnabled", "syncEnabled" }.Select(slave.GetParameter));
			Assert.Equal(" ", slave.Name);
		}

		[Fact]
		public void ManufacturerDataMustBeHexBytes()
		{
			var configuration = Connector("add 0/0 Slave", "add 0/0/0 Module");
			Assert.Equal(WrongList, Run(configuration, "set 0/0/0/0 manufacturerData 0A,ZZ"));
			Assert.Equal("", Run(configuration, "set 0/0/0/0 manufacturerData 0A,FF"));
			Assert.Equal("0A,FF", Program.Find(configuration, "0/0/0/0").GetParameter("manufacturerData"));
		}

		[Fact]
		public void GenerateStandardChannelsCountsFromConfigBytesWithUniqueNames()
		{
			// generate is called on module 0 with the nodes [module 0, connector, module 1].
			// Module 0 (bytes 192, 1, 2) gets 5 channels and module 1 (51) gets 8. The 13 names
			// are unique across the configuration.
			var configuration = Connector("add 0/0 Slave", "add 0/0/0 Module", "add 0/0/0 Module",
				"set 0/0/0/0 configBase 192", "set 0/0/0/0 configExtend1 1", "set 0/0/0/0 configExtend2 2", "set 0/0/0/1 configBase 51",
				"generate 0/0/0/0 0/0 0/0/0/1");
			var channels = configuration.GetChannelList();
			Assert.Equal(Enumerable.Range(1, 13).Select(id => "Channel-" + id), channels.Select(channel => channel.Name));
			Assert.Equal(new[] { 5, 8 }, Program.Find(configuration, "0/0/0").ChildMalNodeList.Select(module => module.ChildMalNodeList.Count));
			Assert.All(channels, channel => Assert.True(channel.Active && channel.DataType == DataType.DT_FP4BYTE));
		}

		[Fact]
		public void EditsWithoutActionAreSet()
		{
			// Each of these sets prints nothing, and the value is stored in the type the parameter
			// already had: int, bool and byte.
			var configuration = Connector("add 0/0 Slave", "add 0/0/0 Module",
				"set 0 deviceId 7", "set 0/0/0 watchdogEnabled true", "set 0/0/0/0 configBase 3", "set 0/0/0/0 configExtend1 4", "set 0/0/0/0 configExtend2 5");
			Assert.Equal(7, Program.Find(configuration, "0").GetParameter("deviceId"));
			Assert.Equal(true, Program.Find(configuration, "0/0/0").GetParameter("watchdogEnabled"));
			Assert.Equal(new object[] { (byte)3, (byte)4, (byte)5 }, new[] { "configBase", "configExtend1", "configExtend2" }.Select(Program.Find(configuration, "0/0/0/0").GetParameter));
		}
	}
}

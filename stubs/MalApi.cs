// Stand-in for the host program's node API, which can't be had here: the members that the plug-in calls.
#region Usings
using System.Collections.Generic;
using IPETRONIK.Shared.Types;
#endregion

namespace IPETRONIK.IPEmotion.Acquisition.MalApi
{
	public interface IMalNodeExtension
	{
		void InitAfterUserCreate();
		void InitAfterLoad();
		void CleanupBeforeUserDelete();
		IMalNode MalNode { get; set; }
	}

	public interface IMalNode
	{
		string Name { get; set; }
		bool Visible { get; set; }
		IMalNode ParentMalNode { get; }
		List<IMalNode> ChildMalNodeList { get; }
		IMalNodeExtension Extension { get; }
		IMalConfiguration MalConfiguration { get; }
		object GetParameter(string name);
		void SetParameter(string name, object value);
		IMalNode AddComponent(string type);
		void TraceInformation(string message);
	}

	public interface IMalPacket : IMalNode
	{
		bool Active { get; set; }
		DataType DataType { get; set; }
	}

	public interface IMalConfiguration
	{
		List<IMalPacket> GetChannelList();
	}
}

namespace IPETRONIK.Shared.Types
{
	public enum DataType
	{
		DT_FP4BYTE
	}
}

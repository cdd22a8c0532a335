// Stand-in for the host program's in-memory configuration: it creates the nodes of the component types
// that Components.xml describes, each with its parameters and the extension class that serves it.
#region Usings
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
#endregion

namespace Host
{
	/// <summary>
	/// A configuration with a root node.
	/// </summary>
	public class MalConfiguration : IMalConfiguration
	{
		#region Fields
		private readonly XElement components;
		#endregion
		public MalConfiguration(string componentsFile)
		{
			components = XElement.Load(componentsFile);
			Root = new MalNode(this, null, "Root");
		}
		public MalNode Root { get; private set; }
		#region Methods
		public List<IMalPacket> GetChannelList()
		{
			var channels = new List<IMalPacket>();
			Collect(Root, channels);
			return channels;
		}
		private static void Collect(IMalNode node, List<IMalPacket> channels)
		{
			foreach (var child in node.ChildMalNodeList)
			{
				if (child is IMalPacket)
				{
					channels.Add((IMalPacket)child);
				}
				Collect(child, channels);
			}
		}
		/// <summary>
		/// The node is the parent's last child before its extension's InitAfterUserCreate runs.
		/// </summary>
		internal IMalNode Create(string type, MalNode parent)
		{
			var component = components.Elements("component").Single(c => (string)c.Attribute("type") == type);
			var node = (string)component.Attribute("packet") == "true" ? new MalPacket(this, parent, type) : new MalNode(this, parent, type);
			node.Name = (string)component.Attribute("name") ?? type;
			foreach (var parameter in component.Elements("parameter"))
			{
				var valueType = System.Type.GetType("System." + (string)parameter.Attribute("type"), true);
				node.Parameters[(string)parameter.Attribute("name")] = Convert.ChangeType((string)parameter.Attribute("value"), valueType, CultureInfo.InvariantCulture);
			}
			node.Extension = (IMalNodeExtension)Activator.CreateInstance(System.Type.GetType((string)component.Attribute("extension"), true));
			node.Extension.MalNode = node;
			parent.ChildMalNodeList.Add(node);
			node.Extension.InitAfterUserCreate();
			return node;
		}
		#endregion
	}

	/// <summary>
	/// A node that keeps its name, visibility, parent, children and parameters.
	/// </summary>
	public class MalNode : IMalNode
	{
		#region Fields
		private readonly MalConfiguration configuration;
		#endregion
		public MalNode(MalConfiguration configuration, MalNode parent, string type)
		{
			this.configuration = configuration;
			ParentMalNode = parent;
			Type = type;
			Name = type;
			Visible = true;
			ChildMalNodeList = new List<IMalNode>();
			Parameters = new Dictionary<string, object>();
		}
		#region Properties
		public string Type { get; private set; }
		public Dictionary<string, object> Parameters { get; private set; }
		public string Name { get; set; }
		public bool Visible { get; set; }
		public IMalNode ParentMalNode { get; private set; }
		public List<IMalNode> ChildMalNodeList { get; private set; }
		public IMalNodeExtension Extension { get; set; }
		public IMalConfiguration MalConfiguration
		{
			get { return configuration; }
		}
		#endregion
		#region Methods
		public object GetParameter(string name)
		{
			object value;
			Parameters.TryGetValue(name, out value);
			return value;
		}
		public void SetParameter(string name, object value)
		{
			Parameters[name] = value;
		}
		public IMalNode AddComponent(string type)
		{
			return configuration.Create(type, this);
		}
		public void TraceInformation(string message)
		{
			Trace.TraceInformation(message);
		}
		#endregion
	}

	/// <summary>
	/// A node of a packet type: a channel.
	/// </summary>
	public class MalPacket : MalNode, IMalPacket
	{
		public MalPacket(MalConfiguration configuration, MalNode parent, string type) : base(configuration, parent, type)
		{}
		public bool Active { get; set; }
		public DataType DataType { get; set; }
	}
}

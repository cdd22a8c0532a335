/*
 * Reads commands from standard input and runs each one against a node configuration loaded from
 * Components.xml beside the program, writing whatever each command returns. Execute splits a line
 * on single spaces and dispatches on the first word. Nodes are addressed by index paths, which
 * Find resolves. Work that depends on the node type goes through Call, which looks up a public
 * method of that name on the node's extension by reflection and is skipped when there is none. For
 * "set" the order is validate, store, notify; "add" asks the parent's extension first.
 */
#region Usings
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Host;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
#endregion

namespace Profibus.Example
{
	/// <summary>
	/// The start: does the host program's part on commands read from standard input, one a line.
	/// </summary>
	public static class Program
	{
		#region Methods
		public static void Main()
		{
			var configuration = new MalConfiguration(Path.Combine(AppContext.BaseDirectory, "Components.xml"));
			string line;
			// ReadLine gives null at end of input, which ends the loop.
			while ((line = Console.ReadLine()) != null)
			{
				// Write, not WriteLine: every non-empty answer already ends in "\n", and silent
				// commands return "".
				Console.Write(Execute(configuration, line));
			}
		}

		/// <summary>
		/// Runs one command and returns what it prints.
		/// </summary>
		public static string Execute(MalConfiguration configuration, string line)
		{
			var words = line.Split(' ');
			switch (words[0])
			{
				case "add":
					var parent = Find(configuration, words[1]);
					// The add is refused only when the method exists and returned false, for
					// example a ValidateAddSlave returning false. A missing method, or a null
					// result, lets the add go ahead.
					if (false.Equals(Call(parent, "ValidateAdd" + words[2], words[2])))
					{
						return "cannot add " + words[2] + "\n";
					}
					// Prints the new node's index path, such as "0/0/1".
					return PathOf(parent.AddComponent(words[2])) + "\n";
				case "set":
					var node = Find(configuration, words[1]);
					// "dpAddress" becomes "DpAddress", so the calls are ValidateDpAddress and
					// NotifyDpAddress.
					var name = char.ToUpper(words[2][0]) + words[2].Substring(1);
					// The value is every word after the third, joined by single spaces and
					// converted to the runtime type of the current value. "set 0/0 dpAddress 5"
					// gives (byte)5 where dpAddress holds a byte. A trailing space, as in "set
					// 0/0/0 userParameter ", leaves one empty word and so gives "".
					var value = Convert.ChangeType(string.Join(" ", words.Skip(3)), node.GetParameter(words[2]).GetType(), CultureInfo.InvariantCulture);
					// A non-empty string is the refusal message. Null, "", a non-string result or
					// no method all mean the value is accepted.
					var answer = Call(node, "Validate" + name, value) as string;
					if (!string.IsNullOrEmpty(answer))
					{
						return answer + "\n";
					}
					node.SetParameter(words[2], value);
					// Runs after the store, so the node already holds the new value when the
					// notify method is called.
					Call(node, "Notify" + name, value);
					return "";
				case "import":
					// The rest of the line is rejoined, so a file path with single spaces survives
					// the split.
					Call(Find(configuration, words[1]), "ImportGsd", string.Join(" ", words.Skip(2)));
					return "";
				case "generate":
					var nodes = words.Skip(1).Select(path => Find(configuration, path)).ToArray();
					// The first node's extension receives every listed node, itself included.
					Call(nodes[0], "GenerateStandardChannels", nodes);
					return "";
				case "show":
					var text = new StringBuilder();
					// Starts at the root's children, so the root itself is not printed.
					Show(configuration.Root, "", text);
					return text.ToString();
				default:
					return "unknown command: " + line + "\n";
			}
		}

		/// <summary>
		/// PATH is the child indexes from the root joined by '/'; "/" alone is the root.
		/// </summary>
		public static IMalNode Find(MalConfiguration configuration, string path)
		{
			IMalNode node = configuration.Root;
			// An empty path or "/" leaves no indexes after removing empty entries, which gives the
			// root.
			foreach (var index in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				node = node.ChildMalNodeList[int.Parse(index)];
			}
			return node;
		}

		private static string PathOf(IMalNode node)
		{
			var parent = node.ParentMalNode;
			var index = parent.ChildMalNodeList.IndexOf(node).ToString();
			// Recursion stops at a child of the root, so paths have no leading slash; "0/1" is the
			// second child of the first top-level node.
			return parent.ParentMalNode == null ? index : PathOf(parent) + "/" + index;
		}

		/// <summary>
		/// Calls the extension's method of that name where it has one; else gives null.
		/// </summary>
		private static object Call(IMalNode node, string method, object argument)
		{
			var info = node.Extension == null ? null : node.Extension.GetType().GetMethod(method);
			// Invoke passes exactly one argument and returns null for a void method.
			return info == null ? null : info.Invoke(node.Extension, new[] { argument });
		}

		private static void Show(MalNode parent, string indent, StringBuilder text)
		{
			foreach (MalNode node in parent.ChildMalNodeList)
			{
				text.Append(indent + PathOf(node) + " \"" + node.Name + "\" " + node.Type);
				foreach (var parameter in node.Parameters)
				{
					text.Append(" " + parameter.Key + "=" + Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
				}
				var packet = node as MalPacket;
				if (packet != null)
				{
					text.Append(" Active=" + packet.Active + " DataType=" + packet.DataType);
				}
				// Hidden nodes are still printed, marked as hidden, and their children are still
				// walked.
				text.Append(node.Visible ? "\n" : " hidden\n");
				Show(node, indent + "  ", text);
			}
		}
		#endregion
	}
}

/*
 * Connector node extension that takes all of its behaviour from ProfibusBaseConnector.
 */
#region Usings
using IPETRONIK.IPEmotion.Acquisition.MalApi;
#endregion

namespace Profibus
{
	public class PROFIusbConnector : ProfibusBaseConnector
	{
	}
}

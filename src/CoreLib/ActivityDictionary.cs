/*
 * Declares a callback that receives one IMagnetoSentinelOnlineStatusChangedArgs argument and
 * returns nothing.
 */
namespace CoreLib
{
	using System.Net.Sockets;
	using Seldevel.Controller;

	public delegate void ActivityDictionary(IMagnetoSentinelOnlineStatusChangedArgs args);

}

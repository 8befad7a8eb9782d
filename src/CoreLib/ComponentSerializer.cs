/*
 * Exception carrying a message and, optionally, the SocketException that caused it.
 */
using System;
using System.Net.Sockets;

namespace CoreLib
{
	public class ComponentSerializer : Exception
	{
		public ComponentSerializer(string message)
			: base(message)
		{
		}
		public ComponentSerializer(string message, SocketException exception)
			: base(message, exception)
		{
		}
	}
}

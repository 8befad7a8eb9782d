/*
 * Exception that carries a short Title, such as "Address", beside the message.
 */
using System;

namespace CoreLib
{
	public class StubOptions : Exception
	{
		public string Title { get ; private set ; }

		public StubOptions( string title, string message ) : base( message )
		{
			this.Title = title ;
		}
	}
}

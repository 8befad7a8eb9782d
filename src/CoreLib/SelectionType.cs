/*
 * Returns the runtime type handle of HttpClient, fixed on every call.
 */
namespace CoreLib
{
	using System;
	using System.Net.Http;

	internal sealed class SelectionType
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(HttpClient).TypeHandle;
		}
	}
}

/*
 * Concatenates the string forms of two objects and treats null as empty, so "id" and 7 give "id7".
 */
namespace CoreLib
{
	using System;
	using System.Linq;
	using System.Security.Cryptography.X509Certificates;

	internal sealed class VectorService
	{
		internal static string QuoteDirectory(object currentFilter, object logMap)
		{
			return String.Concat(currentFilter, logMap);
		}
	}
}

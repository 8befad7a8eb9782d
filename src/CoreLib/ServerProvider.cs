/*
 * Resets a caller's List<ISummaryItem> enumerator to default through the ref. A default enumerator
 * refers to no list, so it must be reassigned before it is used again.
 */
namespace CoreLib
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Security.Cryptography;
	using ICSharpCode.SharpZipLib.Core;
	using ICSharpCode.SharpZipLib.Zip;
	using System.Runtime.CompilerServices;
	using Seldevel.Model;

	internal sealed class ServerProvider
	{
		internal static void QuoteDirectory(ref List<ISummaryItem>.Enumerator currentFilter)
		{
			currentFilter = default(List<ISummaryItem>.Enumerator);
		}
	}

}

/*
 * Resets a caller's configured HttpResponseMessage task awaiter to default, dropping its reference
 * to the awaited task.
 */
namespace CoreLib
{
	using System.Net.Http;

	internal sealed class ReferenceInvoker
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.ConfiguredTaskAwaitable<HttpResponseMessage>.ConfiguredTaskAwaiter currentFilter)
		{
			currentFilter = default;
		}
	}

}

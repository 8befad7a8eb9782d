/*
 * Resets a caller's byte array task awaiter to default through the ref.
 */
namespace CoreLib
{
	internal sealed class VectorFactory
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<byte[]> currentFilter)
		{
			currentFilter = default;
		}
	}

}

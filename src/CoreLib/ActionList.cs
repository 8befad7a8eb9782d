/*
 * Holds one DeflateStream in a static field shared across the process.
 */
namespace CoreLib
{
	using System.IO.Compression;

	internal sealed class ActionList
	{
		internal static DeflateStream currentFilter;
	}
}

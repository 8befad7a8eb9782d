/*
 * Resets a caller's AddressMatcher task awaiter to default, releasing its reference to the awaited
 * task.
 */
namespace CoreLib
{
	using System.Net.NetworkInformation;
	using MacAddressVendorLookup;

	internal sealed class SelectionSet
	{
		internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<AddressMatcher> currentFilter)
		{
			currentFilter = default;
		}
	}
}

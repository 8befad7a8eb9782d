/*
 * Casts an object to DatabaseSet, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	using MagHubShared;
	using MagHubShared.Messaging.Messages;

	internal sealed class ReferenceProvider
	{
		internal static DatabaseSet QuoteDirectory(object currentFilter)
		{
			return (DatabaseSet)currentFilter;
		}
	}
}

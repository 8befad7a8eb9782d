/*
 * Casts an object to Seldevel.Common.SerializableSettings, throwing InvalidCastException on a
 * mismatch.
 */
namespace CoreLib
{
	internal sealed class QueueLayout
	{
		internal static Seldevel.Common.SerializableSettings QuoteDirectory(object currentFilter)
		{
			return (Seldevel.Common.SerializableSettings)currentFilter;
		}
	}

}

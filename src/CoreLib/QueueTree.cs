/*
 * Casts an object to SettingAttribute, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	using Seldevel.Settings;

	internal sealed class QueueTree
	{
		internal static SettingAttribute QuoteDirectory(object currentFilter)
		{
			return (SettingAttribute)currentFilter;
		}
	}

}

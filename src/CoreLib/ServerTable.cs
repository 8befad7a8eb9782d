/*
 * Returns the object as SettingsBase, or null when it is another type.
 */
namespace CoreLib
{
	using Seldevel.Settings;

	internal sealed class ServerTable
	{
		internal static SettingsBase QuoteDirectory(object currentFilter)
		{
			return currentFilter as SettingsBase;
		}
	}

}

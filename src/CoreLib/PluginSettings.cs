/*
 * Returns the runtime type handle of decimal, fixed on every call.
 */
namespace CoreLib
{
	using System;

	internal sealed class PluginSettings
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(decimal).TypeHandle;
		}
	}

}

/*
 * Returns the runtime type handle of string, fixed on every call.
 */
namespace CoreLib
{
	using System;

	internal sealed class TemplateConverter
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(string).TypeHandle;
		}
	}
}

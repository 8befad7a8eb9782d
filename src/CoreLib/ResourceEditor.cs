/*
 * Returns the runtime type handle of bool, fixed on every call.
 */
namespace CoreLib
{
	using System;

	internal sealed class ResourceEditor
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(bool).TypeHandle;
		}
	}

}

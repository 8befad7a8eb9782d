/*
 * Returns the runtime type handle of ushort, fixed on every call.
 */
namespace CoreLib
{
	using System;

	internal sealed class ViewEditor
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(ushort).TypeHandle;
		}
	}

}

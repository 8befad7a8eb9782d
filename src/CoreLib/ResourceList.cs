/*
 * Returns the runtime type handle of IntPtr, fixed on every call.
 */
namespace CoreLib
{
	using System;

	internal sealed class ResourceList
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(IntPtr).TypeHandle;
		}
	}

}

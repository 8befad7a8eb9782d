/*
 * Returns the runtime type handle of IconResolver, fixed on every call.
 */
namespace CoreLib
{
	using System;

	internal sealed class SolutionService
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(IconResolver).TypeHandle;
		}
	}

}

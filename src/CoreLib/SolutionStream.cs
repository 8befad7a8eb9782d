/*
 * Returns the runtime type handle of System.IO.Stream, fixed on every call.
 */
namespace CoreLib
{
	using System;

	internal sealed class SolutionStream
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(System.IO.Stream).TypeHandle;
		}
	}

}

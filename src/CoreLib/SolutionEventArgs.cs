/*
 * Returns the runtime type handle of the AngleSharp Configuration type.
 */
namespace CoreLib
{
	using System;
	using AngleSharp;

	internal sealed class SolutionEventArgs
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(Configuration).TypeHandle;
		}
	}
}

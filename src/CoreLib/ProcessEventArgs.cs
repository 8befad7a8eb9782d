/*
 * Returns a StackFrame array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;
	using System.Diagnostics;

	internal sealed class ProcessEventArgs
	{
		internal static nuint QuoteDirectory(StackFrame[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}

}

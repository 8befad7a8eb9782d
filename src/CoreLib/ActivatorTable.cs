/*
 * Holds one OperationCanceledException in a static field shared across the process.
 */
namespace CoreLib
{
	using System;

	internal sealed class ActivatorTable
	{
		internal static OperationCanceledException currentFilter;
	}

}

/*
 * Returns the runtime type handle of object, fixed on every call.
 */
namespace CoreLib
{
	using System;

	internal sealed class ProjectManager
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(object).TypeHandle;
		}
	}
}

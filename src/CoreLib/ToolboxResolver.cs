/*
 * Returns the runtime type handle of the closed type List<string>.
 */
namespace CoreLib
{
	using System;
	using System.Collections.Generic;

	internal sealed class ToolboxResolver
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(List<string>).TypeHandle;
		}
	}

}

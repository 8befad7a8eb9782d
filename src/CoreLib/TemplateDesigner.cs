/*
 * Allocates a StackTrace array of the given length with all elements null; a negative length
 * throws OverflowException.
 */
namespace CoreLib
{

	using System.Diagnostics;

	internal sealed class TemplateDesigner
	{
		internal static StackTrace[] QuoteDirectory(int currentFilter)
		{
			return new StackTrace[currentFilter];
		}
	}

}

/*
 * Decides a relation between two WindowEventArgs by delegating to WindowEventArgs.DisposeAddin.
 */
namespace CoreLib
{
	internal sealed class ReferenceInfo
	{
		internal static bool QuoteDirectory(WindowEventArgs currentFilter, WindowEventArgs logMap)
		{
			return WindowEventArgs.DisposeAddin(currentFilter, logMap);
		}
	}

}

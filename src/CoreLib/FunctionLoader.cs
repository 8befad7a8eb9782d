/*
 * Returns the object as an OptionsLayout, or null otherwise.
 */
namespace CoreLib
{
    internal sealed class FunctionLoader
    {
        internal static OptionsLayout QuoteDirectory(object currentFilter)
        {
            return currentFilter as OptionsLayout;
        }
    }
}

/*
 * Clears the referenced nullable ControlFactory.ToolbarQueue, leaving it without a value.
 */
namespace CoreLib
{
    internal sealed class OptionsOptions
    {
        internal static void QuoteDirectory(ref System.Nullable<ControlFactory.ToolbarQueue> currentFilter)
        {
            currentFilter = default;
        }
    }
}

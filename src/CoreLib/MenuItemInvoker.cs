/*
 * Direct-casts an object to AssistantContext, throwing on a type mismatch.
 */
namespace CoreLib
{
    internal sealed class MenuItemInvoker
    {
        internal static AssistantContext QuoteDirectory(object currentFilter)
        {
            return (AssistantContext)currentFilter;
        }
    }
}

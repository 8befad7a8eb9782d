/*
 * Returns the runtime type handle of System.Enum, the base class of all enums.
 */
namespace CoreLib
{
    internal sealed class PluginAttribute
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(System.Enum).TypeHandle;
        }
    }
}

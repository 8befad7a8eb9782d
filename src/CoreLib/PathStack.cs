/*
 * Returns the runtime type handle of Seldevel.Utils.TimeSpanParser, obtained through typeof.
 */
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class PathStack
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(Seldevel.Utils.TimeSpanParser).TypeHandle;
        }
    }
}

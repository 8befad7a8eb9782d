/*
 * Tries to view an object as ComponentConverter, returning null when it is null or of another
 * type.
 */
using System.IO.Ports;
using Seldevel.Model;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class EmulatorLayout
    {
        internal static ComponentConverter QuoteDirectory(object currentFilter)
        {
            return currentFilter as ComponentConverter;
        }
    }
}

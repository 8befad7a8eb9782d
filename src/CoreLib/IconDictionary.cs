/*
 * Returns whether two ControlElementSize values differ, as decided by the != operator available
 * for that type.
 */
using Seldevel.ScriptedDOMPage;
using Remoting;
using Seldevel.Controller;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class IconDictionary
    {
        internal static bool QuoteDirectory(Seldevel.ScriptedDOMPage.ControlElementSize currentFilter, Seldevel.ScriptedDOMPage.ControlElementSize logMap)
        {
            return currentFilter != logMap;
        }
    }
}

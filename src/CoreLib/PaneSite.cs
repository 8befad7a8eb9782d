/*
 * Direct-casts an object to an Action taking a ControlHtmlElement and a string; null passes and
 * mismatches throw.
 */
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class PaneSite
    {
        internal static System.Action<Seldevel.ScriptedDOMPage.ControlHtmlElement, string> QuoteDirectory(object currentFilter)
        {
            return (System.Action<Seldevel.ScriptedDOMPage.ControlHtmlElement, string>)currentFilter;
        }
    }
}

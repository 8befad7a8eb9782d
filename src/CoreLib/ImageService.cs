/*
 * Direct-casts an object to an Action taking a ComponentConverter; a mismatched type throws
 * InvalidCastException.
 */
using System;
using Remoting;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class ImageService
    {
        internal static Action<ComponentConverter> QuoteDirectory(object currentFilter)
        {
            return (Action<ComponentConverter>)currentFilter;
        }
    }
}

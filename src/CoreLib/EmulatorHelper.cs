/*
 * Direct-casts an object to an Action taking an XmlFileQueue array; a mismatched type throws.
 */
using System;

namespace CoreLib
{
    internal sealed class EmulatorHelper
    {
        internal static Action<XmlFileQueue[]> QuoteDirectory(object currentFilter)
        {
            return (Action<XmlFileQueue[]>)currentFilter;
        }
    }
}

/*
 * Direct-casts an object to PcitureOptions, so a mismatched type throws rather than giving null.
 */
using System.Xml.Serialization;

namespace CoreLib
{
    internal sealed class EditorProvider
    {
        internal static PcitureOptions QuoteDirectory(object currentFilter)
        {
            return (PcitureOptions)currentFilter;
        }
    }
}

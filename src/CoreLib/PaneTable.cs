/*
 * Direct-casts an object to XPathNavigator; derived navigators pass and other types throw.
 */
using System.Xml.XPath;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class PaneTable
    {
        internal static System.Xml.XPath.XPathNavigator QuoteDirectory(object currentFilter)
        {
            return (System.Xml.XPath.XPathNavigator)currentFilter;
        }
    }
}

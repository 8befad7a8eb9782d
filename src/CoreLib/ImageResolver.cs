/*
 * Direct-casts an object to ViewDesigner, so an object of another type throws instead of giving
 * null.
 */
using System.Security;
using Remoting;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ImageResolver
    {
        internal static ViewDesigner QuoteDirectory(object currentFilter)
        {
            return (ViewDesigner)currentFilter;
        }
    }
}

/*
 * Direct-casts an object to AddinQueue; an object of another type throws rather than giving null.
 */
using Remoting;
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class ImageConverter
    {
        internal static AddinQueue QuoteDirectory(object currentFilter)
        {
            return (AddinQueue)currentFilter;
        }
    }
}

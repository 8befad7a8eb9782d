/*
 * Returns the object as an ArgumentException, including derived ones such as
 * ArgumentNullException, or null otherwise.
 */
using System;
using MagHubShared;
using Remoting;
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class MenuItemList
    {
        internal static ArgumentException QuoteDirectory(object currentFilter)
        {
            return currentFilter as ArgumentException;
        }
    }
}

/*
 * Returns the number of ICollector entries in an array as nuint; a null array throws.
 */
using System;
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class IconHelper
    {
        internal static nuint QuoteDirectory(Seldevel.Controller.ICollector[] currentFilter)
        {
            return (nuint)currentFilter.Length;
        }
    }
}

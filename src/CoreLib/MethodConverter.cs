/*
 * Returns whether two native-sized integers, one typed IntPtr and one nint, hold the same value.
 */
using System;
using Remoting;

namespace CoreLib
{
    internal sealed class MethodConverter
    {
        internal static bool QuoteDirectory(IntPtr currentFilter, nint logMap)
        {
            return currentFilter == logMap;
        }
    }
}

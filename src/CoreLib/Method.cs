/*
 * Allocates an array of Func of string delegates of the given length, every slot null.
 */
using System;

namespace CoreLib
{
    internal sealed class Method
    {
        internal static System.Func<string>[] QuoteDirectory(int currentFilter)
        {
            return new Func<string>[currentFilter];
        }
    }
}

/*
 * Returns the runtime type handle of long, which is System.Int64.
 */
using System;

namespace CoreLib
{
    internal sealed class ImageSet
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(long).TypeHandle;
        }
    }
}

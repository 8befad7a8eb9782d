/*
 * Returns the runtime type handle of DialogTree, obtained through typeof.
 */
using System;

namespace CoreLib
{
    internal sealed class ImageHelper
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(DialogTree).TypeHandle;
        }
    }
}

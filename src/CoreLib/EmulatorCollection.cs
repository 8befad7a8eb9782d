/*
 * Returns the runtime type handle of FileProvider, obtained through its typeof expression.
 */
using System;

namespace CoreLib
{
    internal sealed class EmulatorCollection
    {
        internal static RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(FileProvider).TypeHandle;
        }
    }
}

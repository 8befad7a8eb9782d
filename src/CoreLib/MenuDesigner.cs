/*
 * Returns the runtime type handle of System.Text.Encoding, the abstract base of all text
 * encodings.
 */
using System;
using System.Text;
using MessagePack;
using MessagePack.Resolvers;

namespace CoreLib
{
    internal sealed class MenuDesigner
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(System.Text.Encoding).TypeHandle;
        }
    }
}

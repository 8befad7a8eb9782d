/*
 * Returns the runtime type handle of System.DateTime, obtained through its typeof expression.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class OptionsResolver
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(System.DateTime).TypeHandle;
        }
    }
}

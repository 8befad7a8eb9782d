/*
 * Returns the runtime type handle of SettingAttribute, the type named in its typeof expression.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class MethodSet
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(SettingAttribute).TypeHandle;
        }
    }
}

/*
 * Keeps one System.Uri in a static field shared across the assembly, initially null.
 */
using Newtonsoft.Json;
using System;

namespace CoreLib
{
    sealed class ConfigInfo
    {
        internal static Uri currentFilter;
    }
}

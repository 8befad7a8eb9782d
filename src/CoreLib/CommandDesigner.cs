/*
 * Static array of string-to-object pairs, null until assigned. KeyValuePair is a struct, so
 * reading an element copies it.
 */
using Jint.Native;
using System.Collections.Generic;

namespace CoreLib
{
    sealed class CommandDesigner
    {
        internal static KeyValuePair<string, object>[] currentFilter;
    }
}

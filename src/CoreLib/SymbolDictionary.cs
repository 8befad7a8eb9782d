/*
 * Keeps one ExpandoObject, whose members can be added at run time, in a static field.
 */
using System.Dynamic;
using Jint.Native;

namespace CoreLib
{
    sealed class SymbolDictionary
    {
        internal static System.Dynamic.ExpandoObject currentFilter;
    }
}

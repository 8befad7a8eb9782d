/*
 * Returns a byte array's length as nuint, so 16 bytes gives 16; a null array throws.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class MenuType
    {
        internal static nuint QuoteDirectory(byte[] currentFilter)
        {
            return (nuint)currentFilter.Length;
        }
    }
}

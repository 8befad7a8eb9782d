/*
 * Allocates an IHost array of the given length with every slot null; a negative length throws.
 */
using System.Runtime.CompilerServices;

namespace CoreLib
{
    internal sealed class EditorTable
    {
        internal static Seldevel.Model.IHost[] QuoteDirectory(int currentFilter)
        {
            return new Seldevel.Model.IHost[currentFilter];
        }
    }
}

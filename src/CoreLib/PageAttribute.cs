/*
 * Resets the referenced List enumerator over ExceptionBundle items to its default, leaving it
 * attached to no list.
 */
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class PageAttribute
    {
        internal static void QuoteDirectory(ref System.Collections.Generic.List<Seldevel.ExceptionManagement.ExceptionBundle>.Enumerator currentFilter)
        {
            currentFilter = default;
        }
    }
}

/*
 * Keeps a single PathEditor in an internal static field, default-valued until assigned.
 */
using NGraphics;

namespace CoreLib
{
    sealed class AspectDesigner
    {
        internal static PathEditor currentFilter;
    }
}

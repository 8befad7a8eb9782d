/*
 * Keeps one NGraphics IImageCanvas in an internal static field, null until assigned.
 */
using NGraphics;

namespace CoreLib
{
    sealed class ConditionAttribute
    {
        internal static IImageCanvas currentFilter;
    }
}

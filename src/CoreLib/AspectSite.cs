/*
 * Static slot for an enumerator over MethodHelper.MethodOptions, null until assigned. An
 * enumerator only moves forward, so every user shares the same position.
 */
using MetaUI;
namespace CoreLib
{
    sealed class AspectSite
    {
        internal static System.Collections.Generic.IEnumerator<MethodHelper.MethodOptions> currentFilter;
    }
}

/*
 * Keeps one MetaUI MetaSetting in a static field; OptionsAttribute keeps a list of the same type.
 */
using MetaUI;

namespace CoreLib
{
    sealed class StreamHelper
    {
        internal static MetaSetting currentFilter;
    }
}

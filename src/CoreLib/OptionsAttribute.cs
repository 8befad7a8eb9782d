/*
 * Holds a list of MetaUI MetaSetting items in a static field, null until created.
 */
using System.Collections.Generic;

namespace CoreLib
{
    sealed class OptionsAttribute
    {
        internal static List<MetaUI.MetaSetting> currentFilter;
    }
}

/*
 * Static map from int keys to DockingPaneHelper values, null until created. ClientLoader's
 * updatedRows parameter has the same type.
 */
using System.Collections.Generic;

namespace CoreLib
{
    sealed class AssemblySite
    {
        internal static Dictionary<int, DockingPaneHelper> currentFilter;
    }
}

using System;
using Seldevel.Model;

namespace CoreLib
{
    public class ResourceInfo : DeploymentHelper
    {
        public ResourceInfo()
        {
            Align = ConfigSet.Right;
        }

        public override int Compare(DockingPaneHelper x, DockingPaneHelper y)
        {
            // A null x or y counts as a missing value, and StatsNeeded[0]
            // must be present.
            IHostStatDef ds = x?.Stats?.StatDefs.BuildCondition(StatsNeeded[0]);
            int? xValue = x?.Stats?.GetValue<int?>(ds, null);
            IHostStatDef ds2 = y?.Stats?.StatDefs.BuildCondition(StatsNeeded[0]);
            // Nullable.Compare puts a missing value ahead of any number.
            return Nullable.Compare(xValue, y?.Stats?.GetValue<int?>(ds2, null));
        }
    }
}

using System;
using Seldevel.Licensing;
using Seldevel.Providers;

namespace CoreLib
{
    /// <summary>
    /// Builds the column definitions of the target and summary grids from the stat definitions.
    /// </summary>
    public static class OutlineStack
    {
        /// <summary>
        /// Raised when column options change, so holders rebuild their definitions.
        /// </summary>
        public static event Action OptionsChanged;

        /// <summary>
        /// The tree's column classes: the name column, the probe counts and loss, then the
        /// latencies (current, average, minimum, maximum, jitter); each says whether it shows by
        /// default. The summary grid also has the agent column.
        /// </summary>
        public static TreeNodeConverter AllocateDirectory(string columns, LicenseStatusMode mode, ConnectionLayout statDefs)
        {
            var result = new TreeNodeConverter { StatDefs = statDefs };
            result.AddRange(new PageQueue[] { new ClientStack(), new FileType(), new ImageQueue(), new ComponentManager(),
                new NodeService(), new DiskHelper(), new DriveToken(), new SolutionOptions(), new ClientCollection() });
            if (columns == PrecisionConverter.SUMMARYCOLUMNS)
            {
                result.Add(new ToolbarLayout());
            }
            return result;
        }
    }
}

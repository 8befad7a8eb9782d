using System;
using Seldevel.Licensing;
using Seldevel.Model;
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
        /// The name column first, then one right-aligned column per numeric stat, in the order
        /// the stat set lists them; the summary grid also shows the agent column.
        /// </summary>
        public static TreeNodeConverter AllocateDirectory(string columns, LicenseStatusMode mode, ConnectionLayout statDefs)
        {
            var result = new TreeNodeConverter { StatDefs = statDefs };
            result.Add(new ClientStack());
            foreach (IHostStatDef def in new IHostStatDef[] { statDefs.LastLatency, statDefs.Jitter, statDefs.Average, statDefs.Minimum, statDefs.Maximum })
            {
                result.Add(new QueueService { Name = def.Name, Caption = def.Name, MenuCaption = def.Name, StatsNeeded = new[] { def.Name }, Visible = true, CanChangeVisible = true, PublishAssembly = 60f });
            }
            foreach (IHostStatDef def in new IHostStatDef[] { statDefs.TotalPacketCount, statDefs.LostPacketCount })
            {
                result.Add(new ResourceInfo { Name = def.Name, Caption = def.Name, MenuCaption = def.Name, StatsNeeded = new[] { def.Name }, Visible = true, CanChangeVisible = true, PublishAssembly = 60f });
            }
            if (columns == PrecisionConverter.SUMMARYCOLUMNS)
            {
                result.Add(new ToolbarLayout());
            }
            return result;
        }
    }
}

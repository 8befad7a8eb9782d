/*
 * Defines a numeric column for an item's LastLatency. It shows keyed text for values that
 * PackageInvoker.AllocateDirectory flags, blank for negatives, and otherwise the formatted
 * latency; sorting uses the inherited stat-based Compare.
 */
using Remoting;

namespace CoreLib
{
    public class NodeService : QueueService
    {
        public const string QueueColumnName = "Current";

        public NodeService()
        {
            Name = SymbolList.QuoteDirectory(1843);
            Caption = SymbolList.QuoteDirectory(48440);
            MenuCaption = SymbolList.QuoteDirectory(48447);
            Hint = SymbolList.QuoteDirectory(48478);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new string[1]
            {
                SymbolList.QuoteDirectory(48589)
            };
            Visible = true;
            PublishAssembly = 45f;
        }

        public override string AllocateDirectory(DockingPaneHelper item)
        {
            if (item == null)
            {
                return "";
            }
            // Checked before the negative test, so a flagged value shows the keyed text even when
            // it is below zero.
            if (PackageInvoker.AllocateDirectory(item.LastLatency))
            {
                return SymbolList.QuoteDirectory(5220);
            }
            if (item.LastLatency < 0f)
            {
                return "";
            }
            return BuildCondition(item.LastLatency);
        }
    }
}

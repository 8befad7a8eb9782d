/*
 * Provides the base for left-aligned text columns: AllocateDirectory turns the stat named by
 * StatsNeeded[0] into text via IconManager.QuoteDirectory, and Compare sorts rows by that text
 * ordinally.
 */
namespace CoreLib
{
    public class DeploymentHelper : PageQueue
    {
        public DeploymentHelper()
        {
            Align = ConfigSet.Left;
        }

        public override int Compare(DockingPaneHelper x, DockingPaneHelper y)
        {
            // Both results are coerced to empty, so a null text sorts like an empty one instead of
            // failing the comparison.
            string text = AllocateDirectory(x) ?? string.Empty;
            string logMap = AllocateDirectory(y);
            return string.CompareOrdinal(text, logMap ?? string.Empty);
        }

        public override string AllocateDirectory(DockingPaneHelper item)
        {
            if (item != null)
            {
                string[] statsNeeded = StatsNeeded;
                if (statsNeeded != null && statsNeeded.Length != 0)
                {
                    return IconManager.QuoteDirectory(item.Stats[item.Stats.StatDefs.BuildCondition(StatsNeeded[0])]) ?? string.Empty;
                }
            }
            return "";
        }
    }
}

/*
 * Defines a left-aligned text column, hidden by default, that shows each item's SentinelName or a
 * keyed fallback and sorts rows ordinally by the shown text through DeploymentHelper.Compare.
 */
using Seldevel.Model;

namespace CoreLib
{
    public class ToolbarLayout : DeploymentHelper
    {
        public const string AgentColumnName = "Agent";

        public const string LocalMachine = "Local Machine";

        public ToolbarLayout()
        {
            Name = SymbolList.QuoteDirectory(47807);
            Caption = SymbolList.QuoteDirectory(47807);
            MenuCaption = SymbolList.QuoteDirectory(47807);
            Hint = SymbolList.QuoteDirectory(47818);
            CanChangeVisible = true;
            SizeAbility = 1.5f;
            StatsNeeded = new string[1]
            {
                SymbolList.QuoteDirectory(47939)
            };
            Visible = false;
            PublishAssembly = 75f;
            // Narrows the grid flags to idToken alone instead of the default pairing with logMap.
            GridType = PageStream.idToken;
        }

        public override string AllocateDirectory(DockingPaneHelper item)
        {
            if (item != null)
            {
                // Null and empty names both get the fallback text, so all such rows sort together;
                // a null item shows blank.
                if (!string.IsNullOrEmpty(item.SentinelName))
                {
                    return item.SentinelName;
                }
                return SymbolList.QuoteDirectory(47780);
            }
            return string.Empty;
        }
    }
}

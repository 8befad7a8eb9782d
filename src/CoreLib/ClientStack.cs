/*
 * Defines a left-aligned text column that shows each item's ConfigName and sorts rows by that text
 * with an ordinal comparison through the inherited DeploymentHelper.Compare.
 */
using CoreLib;

namespace CoreLib
{
    public class ClientStack : DeploymentHelper
    {
        public const string QueueColumnName = "ConfigName";

        public ClientStack()
        {
            Name = SymbolList.QuoteDirectory(3349);
            Caption = SymbolList.QuoteDirectory(47692);
            MenuCaption = SymbolList.QuoteDirectory(47692);
            Hint = SymbolList.QuoteDirectory(47707);
            CanChangeVisible = true;
            SizeAbility = 1.5f;
            StatsNeeded = new string[1]
            {
                SymbolList.QuoteDirectory(3349)
            };
            Visible = true;
            PublishAssembly = 120f;
            GridType = PageStream.idToken;
        }

        /// <summary>
        /// Returns ConfigName directly instead of looking up a stat; a null item gives an empty
        /// string, and Compare treats a null ConfigName as empty.
        /// </summary>
        public override string AllocateDirectory(DockingPaneHelper item)
        {
            if (item == null)
            {
                return string.Empty;
            }
            return item.ConfigName;
        }
    }
}

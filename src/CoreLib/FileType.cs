/*
 * Defines a right-aligned column for an item's total packet count, shown only for items with a
 * non-empty host and sorted by the raw count.
 */
using Remoting;
using System;
using Seldevel.Model;

namespace CoreLib
{
    public class FileType : ResourceInfo
    {
        public const string QueueColumnName = "Count";

        public FileType()
        {
            Name = SymbolList.QuoteDirectory(47537);
            Caption = SymbolList.QuoteDirectory(47537);
            MenuCaption = SymbolList.QuoteDirectory(47537);
            Hint = SymbolList.QuoteDirectory(47548);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new string[1]
            {
                SymbolList.QuoteDirectory(47659)
            };
            Visible = true;
            PublishAssembly = 50f;
        }

        public override string AllocateDirectory(DockingPaneHelper item)
        {
            // A missing item or host counts as empty, so the cell stays blank unless Host exists
            // and its IsEmpty returns false.
            if (!(item?.Host?.IsEmpty() ?? true))
            {
                return item.TotalPacketCount.ToString();
            }
            return "";
        }

        /// <summary>
        /// Sorting skips the host check that the display uses, so blank rows still sort by their
        /// TotalPacketCount, with null items first.
        /// </summary>
        public override int Compare(DockingPaneHelper x, DockingPaneHelper y)
        {
            return Nullable.Compare(x?.TotalPacketCount, y?.TotalPacketCount);
        }
    }
}

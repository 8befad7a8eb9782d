/*
 * Defines a right-aligned column for an item's lost packet count that shows the number only when
 * it is positive and sorts by the raw count.
 */
using System;

namespace CoreLib
{
    public class ComponentManager : ResourceInfo
    {
        public const string QueueColumnName = "Err";

        public ComponentManager()
        {
            Name = SymbolList.QuoteDirectory(47407);
            Caption = SymbolList.QuoteDirectory(47407);
            MenuCaption = SymbolList.QuoteDirectory(47414);
            Hint = SymbolList.QuoteDirectory(47427);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new string[1]
            {
                SymbolList.QuoteDirectory(47506)
            };
            Visible = false;
            PublishAssembly = 45f;
        }

        /// <summary>
        /// Zero, negative and missing counts all show blank: a count of 0 gives "" while 7 gives
        /// "7".
        /// </summary>
        public override string AllocateDirectory(DockingPaneHelper item)
        {
            int num = item?.LostPacketCount ?? 0;
            if (num > 0)
            {
                return num.ToString();
            }
            return "";
        }

        /// <summary>
        /// Sorts by LostPacketCount with Nullable.Compare, so a null item sorts before any count,
        /// and blank zero rows still sort by their 0.
        /// </summary>
        public override int Compare(DockingPaneHelper x, DockingPaneHelper y)
        {
            return Nullable.Compare(x?.LostPacketCount, y?.LostPacketCount);
        }
    }
}

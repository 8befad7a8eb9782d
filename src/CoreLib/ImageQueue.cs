/*
 * Defines a packet-loss column that shows PacketLoss only for items whose lost packet stat is
 * positive, formats it with up to three decimals through QueueService, and sorts by PacketLoss.
 */
using CoreLib;
using System;

namespace CoreLib
{
    public class ImageQueue : QueueService
    {
        public const string QueueColumnName = "PacketLoss";

        public ImageQueue()
        {
            Name = SymbolList.QuoteDirectory(48704);
            Caption = SymbolList.QuoteDirectory(3805);
            MenuCaption = SymbolList.QuoteDirectory(48725);
            Hint = SymbolList.QuoteDirectory(48748);
            CanChangeVisible = true;
            SizeAbility = 0f;
            // Set before PublishAssembly because the width setter compares autoPrecision (2) with
            // CalculatePrecision. That method returns MaxPrecision while TextMeasurer is unset,
            // and 3 differs from 2, so UseManualPrecision turns on until the next BuildCondition
            // call.
            base.MaxPrecision = 3;
            StatsNeeded = new string[2]
            {
                SymbolList.QuoteDirectory(47506),
                SymbolList.QuoteDirectory(47659)
            };
            Visible = true;
            PublishAssembly = 45f;
        }

        public override string AllocateDirectory(DockingPaneHelper item)
        {
            if (item != null && (item.Stats?.StatDefs.LostPacketCount[item.Stats, 0] ?? 0) > 0)
            {
                return BuildCondition(item.PacketLoss);
            }
            return string.Empty;
        }

        public override int Compare(DockingPaneHelper x, DockingPaneHelper y)
        {
            return Nullable.Compare(x?.PacketLoss, y?.PacketLoss);
        }
    }
}

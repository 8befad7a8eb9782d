/*
 * Configures a visible numeric column that shows and sorts by the stat keyed by StatsNeeded[0],
 * with QueueService formatting it to fit a width of 45.
 */
namespace CoreLib
{
    public class DiskHelper : QueueService
    {
        public const string QueueColumnName = "Average";

        public DiskHelper()
        {
            Name = SymbolList.QuoteDirectory(1828);
            Caption = SymbolList.QuoteDirectory(3826);
            MenuCaption = SymbolList.QuoteDirectory(47964);
            Hint = SymbolList.QuoteDirectory(47995);
            CanChangeVisible = true;
            SizeAbility = 0f;
            // Name and the stat key use the same resource.
            StatsNeeded = new string[1]
            {
                SymbolList.QuoteDirectory(1828)
            };
            Visible = true;
            PublishAssembly = 45f;
        }
    }
}

/*
 * Configures a numeric column, hidden by default, that shows and sorts by the stat keyed by
 * StatsNeeded[0] through QueueService's formatting and comparison.
 */
namespace CoreLib
{
    public class SolutionOptions : QueueService
    {
        public const string QueueColumnName = "Maximum";

        public SolutionOptions()
        {
            Name = SymbolList.QuoteDirectory(48281);
            Caption = SymbolList.QuoteDirectory(3819);
            MenuCaption = SymbolList.QuoteDirectory(48296);
            Hint = SymbolList.QuoteDirectory(48327);
            CanChangeVisible = true;
            SizeAbility = 0f;
            // Uses the same key as Name, so the column reads the stat it is named after.
            StatsNeeded = new string[1]
            {
                SymbolList.QuoteDirectory(48281)
            };
            Visible = false;
            PublishAssembly = 45f;
        }
    }
}

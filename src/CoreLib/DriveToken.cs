/*
 * Configures a visible numeric column whose value, formatting and sort order all come from
 * QueueService, using the stat keyed by StatsNeeded[0].
 */
namespace CoreLib
{
    public class DriveToken : QueueService
    {
        public const string QueueColumnName = "Minimum";

        public DriveToken()
        {
            Name = SymbolList.QuoteDirectory(48122);
            Caption = SymbolList.QuoteDirectory(3812);
            MenuCaption = SymbolList.QuoteDirectory(48137);
            Hint = SymbolList.QuoteDirectory(48168);
            CanChangeVisible = true;
            SizeAbility = 0f;
            // The stat key matches Name, so the column reads the stat it is named after.
            StatsNeeded = new string[1]
            {
                SymbolList.QuoteDirectory(48122)
            };
            Visible = true;
            PublishAssembly = 45f;
        }
    }
}

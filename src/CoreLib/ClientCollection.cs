/*
 * Configures a numeric column, hidden by default, whose text and sort order come from QueueService
 * reading the stat keyed by StatsNeeded[0].
 */
namespace CoreLib
{
    public class ClientCollection : QueueService
    {
        public const string QueueColumnName = "Jitter";

        public ClientCollection()
        {
            Name = SymbolList.QuoteDirectory(47302);
            Caption = SymbolList.QuoteDirectory(48612);
            MenuCaption = SymbolList.QuoteDirectory(47302);
            Hint = SymbolList.QuoteDirectory(48621);
            CanChangeVisible = true;
            SizeAbility = 0f;
            // The stat key is the same resource as Name, so the column reads the stat it is named
            // after.
            StatsNeeded = new string[1]
            {
                SymbolList.QuoteDirectory(47302)
            };
            Visible = false;
            PublishAssembly = 45f;
        }
    }
}

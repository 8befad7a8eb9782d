/*
 * Holds a fixed set of shared strings. Each is fetched from SymbolList.QuoteDirectory once, when
 * DeviceResolver is first used, and then kept in a read-only static field.
 */
namespace CoreLib
{
    public static class DeviceResolver
    {
        /// <summary>
        /// Static readonly means the reference can't be reassigned after type initialization, so
        /// all callers see the same string for each field.
        /// </summary>
        public static readonly string currentFilter = SymbolList.QuoteDirectory(56204);
        public static readonly string logMap = SymbolList.QuoteDirectory(56259);
        public static readonly string idToken = SymbolList.QuoteDirectory(56340);
        public static readonly string lastTimer = SymbolList.QuoteDirectory(56405);
        public static readonly string namesHeader = SymbolList.QuoteDirectory(56478);
        public static readonly string variableHandle = SymbolList.QuoteDirectory(56624);
        public static readonly string previousWindow = SymbolList.QuoteDirectory(56760);
        public static readonly string fontMap = SymbolList.QuoteDirectory(56825);
        public static readonly string previousFilter = SymbolList.QuoteDirectory(56906);
        public static readonly string managerList = SymbolList.QuoteDirectory(56989);
        public static readonly string parentSession = SymbolList.QuoteDirectory(57068);
        public static readonly string wrapperCollection = SymbolList.QuoteDirectory(57153);
    }
}

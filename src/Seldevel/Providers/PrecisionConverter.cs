namespace Seldevel.Providers
{
    /// <summary>
    /// Keys of the two column sets the client shows: targets and summaries.
    /// </summary>
    public static class PrecisionConverter
    {
        public const string TARGETCOLUMNS = nameof(TARGETCOLUMNS);
        public const string SUMMARYCOLUMNS = nameof(SUMMARYCOLUMNS);
    }
}

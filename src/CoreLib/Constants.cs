namespace CoreLib
{
    /// <summary>
    /// The placeholders and the output markers of the external ping generator (StoreTree).
    /// </summary>
    internal static class Constants
    {
        internal const string TimeoutReplaceString = "{timeout}";
        internal const string HopReplaceString = "{hop}";
        internal const string IPReplaceString = "{target}";
        internal const string PacketSizeReplaceString = "{size}";
        // Reply lines: "From a.b.c.d ... Time to live exceeded" and "... time=12.3 ms".
        internal const string PingResolveStringForFail = "Time to live exceeded";
        internal const string PingResolveStringForSuccess = "From ";
        internal const string PingLatencyStringForSuccess = "time=";
        internal const string PingLatencyMsString = " ms";
    }
}

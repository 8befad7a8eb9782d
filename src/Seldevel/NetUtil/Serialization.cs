namespace Seldevel.NetUtil
{
    /// <summary>
    /// Kind of file LoadPP2 read.
    /// </summary>
    public enum MimeType
    {
        Invalid,
        Snapshot,
        Trace
    }

    /// <summary>
    /// Result of reading a session file; ReadPCAP hands the file on to the pcap reader.
    /// </summary>
    public enum SerializationReturnCode
    {
        ReadSnapshotFailed,
        ReadPCAP,
        ReadSnapshot
    }
}

namespace CoreLib
{
    /// <summary>
    /// One route of the trace file: its hop count, the samples it covers (SampleEnd exclusive) and
    /// the host row of each hop.
    /// </summary>
    public class ControlAttribute
    {
        public int SampleStart { get; set; }

        public int SampleEnd { get; set; }

        public int HopCount { get; set; }

        public int[] HostIndexes { get; set; }
    }
}

/*
 * Holds one comment for export: its text, the sample position it belongs to and a host number. The
 * writer emits all three in that order.
 */
using System;

namespace CoreLib
{
    public class StreamOptions
    {
        String comment;
        int sampleNum;
        int hostNum;

        public StreamOptions()
        {
            Comment = String.Empty;
            SampleNum = 0;
            // -1 stays when no host is assigned; CollectComments sets only Comment and SampleNum.
            HostNum = -1;
        }

        public String Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public int SampleNum
        {
            get { return sampleNum; }
            set { sampleNum = value; }
        }

        public int HostNum
        {
            get { return hostNum; }
            set { hostNum = value; }
        }
    }
}

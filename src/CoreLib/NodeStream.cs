/*
 * Contract with a single parameterless operation that returns nothing.
 */
using System.IO.Compression;

namespace CoreLib
{
    public interface NodeStream
    {
        void QuoteDirectory();
    }
}

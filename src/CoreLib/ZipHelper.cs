/*
 * Builds zip archives in memory and returns their bytes, either from one name and text or from
 * name/text pairs. Each entry uses the Fastest compression level, and its text is written through
 * a default StreamWriter. The archive is created over a MemoryStream that it leaves open. It is
 * disposed first, which finishes the archive, and then the stream's bytes are copied out.
 */
namespace CoreLib
{
    public static class ZipHelper
    {
        /// <summary>
        /// Creates a zip with one entry, returns encoded bytes
        /// </summary>
        public static byte[] CreateSingleEntryZip(string name, string contents)
        {
            using (var memoryStream = new System.IO.MemoryStream())
            {
                // leaveOpen true keeps memoryStream usable after the archive is disposed.
                using (var zip = new System.IO.Compression.ZipArchive(memoryStream,
                    System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    using (var stream = zip.CreateEntry(name,
                        System.IO.Compression.CompressionLevel.Fastest).Open())
                    {
                        using (var writer = new System.IO.StreamWriter(stream))
                            writer.Write(contents);
                    }
                }
                // Read only after the archive's using block ends, since disposing it writes the
                // final archive structures.
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Creates a zip with multiple entries, returns encoded bytes
        /// </summary>
        public static byte[] CreateZip(params string[] items)
        {
            using (var memoryStream = new System.IO.MemoryStream())
            {
                using (var zip = new System.IO.Compression.ZipArchive(
                    memoryStream, System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    // Items alternate name, contents; an odd count makes items[i + 1] throw
                    // IndexOutOfRangeException for the last name.
                    for (int i = 0; i < items.Length; i += 2)
                    {
                        using (var stream = zip.CreateEntry(items[i],
                            System.IO.Compression.CompressionLevel.Fastest).Open())
                        {
                            using (var writer = new System.IO.StreamWriter(stream)) writer.Write(items[i + 1]);
                        }
                    }
                }
                return memoryStream.ToArray();
            }
        }
    }
}

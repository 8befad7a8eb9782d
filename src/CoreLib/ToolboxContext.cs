using System.IO;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that reads an embedded assembly stream into memory.
    /// </summary>
    internal sealed class ToolboxContext
    {
        internal static byte[] DisposeAddin(long currentFilter, Stream logMap)
        {
            // Reads the whole stream; currentFilter is the caller's tag and does not change the
            // bytes.
            using (var memory = new MemoryStream())
            {
                logMap.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}

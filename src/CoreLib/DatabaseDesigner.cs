/*
 * Holds one MemoryStream in a static field. Its Position carries over between uses, so a reader
 * that follows a writer starts wherever the writer stopped.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Tar;

namespace CoreLib
{
    sealed class DatabaseDesigner
    {
        internal static MemoryStream currentFilter;
    }
}

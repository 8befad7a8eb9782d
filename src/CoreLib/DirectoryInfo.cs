/*
 * Holds one MethodTree in a static field. Inside namespace CoreLib, the name DirectoryInfo means
 * this class and hides System.IO.DirectoryInfo, even though System.IO is imported.
 */
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Timers;

namespace CoreLib
{
    sealed class DirectoryInfo
    {
        internal static MethodTree currentFilter;
    }
}

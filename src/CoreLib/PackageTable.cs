/*
 * Keeps one SharpZipLib ZipFile in a static field. A ZipFile is disposable and holds its archive
 * open until it is closed.
 */
using Seldevel.Licensing;

namespace CoreLib
{
    sealed class PackageTable
    {
        internal static ICSharpCode.SharpZipLib.Zip.ZipFile currentFilter;
    }
}

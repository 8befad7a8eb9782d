/*
 * Holds one MagnetoClient in an assembly-wide static field, at its default value until assigned.
 */
using MagHubClient;
using ICSharpCode.SharpZipLib.Checksum;

namespace CoreLib
{
    sealed class DirectoryTree
    {
        internal static MagnetoClient currentFilter;
    }
}

/*
 * Holds one ControlAttribute in an assembly-wide static field, at its default value until
 * assigned.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Tar;

namespace CoreLib
{
    sealed class ProjectConverter
    {
        internal static ControlAttribute currentFilter;
    }
}

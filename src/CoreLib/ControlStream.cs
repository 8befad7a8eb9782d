/*
 * Keeps one ConnectionInfo in an internal static field, at its default value until assigned.
 */
using ICSharpCode.SharpZipLib.GZip;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    sealed class ControlStream
    {
        internal static ConnectionInfo currentFilter;
    }
}

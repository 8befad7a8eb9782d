/*
 * Holds one reflection MethodInfo in an internal static field. It starts null, so it must be
 * assigned before any reflection call goes through it.
 */
using System.Reflection;
using AngleSharp.Dom.Events;
using MagHubShared;
using ICSharpCode.SharpZipLib.Checksum;
using System.Net.Sockets;

namespace CoreLib
{
    sealed class BookmarkService
    {
        internal static MethodInfo currentFilter;
    }
}

/*
 * Compares two WindowEventArgs by passing both to WindowEventArgs.PublishAssembly and returning
 * its result.
 */
using System.Diagnostics.Contracts;
using System.Security.Cryptography;

namespace CoreLib
{
    internal sealed class NodeTree
    {
        internal static bool QuoteDirectory(WindowEventArgs currentFilter, WindowEventArgs logMap)
        {
            return WindowEventArgs.PublishAssembly(currentFilter, logMap);
        }
    }
}

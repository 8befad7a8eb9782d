/*
 * Concatenates two strings, treating null as empty, so "ab" plus null gives "ab".
 */
using System.Security.Policy;
using System.Security.AccessControl;
using Remoting;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class MemoryResolver
    {
        internal static string QuoteDirectory(string currentFilter, string logMap)
        {
            return currentFilter + logMap;
        }
    }
}

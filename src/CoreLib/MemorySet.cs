/*
 * Returns the object as a ServiceNotFoundException, or null when it is null or any other type.
 */
using System.Net.Http;
using System.Security;
using System.Security.AccessControl;
using Remoting;
using Microsoft.Win32.SafeHandles;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class MemorySet
    {
        internal static ServiceNotFoundException QuoteDirectory(object currentFilter)
        {
            return currentFilter as ServiceNotFoundException;
        }
    }
}

/*
 * Static sequence of ClientSentinelInfo records, null until assigned.
 */
using Seldevel.Controller;

namespace CoreLib
{
    sealed class PageToken
    {
        internal static System.Collections.Generic.IEnumerable<ClientSentinelInfo> currentFilter;
    }
}

/*
 * Keeps one RouteHosts in an internal static field, at its default value until assigned.
 */
using System.Net.Sockets;
using Seldevel.Model;

namespace CoreLib
{
    sealed class PageInfo
    {
        internal static RouteHosts currentFilter;
    }
}

/*
 * Static array of PackageService entries, null until assigned; the StoreScope callback passes a
 * single one.
 */
using Seldevel.Controller;
using System.Net.NetworkInformation;

namespace CoreLib
{
    sealed class ServerSerializer
    {
        internal static PackageService[] currentFilter;
    }
}

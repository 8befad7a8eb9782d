/*
 * Keeps one MacVendorBinaryReader in an internal static field, at its default value until
 * assigned.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using static System.Console;

namespace CoreLib
{
    sealed class Menu
    {
        internal static MacAddressVendorLookup.MacVendorBinaryReader currentFilter;
    }
}

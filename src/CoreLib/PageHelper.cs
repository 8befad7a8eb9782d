/*
 * Returns the runtime type handle of System.Net.IPAddress, obtained through typeof.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace CoreLib
{
    internal sealed class PageHelper
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(IPAddress).TypeHandle;
        }
    }
}

/*
 * Direct-casts an object to Exception; derived exceptions pass, non-exceptions throw
 * InvalidCastException.
 */
using System;
using Remoting;
using Seldevel.Controller;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class NetworkService
    {
        internal static System.Exception QuoteDirectory(object currentFilter)
        {
            return (System.Exception)currentFilter;
        }
    }
}

/*
 * Defines a custom exception whose constructors pass an optional message and inner exception
 * straight to Exception.
 */
using System;
using System.Timers;
using Newtonsoft.Json;

namespace CoreLib
{
    public class ConnectionTree : Exception
    {
        public ConnectionTree()
        {

        }

        public ConnectionTree(string currentFilter) : base(currentFilter)
        {

        }

        /// <summary>
        /// Keeps the causing exception as InnerException for later inspection.
        /// </summary>
        public ConnectionTree(string currentFilter, Exception logMap) : base(currentFilter, logMap)
        {
            
        }
    }
}

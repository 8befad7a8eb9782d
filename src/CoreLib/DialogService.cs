/*
 * An exception type with the three usual constructors, each passing its message and optional inner
 * exception straight to Exception.
 */
using System;
using System.Net.Http.Headers;

namespace CoreLib
{
    public class DialogService : Exception
    {
        public DialogService()
        {
        }

        public DialogService(String currentFilter)
            : base(currentFilter)
        {
        }

        public DialogService(String currentFilter, Exception logMap)
            : base(currentFilter, logMap)
        {
        }
    }
}

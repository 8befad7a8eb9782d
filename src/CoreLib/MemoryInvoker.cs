/*
 * Message-only exception that stops an export when the samples cannot be written.
 */
using System;

namespace CoreLib
{
    public class MemoryInvoker : Exception
    {
        public MemoryInvoker(string message) : base(message)
        {

        }
    }
}

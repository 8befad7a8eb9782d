/*
 * Exception type with an empty message and no other data.
 */
using System;

namespace Seldevel.ExceptionManagement
{
    public class EmptySupportException : Exception
    {
        public EmptySupportException() : base(string.Empty) { }
    }
}

/*
 * Exception with no extra data. Its three constructors pass an optional message and inner
 * exception straight to Exception.
 */
using System;

namespace Seldevel.Persistence
{
    public class SessionAlreadyInUseException : Exception
    {
        public SessionAlreadyInUseException()
        {
        }

        public SessionAlreadyInUseException(string message) : base(message)
        {
        }

        public SessionAlreadyInUseException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

/*
 * The message formats a resource string with the operation name, or with a default resource string
 * when operation is null.
 */
using System;

namespace Seldevel.Persistence
{
    public class SessionHasNotBeenPersistedException : Exception
    {
        public SessionHasNotBeenPersistedException(string operation = null)
            : base(string.Format(CoreLib.SymbolList.QuoteDirectory(34240), operation ?? CoreLib.SymbolList.QuoteDirectory(34398)))
        {
        }
    }
}

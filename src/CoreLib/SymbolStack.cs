/*
 * Void callback type receiving a list of session ID strings.
 */
using System.Collections.Generic;

namespace CoreLib
{
    public delegate void SymbolStack(List<string> sessionIDs);
}

/*
 * Wraps an inner exception under a fixed message taken from SymbolList.QuoteDirectory.
 */
using System;

namespace CoreLib
{
    public class ProjectEditor : Exception
    {
        public ProjectEditor(Exception innerException) : base(SymbolList.QuoteDirectory(39809), innerException) { }
    }
}

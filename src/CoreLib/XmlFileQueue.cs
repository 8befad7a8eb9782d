/*
 * Exception that wraps an inner error under a fixed message and stores element, propertySource and
 * source in Data under three fixed keys.
 */
using System;

namespace CoreLib
{
    public class XmlFileQueue : Exception
    {
        public XmlFileQueue(Exception innerException, string element, string propertySource, string source)
            : base(SymbolList.QuoteDirectory(57277), innerException)
        {
            this.Data[SymbolList.QuoteDirectory(57322)] = element;
            this.Data[SymbolList.QuoteDirectory(57347)] = propertySource;
            this.Data[SymbolList.QuoteDirectory(57372)] = source;
        }
    }
}

/*
 * Async contract that reads a Stream together with a SymbolAttribute and yields a string.
 */
using System.IO;
using System.Threading.Tasks;

namespace CoreLib
{
    public interface PcitureInvoker
    {
        Task<string> QuoteDirectory(Stream currentFilter, SymbolAttribute logMap);
    }
}

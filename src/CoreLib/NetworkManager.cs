/*
 * Async contract that turns a SymbolAttribute into a FileSet image; NodeScope extends it.
 */
using System.Threading.Tasks;

namespace CoreLib
{
    public interface NetworkManager
    {
        Task<FileSet> QuoteDirectory(SymbolAttribute currentFilter);
    }
}

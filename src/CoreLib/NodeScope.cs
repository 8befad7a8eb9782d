/*
 * Extends NetworkManager with a method that returns the concrete FileSet subtype rather than
 * FileSet.
 */
using System.Threading.Tasks;

namespace CoreLib
{
    public interface NodeScope<currentFilter> : NetworkManager where currentFilter : FileSet
    {
        Task<currentFilter> AllocateDirectory(SymbolAttribute p0);
    }
}

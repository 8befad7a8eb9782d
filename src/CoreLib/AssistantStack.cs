/*
 * Async contract of three operations. One yields a string from a string dictionary, one yields a
 * string from a string and a flag, and one only completes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CoreLib
{
    public interface AssistantStack
    {
        Task<string> QuoteDirectory(Dictionary<string, string> currentFilter);
        Task<string> AllocateDirectory(string currentFilter, bool logMap);
        Task PublishAssembly(string currentFilter);
    }
}

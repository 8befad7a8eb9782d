/*
 * Async contract that produces bytes from a string, a license and an int. The int's -1 default is
 * compiled into each caller.
 */
using MagHubClient;
using System.Threading.Tasks;

namespace CoreLib
{
    public interface EditorSettings
    {
        Task<byte[]> QuoteDirectory(string currentFilter, Seldevel.Licensing.ILicense logMap, int idToken = -1);
    }
}

/*
 * Static slot for a pending task that yields a string-to-string lookup. ILookup returns an empty
 * sequence, not an error, for a missing key.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    sealed class ConnectionOptions
    {
        internal static Task<ILookup<string, string>> currentFilter;
    }
}

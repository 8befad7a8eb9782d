/*
 * Holds one HttpContent in a static field, null until assigned; HttpContent is disposable.
 */
using Microsoft.Data.Sqlite;
using System.Net.Http;

namespace CoreLib
{
    sealed class ResourceResolver
    {
        internal static HttpContent currentFilter;
    }
}

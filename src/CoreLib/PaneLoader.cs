/*
 * Keeps one CommandInfo in an assembly-wide static field, at its default value until assigned.
 */
using MagHubClient;
using MagHubShared;
using System.Net.Http.Headers;
namespace CoreLib
{
    sealed class PaneLoader
    {
        internal static CommandInfo currentFilter;
    }
}

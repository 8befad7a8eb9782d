using AngleSharp.Dom.Xml;
using MagHubClient;

namespace CoreLib
{
    sealed class ContextEditor
    {
        internal static SentinelClient currentFilter;
    }
}

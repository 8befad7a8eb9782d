using AngleSharp.Dom;
using AngleSharp.Dom.Events;
using AngleSharp.Dom.Html;
using AngleSharp.Io.Network;
using AngleSharp.Parser.Html;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    sealed class PageEventArgs
    {
        internal static NodeLayout currentFilter;
    }
}

/*
 * Holds one NodeLayout callback in a static field. It starts null, and invoking a null delegate
 * throws NullReferenceException.
 */
using AngleSharp.Dom;
using AngleSharp.Dom.Events;
using AngleSharp.Html.Dom;
using AngleSharp.Io;
using AngleSharp.Html.Parser;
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

/*
 * Static list of Seldevel IComment items, null until created; StubService keeps a single IComment.
 * Reading the list before it is assigned throws NullReferenceException.
 */
using AngleSharp.Dom;
using AngleSharp.Dom.Events;
using AngleSharp.Css.Parser;
using System.Collections.Generic;
using AngleSharp.Html.Dom;
using ICSharpCode.SharpZipLib.GZip;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    sealed class TextFileLayout
    {
        internal static System.Collections.Generic.List<Seldevel.Model.IComment> currentFilter;
    }
}

using AngleSharp.Dom;
using AngleSharp.Dom.Events;
using AngleSharp.Parser.Css;
using System.Collections.Generic;
using AngleSharp.Dom.Html;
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

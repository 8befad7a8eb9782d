using AngleSharp.Css;
using AngleSharp.Parser.Css;
using AngleSharp;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    sealed class TextFileList
    {
        internal static DialogSite currentFilter;
    }
}

/*
 * Holds one DialogSite in an internal static field, at its default value until assigned.
 */
using AngleSharp.Css;
using AngleSharp.Css.Parser;
using AngleSharp;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    sealed class TextFileList
    {
        internal static DialogSite currentFilter;
    }
}

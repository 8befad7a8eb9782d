using AngleSharp.Io;
using AngleSharp.Parser.Css;

namespace CoreLib
{
    sealed class FunctionContext
    {
        internal static DockingPaneEventArgs currentFilter;
    }
}

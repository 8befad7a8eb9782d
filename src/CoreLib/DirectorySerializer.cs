/*
 * Contract that takes a string, exposes a DialogScope and a LiteHtmlSharp Container, and has a
 * parameterless operation.
 */
using LiteHtmlSharp;

namespace CoreLib
{
    public interface DirectorySerializer
    {
        void QuoteDirectory(string currentFilter);
        DialogScope JSEngine { get; }
        Container LiteHtmlContainer { get; }
        void AllocateDirectory();
    }
}

/*
 * Contract that accepts one PluginTree and returns another, has a parameterless operation, and
 * exposes DirectoryLoader instances as an enumerable.
 */
namespace CoreLib
{
    public interface BitmapTable
    {
        void QuoteDirectory(PluginTree currentFilter);
        PluginTree AllocateDirectory();
        void PublishAssembly();
        System.Collections.Generic.IEnumerable<DirectoryLoader> DisposeAddin { get; }
    }
}

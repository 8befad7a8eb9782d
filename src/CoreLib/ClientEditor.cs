/*
 * Read-only contract for product and platform details: a ProductOS, a ReferenceFactory, a
 * GroupQueue value named PP2Platform, and four strings, one of them named AppDataFolder.
 * GroupQueue is the seven-member enum declared here, and its default is currentFilter (0).
 */
using Seldevel.Common;

namespace CoreLib
{
    public interface ClientEditor
    {
        ProductOS ProductOS { get; }
        ReferenceFactory AboutInfo { get; }
        GroupQueue PP2Platform { get; }
        string AppDataFolder { get; }
        string PublishAssembly { get; }
        string QuoteDirectory { get; }
        string AllocateDirectory { get; }
    }
}

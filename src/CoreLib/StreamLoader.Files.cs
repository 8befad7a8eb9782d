using Seldevel.Commands;

namespace CoreLib
{
    /// <summary>
    /// The trace-file export SavePP2 calls.
    /// </summary>
    public partial class StreamLoader
    {
        private readonly ExportDataCommand argumentDescription = new ExportDataCommand();
    }
}

namespace CoreLib
{
    /// <summary>
    /// Only the type of ToolbarSettings' static field (CoreLib.cs); nothing reads or writes that
    /// field, so the type has no members.
    /// </summary>
    internal sealed class PcitureScope
    {
    }
}

namespace CoreLib
{
    /// <summary>
    /// Only named by a field or cast helper of the first commit; nothing reads a member.
    /// </summary>
    internal sealed class DialogSite
    {
    }
}

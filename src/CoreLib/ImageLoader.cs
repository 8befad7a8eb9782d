namespace CoreLib
{
    /// <summary>
    /// Only named by SelectionService's reset helper; nothing reads a member.
    /// </summary>
    internal struct ImageLoader
    {
    }
}

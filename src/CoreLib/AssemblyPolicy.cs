namespace CoreLib
{
    /// <summary>
    /// Holds the tenant tag written to the log when the timeout thread starts.
    /// </summary>
    internal sealed class AssemblyPolicy
    {
        // Placeholder text: the real tag is not in the tree.
        internal const string Tenant = nameof(Tenant);
    }
}

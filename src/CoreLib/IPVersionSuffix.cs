namespace CoreLib
{
    /// <summary>
    /// The address family a server name asks for: its "ipv4:" / "ipv6:" prefix, or none.
    /// </summary>
    public enum IPVersionSuffix
    {
        Default,
        IPv4,
        IPv6
    }
}

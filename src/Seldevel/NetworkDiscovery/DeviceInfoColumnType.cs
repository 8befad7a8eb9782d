namespace Seldevel.NetworkDiscovery
{
    /// <summary>
    /// Columns of the discovered-device table (DeviceInfo.GetColumnValue).
    /// </summary>
    public enum DeviceInfoColumnType
    {
        IP,
        Hostname,
        MacAddr,
        MacVender,
        PingLatency,
        Protocols,
        Descriptions
    }
}

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// A packet generator; ConfigConverter, FunctionSet and StoreTree implement it.
    /// </summary>
    public interface IPacketGenerator
    {
    }

    /// <summary>
    /// Settings of one packet generator type; read back as its concrete type.
    /// </summary>
    public interface IPacketGeneratorSettings
    {
    }
}

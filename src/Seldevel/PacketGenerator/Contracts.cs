using System;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// A packet generator; ConfigConverter, FunctionSet and StoreTree implement it.
    /// </summary>
    public interface IPacketGenerator
    {
        /// <summary>
        /// Run by each of the generator's threads when it starts.
        /// </summary>
        Action ThreadPrioritySetter { get; set; }

        /// <summary>
        /// Raised for every probe when its answer arrives or it times out.
        /// </summary>
        event EventHandler<PacketInformation> OnPacketResponse;

        /// <summary>
        /// Raised with the collector ID a failure belongs to.
        /// </summary>
        event CoreLib.ViewDesigner ContextException;

        void Start();

        void EnsureStarted();

        void Stop();

        void SendPackets(params PacketInformation[] packetRequests);
    }

    /// <summary>
    /// Settings of one packet generator type; read back as its concrete type.
    /// </summary>
    public interface IPacketGeneratorSettings
    {
    }
}

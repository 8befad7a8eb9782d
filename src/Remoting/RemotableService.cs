using System;
using System.Collections.Generic;
using System.Reflection;

namespace Remoting
{
    /// <summary>
    /// Server-side object reachable through a transport under its ContractID.
    /// </summary>
    public class RemotableService : IDisposable
    {
        /// <summary>
        /// A single service is registered under name itself, any other under a unique ID made from
        /// name. A null transport registers nothing.
        /// </summary>
        public RemotableService(IServerTransport transport, string name, bool single)
        {
            Transport = transport;
            ContractID = single ? name : name + "/" + Guid.NewGuid().ToString("N");
            transport?.Register(ContractID, this);
        }

        public IServerTransport Transport { get; private set; }

        public string ContractID { get; set; }

        public virtual void Dispose()
        {
            Transport?.Unregister(ContractID);
        }
    }

    /// <summary>
    /// Custom wire formats per type. The in-process transport hands objects over as they are, so
    /// the pairs are only kept.
    /// </summary>
    public static class Serializer
    {
        internal static readonly Dictionary<Type, Tuple<Func<object, byte[]>, Func<Type, byte[], object>>> Custom =
            new Dictionary<Type, Tuple<Func<object, byte[]>, Func<Type, byte[], object>>>();

        public static void RegisterCustomSerializer<T>(Func<object, byte[]> serialize, Func<Type, byte[], object> deserialize)
        {
            lock (Custom)
                Custom[typeof(T)] = Tuple.Create(serialize, deserialize);
        }
    }

    /// <summary>
    /// Which construct types and which assemblies the contracts are taken from.
    /// </summary>
    public static class ContractHelper
    {
        public static ConstructType Type { get; private set; }

        public static Assembly[] Assemblies { get; private set; }

        public static void Init(ConstructType type, Assembly[] assemblies)
        {
            Type = type;
            Assemblies = assemblies;
        }
    }
}

using System;

namespace Remoting
{
    /// <summary>
    /// How a class is built on the other side. The names are the ones the tree uses.
    /// </summary>
    [Flags]
    public enum ConstructType
    {
        Default = 0,
        Direct = 1,
        Class = 2,
        Static = 4,
        Remote = 8,
        Client = 16,
        Session = 32,
        Referenceable = 64,
        Output = 128,
        Transfer = 256,
        DataContext = 512,
        Addin = 1024,
        Deployment = 2048,
        Descendants = 4096,
        SelfAndChildren = 8192,
        Isolated = 16384,
        Synchronization = 32768,
        All = 65535
    }

    public class ConstructClassAttribute : Attribute
    {
        public ConstructClassAttribute(ConstructType type)
        {
            Type = type;
        }

        public ConstructType Type { get; private set; }
    }

    /// <summary>
    /// Marks a type that crosses the wire; the number is its contract version.
    /// </summary>
    public class ContractAttribute : Attribute
    {
        public ContractAttribute(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }

    /// <summary>
    /// Marks a member that crosses the wire; the number identifies it there.
    /// </summary>
    public class MemberAttribute : Attribute
    {
        public MemberAttribute(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class BeforeSerializeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class AfterDeserializeAttribute : Attribute
    {
    }

    /// <summary>
    /// A value of the marked class reaches the client as the surrogate type, through the implicit
    /// operator between the two.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HasSurrogateTypeAttribute : Attribute
    {
        public HasSurrogateTypeAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }
}

using System.IO;

namespace CoreLib
{
    /// <summary>
    /// Metadata of the trace file (from version 4.10): who saved it, on what, for which target and
    /// when. TimeOffset is the saver's offset from UTC in minutes; TimeOfSave a stored time
    /// (ActionInfo).
    /// </summary>
    public class ClientInfo
    {
        public decimal Version { get; set; }

        public GroupQueue Platform { get; set; }

        public string OS { get; set; }

        public string Build { get; set; }

        public string OriginalTarget { get; set; }

        public string TargetIP { get; set; }

        public string TargetName { get; set; }

        public string TimeZone { get; set; }

        public int TimeOffset { get; set; }

        public double TimeOfSave { get; set; }

        public void AllocateDirectory(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write((int)Platform);
            ActionInfo.DisposeAddin(writer, OS);
            ActionInfo.DisposeAddin(writer, Build);
            ActionInfo.DisposeAddin(writer, OriginalTarget);
            ActionInfo.DisposeAddin(writer, TargetIP);
            ActionInfo.DisposeAddin(writer, TargetName);
            ActionInfo.DisposeAddin(writer, TimeZone);
            writer.Write((short)TimeOffset);
            writer.Write(TimeOfSave);
        }

        public static ClientInfo QuoteDirectory(BinaryReader reader)
        {
            var info = new ClientInfo();
            info.Version = reader.ReadDecimal();
            info.Platform = (GroupQueue)reader.ReadInt32();
            info.OS = ActionInfo.PublishAssembly(reader);
            info.Build = ActionInfo.PublishAssembly(reader);
            info.OriginalTarget = ActionInfo.PublishAssembly(reader);
            info.TargetIP = ActionInfo.PublishAssembly(reader);
            info.TargetName = ActionInfo.PublishAssembly(reader);
            info.TimeZone = ActionInfo.PublishAssembly(reader);
            info.TimeOffset = reader.ReadInt16();
            info.TimeOfSave = reader.ReadDouble();
            return info;
        }
    }
}

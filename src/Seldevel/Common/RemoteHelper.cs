/*
 * Sets up remoting serialization. The first Init call registers custom byte converters for
 * MetaSettings and ExceptionBundle, and every Init call passes the construct type and an assembly
 * list to ContractHelper.Init.
 */
using System;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Remoting;
using MetaUI;
using Seldevel.ExceptionManagement;

namespace Seldevel.Common
{
    public static class RemoteHelper
    {
        private static bool _initialized;
        static RemoteHelper()
        {
        }

        public static void Init(ConstructType type)
        {
            // _initialized only guards serializer registration, so repeat calls skip it but still
            // reach ContractHelper.Init.
            if (!_initialized)
            {
                new CoreLib.QueueSerializer();

                Serializer.RegisterCustomSerializer<MetaSettings>(SerializeMetaSettings, DeserializeMetaSettings);
                Serializer.RegisterCustomSerializer<ExceptionBundle>(
                    obj => Encoding.UTF8.GetBytes(CoreLib.DomainTable.QuoteDirectory(obj).ToJson(Formatting.None)),
                    (t, b) => JsonConvert.DeserializeObject<ExceptionBundle>(Encoding.UTF8.GetString(b)));

                _initialized = true;
            }

            ConstructType constructType = type;
            Assembly[] assemblyArray = CoreLib.ActivitySerializer.QuoteDirectory(1);
            // Fills the first slot of the array from ActivitySerializer with the assembly that
            // defines the type behind NetworkSet's handle.
            assemblyArray[0] = System.Type.GetTypeFromHandle(CoreLib.NetworkSet.QuoteDirectory()).Assembly;
            ContractHelper.Init(constructType, assemblyArray);
        }

        public static byte[] SerializeMetaSettings(object obj)
        {
            // Both converters round-trip through UTF-8 text, so the deserializer must decode with
            // the same encoding.
            string str = CoreLib.ResourceScope.QuoteDirectory(obj).Serialize(false);
            return Encoding.UTF8.GetBytes(str);
        }

        public static object DeserializeMetaSettings(Type type, byte[] bytes)
        {
            return MetaSettings.Deserialize(Encoding.UTF8.GetString(bytes));
        }
    }
}

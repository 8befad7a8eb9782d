/*
 * Base for groups of settings whose SerializableSetting-marked properties are converted by
 * reflection to and from a flat dictionary of names and strings. The constructor fills marked
 * properties from each attribute's default string, so a freshly created instance holds the
 * defaults. Serialize writes only the properties whose string form differs from such a fresh
 * instance. DeserializeInto parses strings back into an existing instance and leaves absent names
 * untouched. Both directions go through the two static tables below and use invariant culture, so
 * stored values read the same under any locale.
 */
using CoreLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Activator = System.Activator;

namespace Seldevel.Common
{
    public abstract class SerializableSettings
    {
        private const string dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Types missing here, such as bool, string and enums, fall back to ToString, and the
        /// matching parser must accept that output: true becomes "True", which bool.Parse reads
        /// back. DateTime is stored in UTC with millisecond precision, so finer ticks are lost on a
        /// round trip.
        /// </summary>
        private static Dictionary<Type, Func<object, string>> settingSerializers = new Dictionary<Type, Func<object, string>>
        {
            { typeof(int), i => ((int)i).ToString(CultureInfo.InvariantCulture) },
            { typeof(long), i => ((long)i).ToString(CultureInfo.InvariantCulture) },
            { typeof(float), i => ((float)i).ToString(CultureInfo.InvariantCulture) },
            { typeof(double), i => ((double)i).ToString(CultureInfo.InvariantCulture) },
            { typeof(byte), i => ((byte)i).ToString(CultureInfo.InvariantCulture) },
            { typeof(TimeSpan), i => ((TimeSpan)i).ToString("c", CultureInfo.InvariantCulture) },
            { typeof(DateTime), i => ((DateTime)i).ToUniversalTime().ToString(dateTimeFormat, CultureInfo.InvariantCulture) },
            { typeof(List<string>), i => string.Join(",", (List<string>)i) },
        };
        /// <summary>
        /// Keys must match the property type exactly. A type that is neither an enum nor listed
        /// here needs a constructor that takes one string.
        /// </summary>
        private static Dictionary<Type, Func<string, object>> settingDeserializers = new Dictionary<Type, Func<string, object>>
        {
            { typeof(string), i => i },
            { typeof(int), i => int.Parse(i, CultureInfo.InvariantCulture) },
            { typeof(long), i => long.Parse(i, CultureInfo.InvariantCulture) },
            { typeof(float), i => float.Parse(i, CultureInfo.InvariantCulture) },
            { typeof(double), i => double.Parse(i, CultureInfo.InvariantCulture) },
            { typeof(byte), i => byte.Parse(i, CultureInfo.InvariantCulture) },
            { typeof(bool), i => bool.Parse(i) },
            { typeof(TimeSpan), i => TimeSpan.ParseExact(i, "c", CultureInfo.InvariantCulture) },
            { typeof(DateTime), i => DateTime.SpecifyKind(DateTime.ParseExact(i, dateTimeFormat, CultureInfo.InvariantCulture), DateTimeKind.Utc) },
            { typeof(List<string>), i => new List<string>(i.Split(',')) },
        };

        public SerializableSettings(string settingsGroupName)
        {
            this.GroupName = settingsGroupName;


            // This runs for every subclass instance, including the throwaway ones that Serialize
            // and DeserializeInto create, so those instances carry the attribute defaults too.
            // Properties without a default keep their type's default.
            foreach (var prop in this.GetType().GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting))))
            {
                string defaultValue = prop.GetCustomAttribute<SerializableSetting>().DefaultValue;
                if (defaultValue != null)
                {
                    // se u suno slucaju da postoji default vrijednost, dodaj je u property
                    // for example [SerializableSetting("default value")]
                    object unserialized = settingStringToObject(defaultValue, prop.PropertyType);
                    prop.SetValue(this, unserialized);
                }
            }
        }

        private static string settingObjectToString(object obj)
        {
            // Null maps to the empty string, so in Serialize a null string setting and an empty
            // one compare equal and neither is written.
            if (obj == null)
                return "";

            Type type = obj.GetType();

            if (settingSerializers.ContainsKey(type))
                return settingSerializers[type](obj);

            return obj.ToString();
        }
        private static object settingStringToObject(string settingString, Type type)
        {
            if (type.GetTypeInfo().IsEnum)
                return Enum.Parse(type, settingString);
            if (settingDeserializers.ContainsKey(type))
                return settingDeserializers[type](settingString);
            // As a last resort, the property type must offer a public constructor with a single
            // string parameter, or this throws.
            return Activator.CreateInstance(type, settingString);
        }

        public static T GetDefault<T>()
        {
            // Needs a public parameterless constructor; for a settings subclass the result carries
            // the attribute defaults.
            return (T)Activator.CreateInstance(typeof(T));
        }


        public string GroupName { get; private set; }


        /// <summary>
        /// Vraca plitku kopiju sa istom vrijednosti za sve SerializableSettings properties
        /// </summary>
        /// <returns>Kopija</returns>
        public T Clone<T>()
        {
            Type type = this.GetType();
            // The generic argument must be exactly the runtime type; a base or derived type is
            // rejected.
            if (typeof(T) != type)
                throw new Exception("Specified substitution type must be the same as clone's type");

            T newSettings = Activator.CreateInstance<T>();
            // Only marked properties are copied, and reference values such as lists are shared
            // between the original and the copy.
            foreach (var prop in type.GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting))))
                prop.SetValue(newSettings, prop.GetValue(this));

            return newSettings;
        }

        /// <summary>
        /// Serializes all properties marked with SerializableSetting into a dictionary
        /// </summary>
        /// <returns>Dictionary containing all properties as strings</returns>
        public Dictionary<string, string> Serialize()
        {
            Type type = this.GetType();
            // The baseline holds the attribute defaults, so a property is written only when it
            // differs. For example, a default of "5" with a current value of 5 gives "5" on both
            // sides, and the name is left out.
            var defaultObject = Activator.CreateInstance(type);
            var serializableProperties = type.GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting)));


            Dictionary<string, string> serializationData = new Dictionary<string, string>();
            foreach (PropertyInfo prop in serializableProperties)
            {
                string settingName = prop.Name;
                string currentValue = settingObjectToString(prop.GetValue(this));
                string defaultValue = settingObjectToString(prop.GetValue(defaultObject));

                if (currentValue != defaultValue)
                    serializationData.Add(settingName, currentValue);
            }
            return serializationData;
        }

        public static SerializableSettings DeserializeInto(object instance, Dictionary<string, string> dict, out XmlFileQueue[] parsingExceptions)
        {
            Type type = instance.GetType();
            var serializableProperties = type.GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting)));


            List<XmlFileQueue> exceptionList = new List<XmlFileQueue>();

            // This fresh instance is used only to recover a property's default when its stored
            // string fails to parse.
            var newConfiguration = Activator.CreateInstance(type);
            foreach (PropertyInfo prop in serializableProperties)
            {
                PropertyInfo localVariable = prop; // VAZNO!
                if (dict.ContainsKey(localVariable.Name))
                {
                    try
                    {
                        var obj = settingStringToObject(dict[localVariable.Name], localVariable.PropertyType);
                        localVariable.SetValue(instance, obj);
                    }
                    catch (Exception)
                    {
                        // A bad string, such as "abc" for an int, resets the property to its
                        // default instead of keeping the previous value. The default is recovered
                        // by passing the fresh instance's value through the same converters.
                        object obj = settingStringToObject(settingObjectToString(localVariable.GetValue(newConfiguration)), localVariable.PropertyType);
                        localVariable.SetValue(instance, obj);
                    }
                }
            }
            parsingExceptions = exceptionList.ToArray();
            return (SerializableSettings)instance;
        }


        public static T Deserialize<T>(Dictionary<string, string> dict, out XmlFileQueue[] parsingExceptions)
        {

            // The instance created as T is filled and returned, so the cast back to T matches its
            // runtime type. The detour through object is needed because T is unconstrained.
            return (T)(object)SerializableSettings.DeserializeInto(Activator.CreateInstance<T>(), dict, out parsingExceptions);


        }
    }
}

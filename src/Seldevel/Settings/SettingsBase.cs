/*
 * Base class for every settings object. The constructor uses reflection to give each
 * Setting-marked property its default. Serialization writes only the values that differ from their
 * defaults, recursing into lists and nested objects. CopyFrom copies the copyable settings between
 * objects of exactly the same type. The Deserialize overloads load through Json.NET and then call
 * Initialize. A property's default comes from a static dictionary when UpdatePropDefault has set
 * one, and otherwise from its attributes, with a match for the current platform taking priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MetaUI;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;
using Remoting;

namespace Seldevel.Settings
{
	public abstract partial class SettingsBase
	{
		public SettingsBase()
		{
			// GetType is the runtime type, so subclass properties are included. This runs before
			// subclass constructor bodies, which can then overwrite these defaults.
			PropertyInfo[] props = GetType().GetProperties(); // data settings
            foreach(var prop in props.Where(prop => prop.IsDefined(typeof(SettingAttribute))))
			{
				object value = GetPropertyDefault(prop);
				// A default whose type differs from the property's is converted, for example a
				// boxed int for a long property; this requires an IConvertible value.
				if (value != null && value.GetType() != prop.PropertyType)
				{
					value = Convert.ChangeType(value, prop.PropertyType);
				}
				// A null default sets a value-type property to its zero value, and on a property
				// with a custom setter, such as ServerConfiguration.Shared, that setter runs.
				prop.SetValue(this, value); // set the object's property to the default value
			}
		}
		
		/// <summary>
		/// With [Setting(1)] and [Setting(2, p)] on a property, running on platform p gives 2 and
		/// stops the search. On any other platform it gives 1, and when several attributes have no
		/// platform, the last one read wins.
		/// </summary>
		private object GetPropertyDefault(PropertyInfo property)
		{
			object defaultValue = null;
			
			// The dictionary is static and shared by every instance, so each read and write takes
			// this lock.
			lock (updatedDefaults)
			{
				if (updatedDefaults.TryGetValue(property, out defaultValue))
					return defaultValue;
			}
			
            foreach (SettingAttribute attr in property.GetCustomAttributes(typeof(SettingAttribute), false))
			{
                if (attr.Platform == ProductOS.NotSpecified)
				{
                    defaultValue = attr.DefaultValue;
				}
				else if (attr.Platform == CoreLib.PackageSerializer.ProductInfo.ProductOS)
				{
                    defaultValue = attr.DefaultValue;
					break;
				}
			}
			
			return defaultValue;
		}

		/// <summary>
		/// Keyed by PropertyInfo, so an override set through one instance applies to every instance
		/// of that type.
		/// </summary>
		private static readonly Dictionary<PropertyInfo, object> updatedDefaults = new Dictionary<PropertyInfo, object>();

		/// <summary>
		/// This records the new default for the property, which later default lookups return
		/// in place of the attribute's value.
		/// </summary>
		protected void UpdatePropDefault(string propName, object defaultValue)
		{
			// Looks the property up by name on the runtime type. It changes the first attribute's
			// DefaultValue and records an override that, from then on, wins over every attribute,
			// including the platform-specific ones.
			var prop = GetType().GetProperty(propName);
			SettingAttribute attr = prop.GetCustomAttribute<SettingAttribute>();
			attr.DefaultValue = defaultValue;
			lock (updatedDefaults)
			{
				updatedDefaults[prop] = defaultValue;
			}
		}

		public virtual void Initialize()
		{
		}

        public virtual void OnSerializing()
        {
            
        }

        public virtual void OnSerialized()
        {

        }
		
		public string Serialize()
		{
			// Writes indented JSON of the diff-from-defaults tree.
			return JsonConvert.SerializeObject(SerializeAsJObject(), Newtonsoft.Json.Formatting.Indented);
		}
		
		public JObject SerializeAsJObject()
		{
			JObject output = new JObject();
			LoadJObject(GetType(), this, output);
			return output;
		}
		
		private bool IsPrimitive(Type type)
		{
			// These types are written as single JSON values; anything else is treated as a list,
			// an image, an IMetaStuff or a nested object.
			return type.GetTypeInfo().IsPrimitive || type == typeof(string) || type == typeof(TimeSpan) || type == typeof(DateTime) || type.GetTypeInfo().IsEnum;
		}
		
		private void LoadJObject(Type type, object value, JObject parent)
		{	
			if(value != null)
				type = value.GetType();
			// OnSerializing and OnSerialized bracket the writing of each SettingsBase, including
			// those nested in lists and properties.
			if(value is SettingsBase)
				(value as SettingsBase).OnSerializing();
		
			foreach(
                PropertyInfo prop in
                    type.GetProperties().Where(prop => prop.IsDefined(typeof(SettingAttribute))))
			{
				object defaultValue = GetPropertyDefault(prop);
				object actualValue = prop.GetValue(value);
				// Boxed values are compared by value, so a JitterGraphHeight of 30 against its
				// default of 30 is left out, while 40 is written.
				if(!object.Equals(defaultValue, actualValue))
				{
					if(IsPrimitive(prop.PropertyType)) // if it's a simple var, add it directly
					{
						parent.Add(prop.Name, new JValue(actualValue));
					}
					else if(IsList(prop.PropertyType, actualValue)) // if it's a list, add each of the items directly
					{
						JArray arrayObj = new JArray();

                        System.Collections.IList list =
                            actualValue as System.Collections.IList;

                        // Every item is written as a nested object. A null item is written as null.
                        foreach (var objValue in list)
                        {    
                            if (objValue == null)
                            {
                                arrayObj.Add(JValue.CreateNull());
                                continue;
                            }
                            JObject listObj = new JObject();
                            LoadJObject(objValue.GetType(), objValue, listObj);
                            arrayObj.Add(listObj);
                        }
						parent.Add(prop.Name, arrayObj);
					}
					else if(actualValue is System.Drawing.Image)
					{
						// An image is written only as its ToString text.
						parent.Add(prop.Name, actualValue.ToString());
					}
                    else if (actualValue is IMetaStuff)
                    {
                        JObject propertyObj = JObject.FromObject(actualValue);
                        parent.Add(prop.Name, propertyObj);
                    }
                    else 
					{
						// Any other object is written as a nested JSON object of its own Setting
						// properties, compared with their defaults in the same way.
						JObject refObj = new JObject();
						LoadJObject(prop.PropertyType, actualValue, refObj);
						parent.Add(prop.Name, refObj);
					}
				}
			}
			if(value is SettingsBase)
				(value as SettingsBase).OnSerialized();
		}

		public virtual void CopyFrom(SettingsBase copyFrom)
		{
			// An exact type match is required, so a subclass instance and a base instance cannot
			// copy between each other.
			if(copyFrom.GetType() != GetType())
			{
				throw new Exception("bad settings type copy");
			}
			PropertyInfo[] props = GetType().GetProperties(); // data settings
			foreach(var prop in props.Where(prop => prop.IsDefined(typeof(SettingAttribute))))
			{
				// When a property has several attributes, only the first one's CanCopy is
				// consulted.
				SettingAttribute attr = prop.GetCustomAttributes(typeof(SettingAttribute),false).FirstOrDefault() as SettingAttribute;
				if(attr.CanCopy)
					prop.SetValue(this, prop.GetValue(copyFrom));
			}		
			
		}
		
		public static T Deserialize<T>(string json) where T : SettingsBase
		{			
			// Properties absent from the JSON keep the values the constructor gave them, which is
			// what lets the default-omitting output of Serialize load back.
			var obj = JsonConvert.DeserializeObject<T>(json);
			obj.Initialize();
			return obj;
		}
		
	    public static T Deserialize<T>(JObject json) where T : SettingsBase
	    {			
	        var obj = json.ToObject<T>();
	        obj.Initialize();
	        return obj;
	    }
		
		public static object Deserialize(JObject json, Type type)
		{	
		    var obj = json.ToObject(type);
            (obj as SettingsBase).Initialize();
	        return obj;
		}
		
		public static object Deserialize(string json, Type type)
		{
		    var obj = JsonConvert.DeserializeObject(json, type);
            (obj as SettingsBase).Initialize();
	        return obj;
		}
		
		 public static void DeserializeInto(string json, object intoObject)
		{
		    // Only the properties present in the JSON are overwritten on the existing object.
		    // Initialize is not called, so an empty configuration list stays empty.
		    JsonConvert.PopulateObject(json, intoObject);
            // do not initialize
		}
	}
}

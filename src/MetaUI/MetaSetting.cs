using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Seldevel.Settings;

namespace MetaUI
{
    /// <summary>
    /// A node of the settings tree: a value (Type other than None), an object (Children named by
    /// member) or a list (Type List, one child per item, named by index). Parent is a runtime link
    /// and is not serialized.
    /// </summary>
    public class MetaSetting
    {
        public string Name { get; set; }
        public MetaSettingType Type { get; set; }
        public object Value { get; set; }
        public List<MetaSetting> Children { get; set; }

        [JsonIgnore]
        public MetaSetting Parent { get; set; }

        [JsonIgnore]
        public string ValueStr
        {
            get { return Value == null ? null : Convert.ToString(Value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// A dotted path below this node, for example "Configurations.0.Name"; when it does not
        /// start at a child, the first match further down (depth-first) is taken. Null when none.
        /// </summary>
        public MetaSetting this[string path]
        {
            get { return GetSetting(path); }
        }

        public MetaSetting GetSetting(string path)
        {
            if (string.IsNullOrEmpty(path) || Children == null)
            {
                return null;
            }
            MetaSetting node = this;
            foreach (var name in path.Split('.'))
            {
                node = node.Children?.FirstOrDefault(c => c.Name == name);
                if (node == null)
                {
                    break;
                }
            }
            if (node != null)
            {
                return node;
            }
            foreach (var child in Children)
            {
                var found = child.GetSetting(path);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T GetValue<T>()
        {
            return (T)ConvertTo(Value, typeof(T));
        }

        public void SetValue(object value)
        {
            Value = value;
        }

        public void AddChild(MetaSetting child)
        {
            if (Children == null)
            {
                Children = new List<MetaSetting>();
            }
            Children.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// Adds the setting with its subtree. When a child of the same name exists, reset replaces
        /// it; otherwise the existing values stay and only missing children are added.
        /// </summary>
        public void AddWithChildren(MetaSetting setting, bool reset)
        {
            int index = Children == null ? -1 : Children.FindIndex(c => c.Name == setting.Name);
            if (index < 0)
            {
                AddChild(setting);
            }
            else if (reset)
            {
                Children[index] = setting;
                setting.Parent = this;
            }
            else if (setting.Children != null)
            {
                foreach (var child in setting.Children.ToList())
                {
                    Children[index].AddWithChildren(child, false);
                }
            }
        }

        /// <summary>
        /// Copies this node and its subtree into target and returns target.
        /// </summary>
        public MetaSetting Copy(MetaSetting target)
        {
            target.Name = Name;
            target.Type = Type;
            target.Value = Value;
            target.Children = null;
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    target.AddChild(child.Copy(new MetaSetting()));
                }
            }
            return target;
        }

        /// <summary>
        /// Writes the children of this node into the members of the same name on target; objects
        /// are filled in place (or created), lists are rebuilt item by item.
        /// </summary>
        public void Save(object target)
        {
            if (target == null || Children == null)
            {
                return;
            }
            foreach (var child in Children)
            {
                var prop = target.GetType().GetProperty(child.Name, BindingFlags.Public | BindingFlags.Instance);
                if (prop == null || prop.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                if (child.Type == MetaSettingType.List)
                {
                    if (!prop.CanWrite)
                    {
                        continue;
                    }
                    var list = (IList)Activator.CreateInstance(prop.PropertyType);
                    var itemType = prop.PropertyType.IsGenericType ? prop.PropertyType.GetGenericArguments()[0] : typeof(object);
                    foreach (var item in child.Children ?? new List<MetaSetting>())
                    {
                        if (item.Children == null)
                        {
                            list.Add(ConvertTo(item.Value, itemType));
                            continue;
                        }
                        var element = Activator.CreateInstance(itemType);
                        item.Save(element);
                        list.Add(element);
                    }
                    prop.SetValue(target, list);
                }
                else if (child.Type == MetaSettingType.None && child.Children != null)
                {
                    var current = prop.GetValue(target);
                    if (current == null)
                    {
                        if (prop.PropertyType.IsAbstract || prop.PropertyType.IsInterface)
                        {
                            continue;
                        }
                        current = Activator.CreateInstance(prop.PropertyType);
                    }
                    child.Save(current);
                    if (prop.CanWrite)
                    {
                        prop.SetValue(target, current);
                    }
                }
                else if (prop.CanWrite)
                {
                    prop.SetValue(target, ConvertTo(child.Value, prop.PropertyType));
                }
            }
        }

        /// <summary>
        /// Builds the node for a value: simple values become leaves, dictionaries and objects get
        /// one child per key or included member, lists one child per item.
        /// </summary>
        internal static MetaSetting FromObject(string name, object value, Type declaredType)
        {
            var node = new MetaSetting { Name = name };
            var type = value?.GetType() ?? declaredType;
            type = Nullable.GetUnderlyingType(type) ?? type;
            node.Type = TypeOf(type);
            if (node.Type != MetaSettingType.None)
            {
                node.Value = type.IsEnum ? Convert.ToInt32(value) : value;
                return node;
            }
            if (value is IDictionary<string, object> dictionary)
            {
                node.Children = new List<MetaSetting>();
                foreach (var pair in dictionary)
                {
                    node.AddChild(FromObject(pair.Key, pair.Value, typeof(object)));
                }
            }
            else if (value is IList list)
            {
                node.Type = MetaSettingType.List;
                node.Children = new List<MetaSetting>();
                var itemType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                for (int i = 0; i < list.Count; i++)
                {
                    node.AddChild(FromObject(i.ToString(CultureInfo.InvariantCulture), list[i], itemType));
                }
            }
            else if (value != null)
            {
                node.Children = new List<MetaSetting>();
                foreach (var prop in Members(type))
                {
                    node.AddChild(FromObject(prop.Name, prop.GetValue(value), prop.PropertyType));
                }
            }
            return node;
        }

        /// <summary>
        /// The public properties a class puts in the tree, as its MetaSettingOption says: OptIn
        /// (no option) takes those marked [Setting], OptOut all; [MetaSettingIgnore] always drops.
        /// </summary>
        static IEnumerable<PropertyInfo> Members(Type type)
        {
            var option = type.GetCustomAttribute<MetaSettingOptionAttribute>(true);
            bool optOut = option != null && option.Inclusion == MemberInclusion.OptOut;
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Where(p => !p.IsDefined(typeof(MetaSettingIgnoreAttribute), true))
                .Where(p => optOut || p.IsDefined(typeof(SettingAttribute), true));
        }

        static MetaSettingType TypeOf(Type type)
        {
            if (type.IsEnum)
            {
                return MetaSettingType.Int32;
            }
            switch (System.Type.GetTypeCode(type))
            {
                case TypeCode.String: return MetaSettingType.String;
                case TypeCode.Boolean: return MetaSettingType.Bool;
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16: return MetaSettingType.Int16;
                case TypeCode.Int32: return MetaSettingType.Int32;
                case TypeCode.Int64: return MetaSettingType.Int64;
                case TypeCode.Char:
                case TypeCode.UInt16: return MetaSettingType.UInt16;
                case TypeCode.UInt32: return MetaSettingType.UInt32;
                case TypeCode.UInt64: return MetaSettingType.UInt64;
                case TypeCode.Single: return MetaSettingType.Float;
                case TypeCode.Double: return MetaSettingType.Double;
                case TypeCode.Decimal: return MetaSettingType.Decimal;
                case TypeCode.DateTime: return MetaSettingType.DateTime;
            }
            return type == typeof(TimeSpan) ? MetaSettingType.Timespan : MetaSettingType.None;
        }

        /// <summary>
        /// Values come back from JSON as string, long, double, bool or DateTime; this turns them
        /// into the member's type.
        /// </summary>
        static object ConvertTo(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
            {
                return target.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target.IsEnum)
            {
                return value is string text ? Enum.Parse(target, text) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (target == typeof(TimeSpan))
            {
                return TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            if (target == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using CoreLib;

namespace MetaUI
{
    /// <summary>
    /// A node of the settings tree; Parent, Tree, JAttributes and Setting are runtime links that
    /// are never serialized.
    /// </summary>
    public class Trait
    {
        [XmlElement("Trait")]
        [JsonProperty(PropertyName = "Trait")]
        public List<Trait>? Children { get; set; }

        [XmlAttribute("Type")]
        public string? Type;

        [XmlAttribute("Name")]
        [DefaultValue(null)]
        public string? Name { get; set; }

        /// <summary>
        /// A setting, with its full name: system.username
        /// </summary>
        [XmlAttribute("Setting")]
        [JsonProperty(PropertyName = "Setting")]
        public string? SettingPath;

        [XmlAttribute("Label")]
        [DefaultValue(null)]
        public string? Label;
        ExpandoObject? _extras;

        [XmlAttribute("Hint")]
        [DefaultValue(null)]
        public string? Hint;

        [XmlAttribute("Validation")]
        public string? Validation;

        [XmlAttribute("Attributes")]
        [DefaultValue(null)]
        public ExpandoObject? Attributes;

        [XmlIgnore]
        [JsonIgnore]
        private string? _settingName;

        [XmlIgnore]
        [JsonIgnore]
        public Trait? Parent;

        [XmlIgnore]
        [JsonIgnore]
        public TraitTree? Tree;

        [XmlIgnore]
        [JsonIgnore]
        public JObject? JAttributes;

        [XmlIgnore]
        [JsonIgnore]
        public MetaSetting? Setting;


        [XmlIgnore]
        [JsonIgnore]
        private Dictionary<string, object?> _attrMap = new Dictionary<string, object?>();

        [XmlIgnore]
        public ExpandoObject? Extras { get => _extras; set => _extras = value; }

        public string? Content { get; set; }

        /// <summary>
        ///  Splits the settingPath value around last '.' and returns the second half.
        /// </summary>
        /// <returns>last part of a dotted name</returns>
        [XmlIgnore]
        [JsonIgnore]
        public string SettingName
        {
            // Computed once and cached; later changes to SettingPath do not refresh it. For
            // example "system.username" gives "username".
            get
            {
                if (_settingName == null)
                {
                    if (string.IsNullOrEmpty(SettingPath))
                    {
                        _settingName = string.Empty;
                    }
                    else
                    {
                        int lastDot = SettingPath.LastIndexOf('.');
                        if (lastDot >= 0)
                        {
                            _settingName = SettingPath.Substring(lastDot + 1);
                        }
                        else
                        {
                            _settingName = SettingPath;
                        }

                    }
                }

                return _settingName;
            }
        }

        /// <summary>
        /// Setting match first, then name match, searching depth-first; a null result throws
        /// instead of returning.
        /// </summary>
        public Trait? this[string? setting]
        {
            get
            {
                Trait? trait = GetBySetting(setting);
                if (trait == null)
                {
                    trait = GetByName(setting);
                }

                if (trait == null)
                {
                    throw new MissingSettingException("Biztoe " + setting);
                }

                return trait;
            }
        }

        /// <summary>
        /// Returns the trait in this subtree whose setting matches the given path.
        /// </summary>
        public Trait? GetBySetting(string? path)
        {
            // EndsWith also matches by suffix, so "name" can match "system.username"; the first
            // hit in depth-first order wins.
            if (SettingPath != null && (SettingPath == path || SettingName == path || SettingPath.EndsWith(path!)))
            {
                return this;
            }

            if (Children != null)
            {
                foreach (Trait childTrait in Children)
                {
                    Trait? found = childTrait.GetBySetting(path);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the trait in this subtree with the given name.
        /// </summary>
        public Trait? GetByName(string? name)
        {
            // A null name matches the first node whose Name is null.
            if (Name == name)
            {
                return this;
            }

            if (Children != null)
            {
                foreach (var childTrait in Children)
                {
                    Trait? found = childTrait.GetByName(name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Duplicates are ignored, but Parent is always set to this node.
        /// </summary>
        public void AddChild(Trait child)
        {
            if (Children == null)
            {
                Children = new List<Trait>();
            }

            if (!Children.Contains(child))
            {
                Children.Add(child);
            }

            child.Parent = this;
        }

        /// <summary>
        /// For example Name "a" and Label "b" give " [a] b" followed by a SymbolList suffix.
        /// </summary>
        public virtual string GetDisplayName()
        {
            string displayName = "";
            if (!string.IsNullOrEmpty(Name))
            {
                displayName = string.Concat(displayName, " [", Name, "]");
            }
            if (!string.IsNullOrEmpty(Label))
            {
                displayName = string.Concat(displayName, " ", Label, SymbolList.QuoteDirectory(714));
            }

            return displayName;
        }

        public string DisplayName { get { return GetDisplayName(); } }

        public virtual void SetAttribute(string? name, object? value)
        {
            _attrMap[name!] = value;
        }

        public virtual object? GetAttribute(string? name)
        {
            return GetAttribute<object>(name);
        }

        public T? GetAttribute<T>(string? name)
        {
            // Keys are upper-cased here but SetAttribute does not change case, so values set
            // directly must already be upper-case to be found.
            name = name!.ToUpper();
            object? result = null;
            // The JSON fallback is read only when the map has no entry.
            if (!_attrMap.TryGetValue(name, out result) && JAttributes != null)
            {
                result = JAttributes.Value<T>(name);
            }

            if (result == null)
            {
                return default(T);
            }

            Type typ = typeof(T);
            // Only string values are converted, into float, int, bool, DateTime or TimeSpan, and
            // each parsed result is cached in the map. A string that fails to parse, or a
            // different non-string type, makes the cast below throw.
            if (typ != result.GetType() && typ != typeof(object))
            {
                if (result is string)
                {
                    if (typ.IsAssignableFrom(typeof(float)))
                    {
                        float f;
                        if (float.TryParse(result.ToString(), out f))
                        {
                            result = f;
                            SetAttribute(name, f);
                        }
                    }
                    else if (typ.IsAssignableFrom(typeof(int)))
                    {
                        int i;
                        if (int.TryParse(result.ToString(), out i))
                        {
                            result = i;
                            SetAttribute(name, i);
                        }
                    }
                    else if (typ.IsAssignableFrom(typeof(bool)))
                    {
                        bool b;
                        if (bool.TryParse(result.ToString(), out b))
                        {
                            result = b;
                            SetAttribute(name, b);
                        }
                    }
                    else if (typ.IsAssignableFrom(typeof(DateTime)))
                    {
                        DateTime d;
                        if (DateTime.TryParse(result.ToString(), out d))
                        {
                            result = d;
                            SetAttribute(name, d);
                        }
                    }
                    else if (typ.IsAssignableFrom(typeof(TimeSpan)))
                    {
                        TimeSpan t;
                        if (TimeSpan.TryParse(result.ToString(), out t))
                        {
                            result = t;
                            SetAttribute(name, t);
                        }
                    }
                }
            }

            return (T)result;
        }
    }
}

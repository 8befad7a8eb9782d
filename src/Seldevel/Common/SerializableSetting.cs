using System;

namespace Seldevel.Common
{
    /// <summary>
    /// Marks a setting for serialization; DefaultValue holds the default as serialized text.
    /// </summary>
    public class SerializableSetting : Attribute
    {
        /// <summary>
        /// Default serialized value.
        /// </summary>
        public string DefaultValue;

        // this is a positional argument
        public SerializableSetting(string defaultValue)
        {
            this.DefaultValue = defaultValue;
        }

        public SerializableSetting()
        {
            // The parameterless form leaves the default null, which means no serialized default is
            // given.
            this.DefaultValue = null;
        }
    }
}

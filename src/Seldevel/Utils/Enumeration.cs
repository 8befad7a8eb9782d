using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seldevel.Utils
{
    /// <summary>
    /// Base of a class-based enumeration: each value is a public static readonly field of the
    /// derived class, with a number and a display name.
    /// </summary>
    public abstract class Enumeration
    {
        protected Enumeration(int value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public int Value { get; }

        public string DisplayName { get; }

        public override string ToString() => DisplayName;

        /// <summary>Every value T declares, in declaration order.</summary>
        public static IEnumerable<T> GetAll<T>() where T : Enumeration
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(T))
                .Select(f => (T)f.GetValue(null));
        }

        /// <summary>The value with this number, or the first declared value when none has it.</summary>
        public static T FromValueOrFirst<T>(int value) where T : Enumeration
        {
            var all = GetAll<T>().ToList();
            return all.FirstOrDefault(e => e.Value == value) ?? all.First();
        }
    }
}

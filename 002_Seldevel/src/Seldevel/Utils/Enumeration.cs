using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seldevel.Utils
{
    /// <summary>
    /// A class-based enumeration: each value is a public static field of the subclass holding an
    /// instance with an integer Value and a Name.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public abstract class Enumeration : IComparable
    {
        protected Enumeration()
        {
        }

        protected Enumeration(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; private set; }

        public string Name { get; private set; }

        public override string ToString() => Name;

        public static IEnumerable<T> GetAll<T>() where T : Enumeration
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => typeof(T).IsAssignableFrom(f.FieldType))
                .Select(f => (T)f.GetValue(null))
                .Where(v => v != null);
        }

        public static T FromValue<T>(int value) where T : Enumeration
        {
            var found = GetAll<T>().FirstOrDefault(v => v.Value == value);
            if (found == null)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, typeof(T).Name);
            }
            return found;
        }

        /// <summary>The value with this number, or the first declared value when none has it.</summary>
        public static T FromValueOrFirst<T>(int value) where T : Enumeration
        {
            var all = GetAll<T>().ToList();
            return all.FirstOrDefault(v => v.Value == value) ?? all.FirstOrDefault();
        }

        public override bool Equals(object obj)
        {
            return obj is Enumeration other && other.GetType() == GetType() && other.Value == Value;
        }

        public override int GetHashCode() => Value.GetHashCode();

        public int CompareTo(object other) => Value.CompareTo(((Enumeration)other).Value);
    }
}

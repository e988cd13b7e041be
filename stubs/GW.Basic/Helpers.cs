// Stand-in for GW.Basic, written from this program's callers: helpers, entities and validations.
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GW.Basic.Helpers
{
    /// <summary>
    /// Random values.
    /// </summary>
    public static class RandomHelper
    {
        /// <summary>
        /// A new GUID as a string.
        /// </summary>
        public static string GetNewGuidString()
        {
            return Guid.NewGuid().ToString();
        }
    }
}

namespace GW.Basic.Entities
{
    /// <summary>
    /// A time zone: its id and its display name.
    /// </summary>
    public class TimeZoneEntity
    {
        /// <summary>
        /// Time zone id.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Display name.
        /// </summary>
        public string Name { get; set; }
    }
}

namespace GW.Basic.Validations
{
    /// <summary>
    /// Accepts null or an int from the list.
    /// </summary>
    public class ExistInIntAttribute : ValidationAttribute
    {
        private readonly int[] _values;

        /// <summary>
        /// The accepted values.
        /// </summary>
        public ExistInIntAttribute(int[] values)
        {
            _values = values;
        }

        /// <summary>
        /// True for null or a value in the list.
        /// </summary>
        public override bool IsValid(object value)
        {
            return value == null || (value is int i && _values.Contains(i));
        }
    }

    /// <summary>
    /// Accepts null or a string from the list.
    /// </summary>
    public class ExistInStringAttribute : ValidationAttribute
    {
        private readonly string[] _values;

        /// <summary>
        /// The accepted values.
        /// </summary>
        public ExistInStringAttribute(string[] values)
        {
            _values = values;
        }

        /// <summary>
        /// True for null or a value in the list.
        /// </summary>
        public override bool IsValid(object value)
        {
            return value == null || (value is string s && _values.Contains(s));
        }
    }
}

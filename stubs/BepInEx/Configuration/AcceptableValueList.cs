// Stand-in for BepInEx.Configuration: a list of the only values allowed. A value not in it becomes
// the first one.
using System;
using System.Linq;

namespace BepInEx.Configuration
{
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public virtual T[] AcceptableValues { get; }

        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            // A null list throws ArgumentException here, where BepInEx throws
            // ArgumentNullException.
            if (acceptableValues == null || acceptableValues.Length == 0)
                throw new ArgumentException("At least one value is needed", nameof(acceptableValues));
            AcceptableValues = acceptableValues;
        }

        public override object Clamp(object value)
        {
            return IsValid(value) ? value : AcceptableValues[0];
        }

        public override bool IsValid(object value)
        {
            return value is T typed && AcceptableValues.Any(x => x.Equals(typed));
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(x => TomlTypeConverter.ConvertToString(x, typeof(T))).ToArray());
        }
    }
}

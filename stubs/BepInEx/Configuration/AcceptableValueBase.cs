// Stand-in for BepInEx.Configuration: the limits a setting's value is held to.
using System;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        /// <summary>The type of value the limits are for.</summary>
        public Type ValueType { get; }

        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        /// <summary>The nearest value that is allowed.</summary>
        public abstract object Clamp(object value);

        public abstract bool IsValid(object value);

        /// <summary>The comment line the .cfg file shows above the setting.</summary>
        public abstract string ToDescriptionString();
    }
}

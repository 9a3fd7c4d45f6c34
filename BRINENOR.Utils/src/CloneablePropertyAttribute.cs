using System;
using System.Windows;
using System.Diagnostics.Contracts;

namespace BRINENOR.Utils
{
    /// <summary>
    /// Indicates that the respective property should be copied
    /// to a new value when an object is cloned.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class CloneablePropertyAttribute : Attribute
    {
        /// <summary>
        /// Marker only, with no state. Its presence alone makes CopyPropertiesFrom copy the
        /// property.
        /// </summary>
        public CloneablePropertyAttribute()
        { }
    }
}

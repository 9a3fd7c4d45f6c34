using System;

namespace BRINENOR.Shapes.Common.IO.Xml
{
    /// <summary>
    /// Provides a mechanism to denote a serializable property for a shape.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XmlSerializablePropertyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlSerializablePropertyAttribute"/> class.
        /// </summary>
        public XmlSerializablePropertyAttribute() { }
    }
}

/*
 * Extension methods that read a type, an enum, an interface implementation, a URI or a Guid from
 * XML text content, write a Guid, and write a struct value as a whole element. Type names are
 * resolved with Type.GetType, so the text must be a name that resolves from this assembly's
 * context, such as an assembly-qualified name for types from other assemblies.
 */
using System;
using System.Diagnostics.Contracts;
using System.Xml;
using BRINENOR.Utils;

namespace BRINENOR.Utils
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Null text and a name that Type.GetType cannot resolve both throw XmlException.
        /// </summary>
        public static Type ReadContentAsType(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            Type type = null;

            string typeName = reader.ReadContentAsString();

            if (typeName != null)
            {
                type = Type.GetType(typeName);
            }

            if (type == null)
            {
                throw new XmlException("Xml stream contains invalid type.");
            }

            return type;
        }

        /// <summary>
        /// Starts from a default T so that null text returns it; otherwise the name is parsed
        /// ignoring case and converted through To&lt;T&gt;.
        /// </summary>
        public static T ReadContentAsEnum<T>(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            T returnValue = Activator.CreateInstance<T>();

            string enumName = reader.ReadContentAsString();

            if (enumName != null)
            {
                returnValue = Enum.Parse(typeof(T), enumName, true).To<T>();
            }

            return returnValue;
        }

        /// <summary>
        /// Unresolvable or null text returns default(T), which is null for an interface, instead of
        /// throwing. A resolved type that is not assignable to T throws XmlException; otherwise the
        /// type is created through its parameterless constructor.
        /// </summary>
        public static T ReadContentAsInterface<T>(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            String typeName = reader.ReadContentAsString();

            if (typeName != null)
            {
                Type type = Type.GetType(typeName);
                if (type != null)
                {
                    if (!typeof(T).IsAssignableFrom(type))
                    {
                        throw new XmlException("Xml stream contains invalid type.");
                    }

                    return (T)Activator.CreateInstance(type);
                }
            }

            return default(T);
        }

        /// <summary>
        /// RelativeOrAbsolute lets both relative paths like "images/a.png" and absolute URIs
        /// through.
        /// </summary>
        public static Uri ReadContentAsUri(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            string value = reader.ReadContentAsString();

            if (value == null)
            {
                throw new XmlException("Xml stream contains an invalid uri.");
            }

            return new Uri(value, UriKind.RelativeOrAbsolute);
        }

        public static Guid ReadContentAsGuid(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            string value = reader.ReadContentAsString();

            if (value != null)
            {
                // Malformed text makes the Guid constructor throw FormatException.
                return new Guid(value);
            }
            else
            {
                return Guid.Empty;
            }
        }

        public static void WriteExtendedValue(this XmlWriter writer, Guid value)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");

            writer.WriteString(value.ToString());
        }

        /// <summary>
        /// Guids and enums are written as their ToString text, for example an enum member's name.
        /// Every other struct goes to WriteValue(object), which decides its format.
        /// </summary>
        public static void WriteElement<T>(this XmlWriter writer, string elementName, T value) where T : struct
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(elementName), "Element name cannot be null or empty.");

            writer.WriteStartElement(elementName);

            if (value is Guid || value is Enum || value.GetType().IsEnum)
            {
                writer.WriteValue(value.ToString());
            }
            else
            {
                writer.WriteValue(value);
            }

            writer.WriteEndElement();
        }
    }
}

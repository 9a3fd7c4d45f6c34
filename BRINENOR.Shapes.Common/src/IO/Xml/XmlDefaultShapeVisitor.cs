/*
 * Reads and writes the properties that every shape shares, plus any public property marked with
 * XmlSerializablePropertyAttribute, and acts as the fallback visitor because it accepts any
 * non-null shape. Writing emits the base shape tags, then node geometry for INode shapes, then
 * visual and text tags, and finally one element per attributed property, all through
 * XmlSerializingHelper. Reading works one tag at a time: OnReadXmlProperty offers the tag name to
 * the helper's readers in a fixed order and, if none claims it, looks for an attributed property
 * of that name by reflection. The boolean each reader returns decides whether the next one is
 * tried.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using System.Xml;
using BRINENOR.Shapes.Common.IO;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common.IO.Xml
{
    /// <summary>
    /// Read and writes a shape to an XML document.
    /// </summary>
    public class XmlDefaultShapeVisitor : XmlShapeVisitorBase<IShape>
    {
        #region IXmlShapeVisitor Members

        /// <summary>
        /// Determines whether this visitor can serialize/deserialize the specified shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <returns>
        /// true if this visitor can serialize the specified shape; otherwise, false.
        /// </returns>
        public override Boolean CanHandleShape(IShape shape)
        {
            // XmlShapeReaderWriterBase.GetVisitor scans its list from the end and this visitor is
            // added first, so although it accepts every shape it is chosen only when no later
            // visitor accepts the shape.
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");

            return true;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Does the actual reading of the XML reader.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="reader">The XML reader.</param>
        /// <param name="localName">The local tag name.</param>
        /// <param name="context">The context.</param>
        /// <param name="properties">The properties.</param>
        protected override Boolean OnReadXmlProperty(IShape shape, XmlReader reader, String localName, SerializationContext context, SerializationPropertiesDictionary properties)
        {
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
            Contract.Requires<ArgumentNullException>(reader != null, "Xml reader cannot be null.");
            Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
            Contract.Requires<ArgumentNullException>(properties != null, "Properties cannot be null.");
            Contract.Requires<ArgumentException>(!String.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

            // The || chain short-circuits, so the first reader that recognises the tag wins and
            // the later readers never see it; the order only matters for a tag name that more than
            // one reader knows.
            var isContentHandled = XmlSerializingHelper.ReadShape(reader, localName, shape) ||
                XmlSerializingHelper.ReadShapeVisualProperties(reader, localName, shape) ||
                XmlSerializingHelper.ReadTextProperties(reader, localName, shape);

            if (!isContentHandled)
            {
                // The lambda runs only when the shape implements INode and assigns the captured
                // flag; for any other shape the flag stays false and node tags such as Width fall
                // through to the reflection lookup.
                Helper.InvokeWhenCastable<INode>(shape,
                    x => isContentHandled = XmlSerializingHelper.ReadNodeProperties(reader, localName, x));
            }

            if (!isContentHandled)
            {
                // Built-in tags are tried first, so an attributed custom property whose name
                // matches one of them, for example Width on a node, is filled by the built-in
                // reader and never reaches this method.
                isContentHandled = ReadCustomProperty(reader, shape, localName);
            }

            return isContentHandled;
        }

        private static Boolean ReadCustomProperty(XmlReader reader, IShape shape, String localName)
        {
            var shapeType = shape.GetType();
            var isContentHandled = false;
            // Type.GetProperty matches a public property whose name equals the tag exactly, case
            // included, and throws AmbiguousMatchException if the type exposes more than one
            // property by that name.
            var propertyInfo = shapeType.GetProperty(localName);

            if (propertyInfo != null)
            {
                var attributes = propertyInfo.GetCustomAttributes(typeof(XmlSerializablePropertyAttribute), true);
                if (attributes != null)
                {
                    if (attributes.Any(x=> x is XmlSerializablePropertyAttribute))
                    {
                        // The same rule is enforced on writing, so a property marked with the
                        // attribute but lacking a public getter or setter fails both ways rather
                        // than being written without ever being read back.
                        if (!propertyInfo.CanRead || !propertyInfo.CanWrite)
                        {
                            throw new NotSupportedException("The XmlSerializablePropertyAttribute can only be used for properties that have a public setter and getter.");
                        }
                        // The element content is converted to the property's declared type before
                        // assignment; when there is no such property or it lacks the attribute,
                        // false is returned and the tag stays unhandled.
                        propertyInfo.SetValue(shape, reader.ReadContentWithType(propertyInfo.PropertyType), null);
                        isContentHandled = true;
                    }
                }
            }

            return isContentHandled;
        }

        /// <summary>
        /// Does the actual serialization through the specified XML writer.
        /// </summary>
        /// <param name="shape">The shape to serialize.</param>
        /// <param name="writer">The XML writer.</param>
        /// <param name="context">The context.</param>
        protected override void OnWriteXml(IShape shape, XmlWriter writer, SerializationContext context)
        {
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
            Contract.Requires<ArgumentNullException>(writer != null, "Xml writer cannot be null.");
            Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");

            // Nodes write geometry and text properties, while other shapes write text but no
            // geometry; the reader accepts any of these tags for either kind.
            var isNode = Helper.InvokeWhenCastable<INode>(shape, x => WriteNode(writer, x));

            if (!isNode)
            {
                WriteShapeBase(writer, shape);
            }

            // Custom properties are written after the built-in elements for nodes and other shapes
            // alike.
            WriteCustomProperties(writer, shape);
        }

        private static void WriteCustomProperties(XmlWriter writer, IShape shape)
        {
            var shapeType = shape.GetType();
            // Every public property of the runtime type is checked, including inherited ones, and
            // each attributed one becomes an element named after the property, which is exactly
            // the name ReadCustomProperty looks up when reading.
            foreach (var property in shapeType.GetProperties())
            {
                if (property != null)
                {
                    var attributes = property.GetCustomAttributes(typeof(XmlSerializablePropertyAttribute), true);
                    if (attributes != null)
                    {
                        if (attributes.Any(x => x is XmlSerializablePropertyAttribute))
                        {
                            if (!property.CanRead || !property.CanWrite)
                            {
                                throw new NotSupportedException("The XmlSerializablePropertyAttribute can only be used for properties that have a public setter and getter.");
                            }
                            writer.WriteStartElement(property.Name);
                            writer.WriteExtendedValue(property.GetValue(shape, null), property.PropertyType);
                            writer.WriteEndElement();
                        }
                    }
                }
            }
        }

        private static void WriteNode(XmlWriter writer, INode node)
        {
            // Node geometry (Position, Width, Height, Rotation) sits between the base tags and the
            // visual tags; other shapes get the same sequence without it.
            XmlSerializingHelper.WriteShape(writer, node);
            XmlSerializingHelper.WriteNodeProperties(writer, node);
            XmlSerializingHelper.WriteShapeVisualProperties(writer, node);
            XmlSerializingHelper.WriteTextProperties(writer, node);
        }

        private static void WriteShapeBase(XmlWriter writer, IShape shape)
        {
            XmlSerializingHelper.WriteShape(writer, shape);
            XmlSerializingHelper.WriteShapeVisualProperties(writer, shape);
            XmlSerializingHelper.WriteTextProperties(writer, shape);
        }

        #endregion
    }
}

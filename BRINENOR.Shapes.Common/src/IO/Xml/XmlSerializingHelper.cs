/*
 * Maps shape, node, visual, text and connection state to XML elements and back, one element per
 * property, with each Write method paired to a Read method that recognises the same tag names. The
 * write side emits a whole group of elements at once; the read side is driven by the caller, which
 * passes one tag name at a time and learns from the returned boolean whether the tag was consumed,
 * so several readers can be chained. Collections are wrapped in Item elements carrying the
 * concrete type name, which ReadShapesCollection uses to construct each shape before handing it to
 * a caller-supplied action for its contents. Connection endpoints are stored either as a reference
 * to a node in the serialized collection or as a plain position.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.IO;
using BRINENOR.Utils;
using BRINENOR.Utils.Windows;
using XmlExtensions = BRINENOR.Utils.Windows.XmlExtensions;

namespace BRINENOR.Shapes.Common.IO.Xml
{
    /// <summary>
    /// Performs the serializing and deserializing of shapes.
    /// </summary>
    public static class XmlSerializingHelper
    {
        #region Write Helper Methods

        /// <summary>
        /// Writes the shapes collections using the specified writer.
        /// Each node will use the specified action for injecting it's content.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="shapes">The shapes.</param>
        /// <param name="shapeSerializingAction">The shape serializing action.</param>
        public static void WriteShapesCollection(XmlWriter writer, ShapeCollection shapes, Action<IShape> shapeSerializingAction)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");
            Contract.Requires<ArgumentNullException>(shapeSerializingAction != null, "Action cannot be null.");

            // Each shape becomes <Item><ItemType>assembly-qualified
            // name</ItemType><X>content</X></Item> inside Children, where X is the short class
            // name and the content comes from shapeSerializingAction.
            writer.WriteStartElement("Children");
            if (shapes != null)
            {
                foreach (var shape in shapes)
                {
                    // Null entries are skipped, and a null collection still produces an empty
                    // Children element.
                    if (shape != null)
                    {
                        var type = shape.GetType();

                        /*
                         * The serialized shape <Item>-node is a multiplexer that includes the type of the shape it contains.
                         * Based on this it's translated back into the actual shape type during deserialization.
                         * This is in order to only have to deal with a single node type (<Item>) for serialization and deserialization of all shape types.
                         */
                        writer.WriteStartElement("Item");
                        writer.WriteStartElement("ItemType");
                        // The assembly-qualified name identifies the assembly as well as the
                        // class, and ReadShapesCollection must get a loadable IShape type back
                        // from this text or it throws.
                        writer.WriteValue(type.AssemblyQualifiedName);
                        writer.WriteEndElement(); // ItemType
                        // The wrapper tag is the short class name; ReadShapesCollection expects
                        // the same name after resolving the type, so the two must stay in step.
                        writer.WriteStartElement(type.Name);
                        shapeSerializingAction(shape);
                        writer.WriteEndElement(); // Type
                        writer.WriteEndElement(); // Item
                    }
                }
            }
            // WriteFullEndElement always emits a separate closing tag, so an empty collection
            // gives <Children></Children> rather than a self-closing element, and the reading
            // loop, which stops at an end element, has one to find.
            writer.WriteFullEndElement(); // Children
        }

        /// <summary>
        /// Writes the shape to the specified writer.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="shape">The shape.</param>
        public static void WriteShape(XmlWriter writer, IShape shape)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");

            // The ZIndex tag carries OrderIndex; these three tag names must match the cases in
            // ReadShape.
            writer.WriteElement("ShapeId", shape.Id);
            writer.WriteElement("IsEnabled", shape.IsEnabled);
            writer.WriteElement("ZIndex", shape.OrderIndex);
        }

        /// <summary>
        /// Writes the node's properties.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="node">The node.</param>
        public static void WriteNodeProperties(XmlWriter writer, INode node)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");
            Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

            // Position is written through WriteExtendedValue inside its own element and read back
            // by ReadNodeProperties with ReadContentAsPoint; the other three are plain numbers
            // read as doubles.
            writer.WriteStartElement("Position");
            writer.WriteExtendedValue(node.Position);
            writer.WriteEndElement();
            writer.WriteElement("Width", node.Width);
            writer.WriteElement("Height", node.Height);
            writer.WriteElement("Rotation", node.Rotation);
        }

        /// <summary>
        /// Writes the visual shape properties.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="shape">The shape.</param>
        public static void WriteShapeVisualProperties(XmlWriter writer, IShape shape)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");

            writer.WriteStartElement("Background");
            writer.WriteExtendedValue(shape.Background);
            writer.WriteEndElement();
            writer.WriteStartElement("BorderBrush");
            writer.WriteExtendedValue(shape.BorderBrush);
            writer.WriteEndElement();
            writer.WriteStartElement("BorderThickness");
            writer.WriteExtendedValue(shape.BorderThickness);
            writer.WriteEndElement();

            // A null dash array writes no element, so on reading the property keeps whatever the
            // newly constructed shape already had.
            if (shape.BorderDashArray != null)
            {
                writer.WriteStartElement("BorderDashArray");
                writer.WriteExtendedValue(shape.BorderDashArray);
                writer.WriteEndElement();
            }

            writer.WriteElement("FontSize", shape.FontSize);

            // FontFamily follows the same rule: null means no element, and the reader then leaves
            // the property untouched.
            if (shape.FontFamily != null)
            {
                writer.WriteStartElement("FontFamily");
                writer.WriteString(shape.FontFamily.ToString());
                writer.WriteEndElement();
            }

            // Stretch, style and weight are stored as their ToString text and parsed back by the
            // matching ReadContentAs methods in ReadShapeVisualProperties.
            writer.WriteStartElement("FontStretch");
            writer.WriteString(shape.FontStretch.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("FontStyle");
            writer.WriteString(shape.FontStyle.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("FontWeight");
            writer.WriteString(shape.FontWeight.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Foreground");
            writer.WriteExtendedValue(shape.Foreground);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the text properties.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="shape">The text shape.</param>
        public static void WriteTextProperties(XmlWriter writer, IShape shape)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");
            Contract.Requires<ArgumentNullException>(shape != null, "Text shape cannot be null.");

            // The Text element is always written; alignment and wrapping are read back by enum
            // name in ReadTextProperties.
            writer.WriteStartElement("Text");
            writer.WriteValue(shape.Text);
            writer.WriteEndElement();

            writer.WriteElement("TextAlignment", shape.TextAlignment);
            writer.WriteElement("TextWrapping", shape.TextWrapping);
        }

        /// <summary>
        /// Writes the connection properties.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="context">The context.</param>
        public static void WriteConnectionProperties(XmlWriter writer, IConnection connection, SerializationContext context)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");
            Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");
            Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");

            // The endpoint is nested inside a Source element, whose children
            // ReadConnectionProperties passes to ReadConnectionPoint under the same tag name.
            writer.WriteStartElement("Thickness");
            writer.WriteValue(connection.Thickness);
            writer.WriteEndElement();

            if (connection.DashArray != null)
            {
                writer.WriteStartElement("DashArray");
                writer.WriteExtendedValue(connection.DashArray);
                writer.WriteEndElement();
            }

            writer.WriteStartElement("Source"); 
            WriteConnectionPoint(writer, connection.Source, context);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the connection point.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="connectionPoint">The connection point.</param>
        /// <param name="context">The context.</param>
        public static void WriteConnectionPoint(XmlWriter writer, IConnectionPoint connectionPoint, SerializationContext context)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");
            Contract.Requires<ArgumentNullException>(connectionPoint != null, "Connection point cannot be null.");
            Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");

            // A point counts as attached only with a node and a non-negative connector index; for
            // example ConnectorIndex -1 writes a Position even if ConnectedNode is set.
            var isAttached = connectionPoint.ConnectedNode != null && connectionPoint.ConnectorIndex >= 0;

            // When the connected node is outside the shapes being serialized, the live point is
            // changed before writing: its Position takes the current RenderPosition, so the saved
            // coordinates match where it is drawn, and the point is then written as detached.
            if (isAttached && 
                !context.Shapes.Contains(connectionPoint.ConnectedNode))
            {
                /* 
                 * The node that the connected point was connected to is not in the resulting shape collections.
                 * It could be because the shape has been deleted or because it was not part of the shape collection 
                 * to begin with and only the connection was serialized.
                 */
                connectionPoint.Position = connectionPoint.RenderPosition;
                isAttached = false;
            }

            if (isAttached)
            {
                // An attached point stores only the node id as text and the connector index; no
                // position is written, so reading restores just the id and the index.
                writer.WriteStartElement("ConnectorShape");
                writer.WriteString(connectionPoint.ConnectedNode.Id.ToString());
                writer.WriteEndElement();

                writer.WriteElement("ConnectorIndex", connectionPoint.ConnectorIndex);
            }
            else
            {
                // A detached point stores only its position.
                writer.WriteStartElement("Position");
                writer.WriteExtendedValue(connectionPoint.Position);
                writer.WriteEndElement();
            }
        }

        #endregion

        #region Deserializing Helper Methods

        /// <summary>
        /// Reads the shapes collection.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="localName">The local name of the tag.</param>
        /// <param name="shapes">The shapes to write content to.</param>
        /// <param name="shapeDeserializingAction">The shape deserializing action.</param>
        public static Boolean ReadShapesCollection(XmlReader reader, String localName, ShapeCollection shapes, Action<IShape> shapeDeserializingAction)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes collection cannot be null.");
            Contract.Requires<ArgumentNullException>(shapeDeserializingAction != null, "Action cannot be null.");
            Contract.Requires<ArgumentException>(!String.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

            var isContentHandled = false;

            // Any other tag returns false; for Children each pass consumes one complete Item
            // element, so the loop stops at the end tag following the last item and leaves that
            // end tag for the caller.
            if (localName == "Children")
            {
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    /*
                     * We use the <Item>-node instead of the specified type's tag for multiplexing.
                     */
                    reader.ReadStartElement("Item");
                    reader.ReadStartElement("ItemType");
                    // The ItemType text is turned back into a Type; a null result throws a
                    // TypeLoadException with no message.
                    var type = reader.ReadContentAsType();
                    reader.ReadEndElement();
                    if (type == null)
                    {
                        throw new TypeLoadException();
                    }

                    // The type is checked before any instance is made, so a non-shape type is
                    // never constructed; for example System.String gives "Type System.String is
                    // not a shape type.".
                    if (!typeof(IShape).IsAssignableFrom(type))
                    {
                        throw new InvalidCastException(string.Format(CultureInfo.CurrentCulture, "Type {0} is not a shape type.", type.FullName));
                    }

                    // Activator.CreateInstance needs a public parameterless constructor and throws
                    // MissingMethodException when the type has none.
                    var shape = (IShape)Activator.CreateInstance(type);
                    if (shape != null)
                    {
                        // The wrapper element must be named exactly type.Name;
                        // shapeDeserializingAction reads everything between its start and end
                        // tags.
                        reader.ReadStartElement(type.Name);
                        shapeDeserializingAction(shape);
                        reader.ReadEndElement();
                    }
                    // Shapes are added in the order their Item elements appear.
                    shapes.Add(shape);

                    // Closes the Item element so the next pass starts at the following Item or at
                    // the collection's end tag.
                    reader.ReadEndElement();
                }

                isContentHandled = true;
            }

            return isContentHandled;
        }

        /// <summary>
        /// Reads the shape.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="localName">The local name of the tag.</param>
        /// <param name="shape">The shape.</param>
        public static Boolean ReadShape(XmlReader reader, String localName, IShape shape)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
            Contract.Requires<ArgumentException>(!String.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

            var isContentHandled = false;

            // Only these three tags are claimed; any other name returns false so the caller can
            // offer it to the next reader.
            switch (localName)
            {
                case "ShapeId":
                    shape.Id = reader.ReadContentAsGuid();
                    isContentHandled = true;
                    break;
                case "IsEnabled":
                    shape.IsEnabled = reader.ReadContentAsBoolean();
                    isContentHandled = true;
                    break;
                case "ZIndex":
                    shape.OrderIndex = reader.ReadContentAsInt();
                    isContentHandled = true;
                    break;
            }

            return isContentHandled;
        }

        /// <summary>
        /// Reads the node's properties.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="localName">The local name of the tag.</param>
        /// <param name="node">The node.</param>
        public static Boolean ReadNodeProperties(XmlReader reader, String localName, INode node)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");
            Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");
            Contract.Requires<ArgumentException>(!String.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

            var isContentHandled = false;

            // These four tags mirror WriteNodeProperties; a Position tag inside a connection
            // endpoint is handled by ReadConnectionPoint, not here.
            switch (localName)
            {
                case "Width":
                    node.Width = reader.ReadContentAsDouble();
                    isContentHandled = true;
                    break;
                case "Height":
                    node.Height = reader.ReadContentAsDouble();
                    isContentHandled = true;
                    break;
                case "Position":
                    node.Position = reader.ReadContentAsPoint ();
                    isContentHandled = true;
                    break;
                case "Rotation":
                    node.Rotation = reader.ReadContentAsDouble();
                    isContentHandled = true;
                    break;
            }

            return isContentHandled;
        }

        /// <summary>
        /// Reads the visual shape properties.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="localName">The local name of the tag.</param>
        /// <param name="shape">The shape.</param>
        public static Boolean ReadShapeVisualProperties(XmlReader reader, String localName, IShape shape)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
            Contract.Requires<ArgumentException>(!String.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

            var isContentHandled = false;

            // Each case replaces one property; a property whose element is absent keeps its
            // current value.
            switch (localName)
            {
                case "Background":
                    shape.Background = reader.ReadContentAsBrush();
                    isContentHandled = true;
                    break;
                case "BorderBrush":
                    shape.BorderBrush = reader.ReadContentAsBrush();
                    isContentHandled = true;
                    break;
                case "BorderThickness":
                    shape.BorderThickness = reader.ReadContentAsThickness();
                    isContentHandled = true;
                    break;
                case "BorderDashArray":
                    shape.BorderDashArray = reader.ReadContentAsDoubleCollection();
                    isContentHandled = true;
                    break;
                case "FontSize":
                    shape.FontSize = reader.ReadContentAsDouble();
                    isContentHandled = true;
                    break;
                case "FontFamily":
                    shape.FontFamily = reader.ReadContentAsFontFamily();
                    isContentHandled = true;
                    break;
                case "FontStretch":
                    shape.FontStretch = reader.ReadContentAsFontStretch();
                    isContentHandled = true;
                    break;
                case "FontStyle":
                    shape.FontStyle = reader.ReadContentAsFontStyle();
                    isContentHandled = true;
                    break;
                case "FontWeight":
                    shape.FontWeight = reader.ReadContentAsFontWeight();
                    isContentHandled = true;
                    break;
                case "Foreground":
                    shape.Foreground = reader.ReadContentAsBrush();
                    isContentHandled = true;
                    break;
            }

            return isContentHandled;
        }

        /// <summary>
        /// Reads the text properties.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="localName">The local name of the tag.</param>
        /// <param name="shape">The text shape.</param>
        public static Boolean ReadTextProperties(XmlReader reader, String localName, IShape shape)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
            Contract.Requires<ArgumentException>(!String.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

            var isContentHandled = false;

            switch (localName)
            {
                // The text is taken as-is, with no trimming or conversion.
                case "Text":
                    shape.Text = reader.ReadContentAsString();
                    isContentHandled = true;
                    break;
                case "TextAlignment":
                    // Enum.Parse with ignoreCase true accepts "center" as well as "Center" and
                    // also a numeric string such as "2"; an unknown name throws ArgumentException,
                    // while an empty value returns false and leaves the property unchanged.
                    var textAlignment = reader.ReadContentAsString();
                    if (!string.IsNullOrEmpty(textAlignment))
                    {
                        shape.TextAlignment = Enum.Parse(typeof(TextAlignment), textAlignment, true).To<TextAlignment>();
                        isContentHandled = true;
                    }
                    break;
                case "TextWrapping":
                    var textWrapping = reader.ReadContentAsString();
                    if (!string.IsNullOrEmpty(textWrapping))
                    {
                        shape.TextWrapping = Enum.Parse(typeof(TextWrapping), textWrapping, true).To<TextWrapping>();
                        isContentHandled = true;
                    }
                    break;
            }

            return isContentHandled;
        }

        /// <summary>
        /// Reads the connection properties.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="localName">The local name of the tag.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="properties">The properties.</param>
        public static Boolean ReadConnectionProperties(XmlReader reader, String localName, IConnection connection, SerializationPropertiesDictionary properties)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");
            Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");
            Contract.Requires<ArgumentNullException>(properties != null, "Properties dictionary cannot be null.");
            Contract.Requires<ArgumentException>(!String.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

            var isContentHandled = false;
            // The id starts as Guid.Empty and only the Source case can change it.
            var shapeId = Guid.Empty;

            switch (localName)
            {
                case "Thickness":
                    connection.Thickness = reader.ReadContentAsDouble();
                    isContentHandled = true;
                    break;
                case "DashArray":
                    connection.DashArray = reader.ReadContentAsDoubleCollection();
                    isContentHandled = true;
                    break;
                case "Source":
                    // ReadConnectionPoint fills the Source point directly and hands back the
                    // connected node's id, if one was stored, through the ref argument.
                    ReadConnectionPoint(reader, connection.Source, ref shapeId);
                    isContentHandled = true;
                    break;
            }

            // Only the id is recorded, under the tag name, so properties["Source"] holds the Guid;
            // the node itself is not looked up here, and nothing is recorded when the id read
            // equals Guid.Empty.
            if (shapeId != Guid.Empty)
            {
                properties[localName] = shapeId;
            }

            return isContentHandled;
        }

        /// <summary>
        /// Reads the connection point.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="connectionPoint">The connection point.</param>
        /// <param name="connectorShapeId">The connector shape id.</param>
        public static void ReadConnectionPoint(XmlReader reader, IConnectionPoint connectionPoint, ref Guid connectorShapeId)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");
            Contract.Requires<ArgumentNullException>(connectionPoint != null, "Connection point cannot be null.");

            // Each pass handles one child element until the end tag of the enclosing element; an
            // empty child such as <Position/> is skipped with Read and sets nothing.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // The name is captured first because ReadStartElement moves the reader onto the
                // content, after which LocalName no longer names the element.
                var elementName = reader.LocalName;
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                }
                else
                {
                    reader.ReadStartElement();

                    switch (elementName)
                    {
                        case "ConnectorShape":
                            connectorShapeId = reader.ReadContentAsGuid();
                            break;
                        case "ConnectorIndex":
                            connectionPoint.ConnectorIndex = reader.ReadContentAsInt();
                            break;
                        case "Position":
                            connectionPoint.Position = reader.ReadContentAsPoint();
                            break;
                        default:
                            // Unlike the tag readers above, an unknown child element here throws
                            // instead of being reported as unhandled.
                            throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Unknown element {0} found.", elementName));
                    }

                    // Closes the child element so the loop continues with the next sibling or
                    // stops at the enclosing end tag.
                    reader.ReadEndElement();
                }
            }
        }

        #endregion
    }
}

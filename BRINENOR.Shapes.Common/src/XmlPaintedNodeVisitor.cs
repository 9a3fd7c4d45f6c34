/*
 * Reads and writes a PaintedNode as XML, passing shared shape, visual, node and text data to
 * XmlSerializingHelper and handling only the Points element itself.
 */
using System;
using System.Diagnostics.Contracts;
using BRINENOR.Paths;
using BRINENOR.Shapes.Common.IO;
using BRINENOR.Shapes.Common.IO.Xml;
using BRINENOR.Utils;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common
{
	public class XmlPaintedNodeVisitor : XmlShapeVisitorBase<PaintedNode>
	{
		#region [ Implementation of XmlShapeVisitorBase<T> ]

		public override bool CanHandleShape(IShape shape)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");

			return (shape is PaintedNode);
		}

		protected override bool OnReadXmlProperty(PaintedNode shape, System.Xml.XmlReader reader, 
			string localName, SerializationContext context, SerializationPropertiesDictionary properties)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(reader != null, "Xml reader cannot be null.");
			Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
			Contract.Requires<ArgumentNullException>(properties != null, "Properties cannot be null.");
			Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

			// Each helper gets the element name and reports whether it consumed it. The || chain
			// stops at the first match, so Points is checked only when no helper claimed the name.
			var result = XmlSerializingHelper.ReadShape(reader, localName, shape) ||
						 XmlSerializingHelper.ReadShapeVisualProperties(reader, localName, shape) ||
						 XmlSerializingHelper.ReadNodeProperties(reader, localName, shape) ||
						 XmlSerializingHelper.ReadTextProperties(reader, localName, shape);

			if (!result && localName == "Points")
			{
				shape.Points = reader.ReadContentAsPointCollection();
				result = true;
			}

			return result;
		}

		protected override void OnWriteXml(PaintedNode shape, System.Xml.XmlWriter writer,
			SerializationContext context)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(writer != null, "Xml writer cannot be null.");
			Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");

			// Shared sections are written first. The reader picks a handler by element name, so
			// these sections are matched by name rather than by their position.
			XmlSerializingHelper.WriteShape(writer, shape);
			XmlSerializingHelper.WriteShapeVisualProperties(writer, shape);
			XmlSerializingHelper.WriteTextProperties(writer, shape);
			XmlSerializingHelper.WriteNodeProperties(writer, shape);

			// Points is always written, even when the collection is empty, and the reader turns
			// its content back into a point collection.
			writer.WriteStartElement("Points");
			writer.WriteExtendedValue(shape.Points);
			writer.WriteEndElement();
		}

		#endregion
	}
}

/*
 * Serializes a CompositeNode to XML and back, storing each child only by its Id. Reading happens
 * in two stages. OnReadXmlProperty records each child Guid in the properties dictionary under a
 * generated "Item" key. OnResolveDependencies then turns those Guids into shapes through
 * context.Shapes and passes them to Fill. OnWriteXml produces the Items/Item layout that the
 * reader consumes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;
using BRINENOR.Paths;
using BRINENOR.Shapes.Common.IO;
using BRINENOR.Shapes.Common.IO.Xml;
using BRINENOR.Utils;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common
{
	public class XmlCompositeNodeVisitor : XmlShapeVisitorBase<CompositeNode>
	{
		#region [ Implementation of XmlShapeVisitorBase<T> ]

		public override bool CanHandleShape(IShape shape)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");

			return (shape is CompositeNode);
		}

		protected override bool OnReadXmlProperty(CompositeNode shape, System.Xml.XmlReader reader, 
			string localName, SerializationContext context, SerializationPropertiesDictionary properties)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(reader != null, "Xml reader cannot be null.");
			Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
			Contract.Requires<ArgumentNullException>(properties != null, "Properties cannot be null.");
			Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

			// The || chain stops at the first helper that claims the element, so the Items case is
			// tried only when neither the shape nor the node helper matched.
			var result = XmlSerializingHelper.ReadShape(reader, localName, shape) ||
						 XmlSerializingHelper.ReadNodeProperties(reader, localName, shape);

			if (!result)
			{
				switch (localName)
				{
					case "Items":
						// Reads Item children one by one until the reader reaches the closing
						// Items tag, and each Item's content must be a Guid.
						while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
						{
							reader.ReadStartElement("Item");

							var key = reader.ReadContentAsGuid();
							// Basing the name on the current count keeps names unique as entries
							// are added. If properties already holds 2 entries, the first child
							// becomes Item2 and the next becomes Item3.
							var name = string.Format(System.Globalization.CultureInfo.CurrentCulture, "Item{0}", properties.Count);
							properties.Add(name, key);

							reader.ReadEndElement();
						}
						result = true;

						break;
				}
			}

			return result;
		}

		protected override void OnResolveDependencies(CompositeNode shape, SerializationContext context,
													  SerializationPropertiesDictionary properties)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
			Contract.Requires<ArgumentNullException>(properties != null, "Property collection cannot be null.");

			IList<IShape> items = new List<IShape>();

			foreach (var key in properties.Keys)
			{
				// Only keys with the Item prefix carry child Guids, so every other property entry
				// is ignored here.
				if (key != null && key.StartsWith("Item", StringComparison.CurrentCulture))
				{
					var child = context.Shapes.GetShape(properties[key].To<Guid>());
					// A Guid with no matching shape in the context is dropped, so the composite
					// receives only the children that were found.
					if (child != null)
						items.Add(child);
				}
			}

			shape.Fill(items);
		}

		protected override void OnWriteXml(CompositeNode shape, System.Xml.XmlWriter writer, SerializationContext context)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(writer != null, "Xml writer cannot be null.");
			Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");

			XmlSerializingHelper.WriteShape(writer, shape);
			XmlSerializingHelper.WriteNodeProperties(writer, shape);

			// With no children the Items element is left out entirely, and null children are
			// skipped so each written Item holds an Id.
			if (shape.Shapes.Count > 0)
			{
				writer.WriteStartElement("Items");

				foreach (var child in shape.Shapes)
				{
					if (child != null)
					{
						writer.WriteStartElement("Item");

						writer.WriteExtendedValue(child.Id);

						writer.WriteEndElement();
					}
				}

				writer.WriteEndElement();
			}
		}

		#endregion
	}
}

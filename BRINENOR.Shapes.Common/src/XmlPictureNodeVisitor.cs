/*
 * Reads and writes a PictureNode as XML, keeping the image bytes out of the element itself.
 * OnWriteXml writes only SourceKey, and OnWriteResources stores the image as a Base64 string under
 * that key in a shared resources dictionary. On reading, the SourceKey is looked up in
 * context.Resources and decoded into a MemoryStream that becomes Source. Shared shape, visual,
 * node and text data go through XmlSerializingHelper.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;
using BRINENOR.Paths;
using BRINENOR.Shapes.Common.IO;
using BRINENOR.Shapes.Common.IO.Xml;

namespace BRINENOR.Shapes.Common
{
	public class XmlPictureNodeVisitor : XmlShapeVisitorBase<PictureNode>
	{
		#region [ Implementation of XmlShapeVisitorBase<T> ]

		public override bool CanHandleShape(IShape shape)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");

			return (shape is PictureNode);
		}

		protected override bool OnReadXmlProperty(PictureNode shape, System.Xml.XmlReader reader,
			string localName, SerializationContext context, SerializationPropertiesDictionary properties)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(reader != null, "Xml reader cannot be null.");
			Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
			Contract.Requires<ArgumentNullException>(properties != null, "Properties cannot be null.");
			Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

			var result = XmlSerializingHelper.ReadShape(reader, localName, shape) ||
						 XmlSerializingHelper.ReadShapeVisualProperties(reader, localName, shape) ||
						 XmlSerializingHelper.ReadNodeProperties(reader, localName, shape) ||
						 XmlSerializingHelper.ReadTextProperties(reader, localName, shape);

			if (!result && localName == "SourceKey")
			{
				// An empty key leaves both SourceKey and Source unchanged, but the element is
				// still reported as handled.
				var key = reader.ReadContentAsString();
				if (!string.IsNullOrEmpty(key))
				{
					shape.SourceKey = key;

					string resource = null;
					// A key missing from the resources leaves resource null, so the picture keeps
					// its key but gets no Source.
					context.Resources.TryGetValue(key, out resource);
					if (!string.IsNullOrEmpty(resource))
					{
						var stream = new System.IO.MemoryStream(Convert.FromBase64String(resource));
						stream.Position = 0;
						shape.Source = stream;
					}
				}
				result = true;
			} 

			return result;
		}

		protected override void OnWriteXml(PictureNode shape, System.Xml.XmlWriter writer, SerializationContext context)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(writer != null, "Xml writer cannot be null.");
			Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");

			XmlSerializingHelper.WriteShape(writer, shape);
			XmlSerializingHelper.WriteShapeVisualProperties(writer, shape);
			XmlSerializingHelper.WriteTextProperties(writer, shape);
			XmlSerializingHelper.WriteNodeProperties(writer, shape);

			writer.WriteStartElement("SourceKey");
			writer.WriteString(shape.SourceKey);
			writer.WriteEndElement();
		}

		protected override void OnWriteResources(PictureNode shape, ResourcesDictionary resources)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(resources != null, "Resources dictionary cannot be null.");

			// A resource is added only once per key, so a later picture with the same SourceKey
			// reuses the entry already there. A picture with no original stream or no key adds
			// nothing.
			if (shape.OriginalStream != null && !String.IsNullOrEmpty(shape.SourceKey) && !resources.ContainsKey(shape.SourceKey))
			{
				var buffer = new Byte[shape.OriginalStream.Length];
				// Rewinding first makes the buffer start at the beginning of the stream, wherever
				// earlier reads left the position.
				shape.OriginalStream.Position = 0;
				shape.OriginalStream.Read(buffer, 0, buffer.Length);
				resources.Add(shape.SourceKey, Convert.ToBase64String(buffer));
			}

		}

		#endregion
	}
}

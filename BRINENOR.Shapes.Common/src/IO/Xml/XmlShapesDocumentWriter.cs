/*
 * Writes a shapes document as XML through a supplied XmlWriter, which this class takes over:
 * Dispose flushes, closes and disposes it. WriteXml produces one Document element. It holds the
 * description, then the properties and the collected resources when there are any, then the
 * shapes. Each shape is written by the visitor GetVisitor picks for it, with one
 * SerializationContext built from the document's shapes. Close and WriteXml throw
 * ObjectDisposedException once the writer is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Xml;

namespace BRINENOR.Shapes.Common.IO.Xml
{
    /// <summary>Allows the saving of shapes documents.</summary>
    public sealed class XmlShapesDocumentWriter : XmlShapeReaderWriterBase, IDisposable
    {
        private readonly XmlWriter _xmlWriter;
        /// <summary>
        /// The same instance as _xmlWriter, held as IDisposable for use by Dispose.
        /// </summary>
        private readonly IDisposable _xmlWriterDisposable;
        private bool _isDisposed;

        /// <summary>Initializes a new instance of the <see cref="XmlShapesDocumentWriter"/> class.</summary>
        /// <param name="xmlWriter">Xml writer used by the document writer.</param>
        public XmlShapesDocumentWriter(XmlWriter xmlWriter)
        {
            Contract.Requires<ArgumentNullException>(xmlWriter != null, "Xml writer cannot be null.");

            _xmlWriter = xmlWriter;
            _xmlWriterDisposable = xmlWriter;
        }

        /// <summary>
        /// The finalizer only marks the object disposed; it leaves the XmlWriter alone, since
        /// managed objects may already be finalized at that point.
        /// </summary>
        ~XmlShapesDocumentWriter()
        {
            Dispose(false);
        }

        /// <summary>Closes all opened file streams.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Calls after the first do nothing, so Dispose can be repeated safely.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    try
                    {
                        // Close flushes pending output first. The finally makes sure the writer is
                        // disposed even if flushing or closing throws.
                        Close();
                    }
                    finally
                    {
                        _xmlWriterDisposable.Dispose();
                    }
                }

                _isDisposed = true;
            }
        }

        private void VerifyNotDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("ShapesDocumentWriter");
        }

        /// <summary>Closes the underlying Xml document writer.</summary>
        public void Close()
        {
            VerifyNotDisposed();

            try
            {
                // Flush runs inside try so that the writer is still closed when flushing fails.
                _xmlWriter.Flush();
            }
            finally
            {
                _xmlWriter.Close();
            }
        }

        /// <summary>Writes the shapes <paramref name="document" /> to the Xml document.</summary>
        /// <param name="document">Source shapes document.</param>
        public void WriteXml(ShapesDocument document)
        {
            Contract.Requires<ArgumentNullException>(document != null, "Shapes document cannot be null.");

            VerifyNotDisposed();

            // One context is shared by every shape written for this document, built from its full
            // shape list.
            SerializationContext context = new SerializationContext(document.Shapes);
            // Child order is fixed: Description, then Properties, Resources and the shapes
            // collection.
            _xmlWriter.WriteStartElement("Document");
            WriteDescription(document);
            WriteProperties(document);
            WriteResources(document);

            XmlSerializingHelper.WriteShapesCollection(_xmlWriter, document.Shapes,
                                                       x => WriteShape(x, context));
            _xmlWriter.WriteEndElement();
        }

        /// <summary>Writes the shapes <paramref name="document" /> properties to the Xml document.</summary>
        /// <param name="document">Source shapes document.</param>
        private void WriteProperties(ShapesDocument document)
        {
            // The Properties element is left out when there are no properties. Each entry becomes
            // a Property element holding a Key and a Value element.
            if (document.Properties.Count > 0)
            {
                _xmlWriter.WriteStartElement("Properties");
                foreach (KeyValuePair<string, string> property in document.Properties)
                {
                    _xmlWriter.WriteStartElement("Property");
                    _xmlWriter.WriteStartElement("Key");
                    _xmlWriter.WriteValue(property.Key);
                    _xmlWriter.WriteEndElement();

                    _xmlWriter.WriteStartElement("Value");
                    _xmlWriter.WriteValue(property.Value);
                    _xmlWriter.WriteEndElement();
                    // Closes Property; the call above closed Value.
                    _xmlWriter.WriteEndElement();
                }
                _xmlWriter.WriteEndElement();
            }
        }

        /// <summary>Writes the shapes <paramref name="document" /> resources to the Xml document.</summary>
        /// <param name="document">Source shapes document.</param>
        private void WriteResources(ShapesDocument document)
        {
            // Resources are gathered from each shape's visitor. Null shapes and shapes without a
            // visitor add nothing, and duplicate keys are handled by ResourcesDictionary.
            ResourcesDictionary resources = new ResourcesDictionary();

            foreach (IShape shape in document.Shapes)
            {
                if (shape != null)
                {
                    IXmlShapeVisitor visitor = GetVisitor(shape);
                    if (visitor != null)
                        visitor.WriteResources(shape, resources);
                }
            }

            // Written only when at least one visitor added an entry.
            if (resources.Count > 0)
            {
                _xmlWriter.WriteStartElement("Resources");
                foreach (KeyValuePair<string, string> resource in resources)
                {
                    _xmlWriter.WriteStartElement("Resource");
                    _xmlWriter.WriteStartElement("Key");
                    _xmlWriter.WriteValue(resource.Key);
                    _xmlWriter.WriteEndElement();

                    _xmlWriter.WriteStartElement("Value");
                    // Unlike property values, the resource value goes into a CDATA section, so its
                    // text is not entity-escaped.
                    _xmlWriter.WriteCData(resource.Value);
                    _xmlWriter.WriteEndElement();
                    _xmlWriter.WriteEndElement();
                }
                _xmlWriter.WriteEndElement();
            }
        }

        private void WriteDescription(ShapesDocument document)
        {
            _xmlWriter.WriteStartElement("Description");
            // The Description element is always written, even when every other section is left
            // out.
            _xmlWriter.WriteValue(document.Description);
            _xmlWriter.WriteEndElement();
        }

        private void WriteShape(IShape shape, SerializationContext context)
        {
            // Shapes with no visitor are skipped, and WriteShape writes nothing for them.
            IXmlShapeVisitor visitor = GetVisitor(shape);
            if (visitor != null)
                visitor.WriteXml(shape, _xmlWriter, context);
        }
    }
}

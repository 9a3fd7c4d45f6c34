/*
 * Extension methods on ShapesDocument. One writes the diagram size as culture-formatted text under
 * two fixed keys in the document's Properties, and two read it back. Two more load or save the
 * whole document as XML through a caller's stream, handing any given visitors to the XML reader or
 * writer before the pass starts.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows;
using BRINENOR.Shapes.Common.IO.Xml;
using BRINENOR.Utils;

namespace BRINENOR.Shapes.Common.IO
{
    /// <summary>
    /// Provides some extension methods to <see cref="ShapesDocument"/>.
    /// </summary>
    public static class IOExtensions
    {
        /// <summary>
        /// Keys in ShapesDocument.Properties under which the diagram width and height are stored as
        /// text.
        /// </summary>
        public const String DiagramWidthProperty = "DiagramWidth";
        public const String DiagramHeightProperty = "DiagramHeight";

        #region Extension Methods

        /// <summary>
        /// Calling this again on the same document, or after ReadDiagramSize, overwrites the keys.
        /// </summary>
        public static void WriteDiagramSize(
            this ShapesDocument document,
            Size size)
        {
            Contract.Requires<ArgumentNullException>(document != null,
                "Document cannot be null.");

            // Formatted with the current culture, which is also what ReadDiagramSize parses with.
            // For example, width 1200.5 is written as "1200.5" under en-US and as "1200,5" under
            // de-DE.
            document.Properties[DiagramWidthProperty] = size.Width.ToString(CultureInfo.CurrentCulture);
            document.Properties[DiagramHeightProperty] = size.Height.ToString(CultureInfo.CurrentCulture);
        }

        public static Size? ReadDiagramSize(
            this ShapesDocument document)
        {
            Contract.Requires<ArgumentNullException>(document != null,
                "Document cannot be null.");

            Size? size = default(Size?);
            Double width = 0.0d;
            Double height = 0.0d;
            String sWidth = document.Properties.GetOrCreateDefault(DiagramWidthProperty, () => String.Empty);
            String sHeight = document.Properties.GetOrCreateDefault(DiagramHeightProperty, () => String.Empty);

            // A size is returned only when both texts parse and both numbers are non-negative;
            // otherwise size stays null. NumberStyles.Any also accepts signs, thousands separators
            // and a currency symbol, so under en-US "1,200" reads as 1200. A stored "-5" parses
            // but fails the range test and gives null.
            if (Double.TryParse(sWidth,
                NumberStyles.Any,
                CultureInfo.CurrentCulture,
                out width)

                && Double.TryParse(sHeight,
                NumberStyles.Any,
                CultureInfo.CurrentCulture,
                out height)

                && width >= 0
                && height >= 0)
            {
                size = new Size(width, height);
            }

            return size;
        }

        public static Size ReadDiagramSize(
            this ShapesDocument document,
            Size defaultValue)
        {
            Contract.Requires<ArgumentNullException>(document != null,
                "Document cannot be null.");

            // Delegates to the nullable overload and returns defaultValue for any stored size that
            // overload rejects.
            Size? size = document.ReadDiagramSize();

            return size.HasValue ? size.Value : defaultValue;
        }

        /// <summary>
        /// Reads the file format from the file.
        /// </summary>
        /// <param name="document">Document to be filled.</param>
        /// <param name="stream">Stream to read from.</param>
        public static void ReadDiagram(this ShapesDocument document, Stream stream, params IXmlShapeVisitor[] visitors)
        {
            Contract.Requires<ArgumentNullException>(document != null,
                "Document cannot be null.");

            Contract.Requires<ArgumentNullException>(stream != null,
                "Stream cannot be null.");

            XmlReader reader = XmlReader.Create(stream);

            XmlShapesDocumentReader shapeReader = new XmlShapesDocumentReader(reader);

            // A caller may pass null explicitly for the params array, hence the check. Visitors
            // are added in array order, all before ReadXml, so each one is present for the whole
            // read.
            if (visitors != null)
            {
                foreach (var visitor in visitors)
                {
                    shapeReader.Visitors.Add(visitor);
                }
            }

            shapeReader.ReadXml(document);
        }

        /// <summary>
        /// Writes the file format to the stream.
        /// </summary>
        /// <param name="document">Document to be written.</param>
        /// <param name="stream">Stream to write to.</param>
        public static void WriteDiagram(this ShapesDocument document, Stream stream, params IXmlShapeVisitor[] visitors)
        {
            Contract.Requires<ArgumentNullException>(document != null,
                "Document cannot be null.");

            Contract.Requires<ArgumentNullException>(stream != null,
                "Stream cannot be null.");

            XmlWriter writer = XmlWriter.Create(stream);

            XmlShapesDocumentWriter shapesWriter = new XmlShapesDocumentWriter(writer);

            // Visitors are added the same way as in ReadDiagram, before WriteXml runs.
            if (visitors != null)
            {
                foreach (var visitor in visitors)
                {
                    shapesWriter.Visitors.Add(visitor);
                }
            }

            shapesWriter.WriteXml(document);

            // Flush pushes output still buffered in the XmlWriter into the stream, so the XML is
            // in the stream when the method returns even though the writer is not closed here.
            writer.Flush();
        }

        #endregion /* Extension Methods */
    }
}

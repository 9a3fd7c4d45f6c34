/*
 * Persists copied shapes as XML in a per-user isolated storage file whose name is ClipboardFile,
 * so the content lives outside this object. Copy wraps the shapes in a ShapesDocument and writes
 * it with XmlShapesDocumentWriter, replacing any earlier content. GetStoredShapes reads the file
 * back through XmlShapesDocumentReader into a new document and returns its Shapes. Any failure
 * while reading yields null.
 */
namespace BRINENOR.Shapes.Common.Clipboard
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.Contracts;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Xml;
    using BRINENOR.Shapes.Common.IO;
    using BRINENOR.Shapes.Common.IO.Xml;

    [Export("IsolatedStorageShapeClipboard", typeof(IShapeClipboard))]
    public sealed class IsolatedStorageShapeClipboard : IShapeClipboard
    {
        private const string ClipboardFile = "Clipboard";

        public void Copy(IList<IShape> shapes)
        {
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");
            Contract.Requires<ArgumentException>(shapes.Count > 0, "Shapes collection cannot be empty.");

            using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            if (isoFile != null)
            {
                // FileMode.Create truncates an existing file, so each Copy replaces what was
                // stored before.
                using (Stream stream = isoFile.OpenFile(ClipboardFile, FileMode.Create))
                {
                    if (stream == null)
                    {
                        throw new InvalidOperationException("No stream has been returned. Shapes could not be copied.");
                    }

                    ShapesDocument document = ShapesDocument.Create(shapes);
                    using (XmlShapesDocumentWriter writer = new XmlShapesDocumentWriter(XmlWriter.Create(stream)))
                    {
                        writer.WriteXml(document);
                    }
                }
            }
        }

        public IList<IShape> GetStoredShapes()
        {
            try
            {
                ShapesDocument document = null;

                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                if (isoFile != null)
                {
                    // FileMode.Open throws when nothing has been copied yet; the catch below turns
                    // that into a null result.
                    using (Stream stream = isoFile.OpenFile(ClipboardFile, FileMode.Open))
                    {
                        if (stream != null)
                        {
                            document = new ShapesDocument();

                            XmlReaderSettings sett = new XmlReaderSettings();
                            sett.IgnoreWhitespace = true;
                            using (XmlShapesDocumentReader reader = new XmlShapesDocumentReader(XmlReader.Create(stream, sett)))
                            {
                                reader.ReadXml(document);
                            }
                        }
                    }
                }

                IList<IShape> shapes = null;
                if (document != null)
                {
                    shapes = document.Shapes;
                }

                return shapes;
            }
            catch
            {
                return null;
            }
        }
    }
}

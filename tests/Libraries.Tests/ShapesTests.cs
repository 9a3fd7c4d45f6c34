using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using BRINENOR.Shapes.Common;
using BRINENOR.Shapes.Common.Clipboard;
using BRINENOR.Shapes.Common.IO;
using Xunit;

namespace Libraries.Tests
{
    [Collection("UI")]
    public class ShapesTests
    {
        public sealed class Box : NodeBase { }

        private static Box NewBox(string text, double x, double y)
        {
            return new Box { Text = text, Position = new Point(x, y), Width = 50, Height = 30 };
        }

        [Fact]
        public void Shapes_document_is_written_and_read_back()
        {
            var stream = new MemoryStream();
            var boxes = new IShape[] { NewBox("A", 10, 20), NewBox("B", 100, 40) };
            var document = ShapesDocument.Create(boxes);
            document.Description = "two boxes";
            document.WriteDiagramSize(new Size(640, 480));
            document.WriteDiagram(stream);

            stream.Position = 0;
            var read = new ShapesDocument();
            read.ReadDiagram(stream);

            Assert.Equal("two boxes", read.Description);
            Assert.Equal(new Size(640, 480), read.ReadDiagramSize(new Size()));
            Assert.Equal(2, read.Shapes.Count);
            Assert.Equal(new Point(10, 20), ((Box)read.Shapes[0]).Position);
            Assert.Equal(new Point(100, 40), ((Box)read.Shapes[1]).Position);
            Assert.Equal(30, ((Box)read.Shapes[1]).Height);
        }
    }
}

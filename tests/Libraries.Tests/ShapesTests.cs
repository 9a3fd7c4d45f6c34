/*
 * Exercises the diagram shape library through its public types: saving and loading ShapesDocument
 * streams, clipboards, undo through StateTracker transactions, grouping, layout, printing, MEF
 * catalog import and orthogonal connection routing. Many tests build a Diagram from Box nodes via
 * NewDiagram and NewBox. The undo tests subscribe to ChangesCommitted before a
 * StartTransaction/CommitTransaction pair to capture the State, then call ResetChanges to roll it
 * back or Apply to redo it. Tests that need rendering host the diagram in an open Popup, drain its
 * Dispatcher queue and close the popup in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Printing;
using BRINENOR.Layout;
using BRINENOR.Shapes.Common;
using BRINENOR.Shapes.Common.Meta;
using BRINENOR.Shapes.Common.Clipboard;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.IO;
using Xunit;

namespace Libraries.Tests
{
    [Collection("UI")]
    public class ShapesTests
    {
        /// <summary>
        /// A minimal concrete node; the Text, Position and size the tests set all come from
        /// NodeBase.
        /// </summary>
        public sealed class Box : NodeBase { }

        /// <summary>
        /// The catalog import test reads the category "Tests" and the name "Boxes" back from the
        /// repository.
        /// </summary>
        [ExportShapeCatalog(1, "Tests")]
        public sealed class BoxCatalog : ShapeCatalogBase
        {
            public BoxCatalog() : base("Boxes") { }
        }

        /// <summary>Puts the graph's nodes in one row, 100 apart.</summary>
        private sealed class RowLayout : ILayout
        {
            /// <summary>
            /// Node i goes to (100*i, 0), so two nodes land at (0,0) and (100,0); the same graph is
            /// wrapped in the result.
            /// </summary>
            public LayoutResult Arrange(Graph graph)
            {
                for (int i = 0; i < graph.Nodes.Count; i++) { graph.Nodes[i].X = 100 * i; graph.Nodes[i].Y = 0; }
                return new LayoutResult(graph);
            }
        }

        private static Diagram NewDiagram(params IShape[] shapes)
        {
            var diagram = new Diagram();
            foreach (var shape in shapes) diagram.AddShape(shape);
            return diagram;
        }

        /// <summary>
        /// Every test box is 50 wide and 30 high. The layout test's expected size of 150x30 depends
        /// on this.
        /// </summary>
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
            // The size is stored on the document before writing, so it becomes part of the stream.
            document.WriteDiagramSize(new Size(640, 480));
            document.WriteDiagram(stream);

            stream.Position = 0;
            var read = new ShapesDocument();
            read.ReadDiagram(stream);

            Assert.Equal("two boxes", read.Description);
            Assert.Equal(new Size(640, 480), read.ReadDiagramSize(new Size()));
            // A new document that has read nothing has no size, so ReadDiagramSize without an
            // argument gives null.
            var empty = new ShapesDocument();
            Assert.Null(empty.ReadDiagramSize());
            empty.WriteDiagramSize(new Size(1, 2));   // after a read that found no size
            Assert.Equal(new Size(1, 2), empty.ReadDiagramSize());
            // Shapes come back in the order they were written, with position, height and text
            // intact.
            Assert.Equal(2, read.Shapes.Count);
            Assert.Equal(new Point(10, 20), ((Box)read.Shapes[0]).Position);
            Assert.Equal(new Point(100, 40), ((Box)read.Shapes[1]).Position);
            Assert.Equal(30, ((Box)read.Shapes[1]).Height);
            Assert.Equal("B", ((Box)read.Shapes[1]).Text);
        }
    

        [Fact]
        public void Clipboards_store_copies_that_paste_into_a_diagram()
        {
            // Runs the same check against both clipboard kinds.
            foreach (IShapeClipboard clipboard in new IShapeClipboard[] { new CloningShapeClipboard(), new IsolatedStorageShapeClipboard() })
            {
                var box = NewBox("A", 10, 20);
                var diagram = NewDiagram(box);
                clipboard.Copy(new List<IShape> { box });
                // Moving the original after Copy shows the clipboard kept a snapshot, because the
                // pasted shape still reports (10,20).
                box.Position = new Point(70, 70);

                var pasted = clipboard.GetStoredShapes();
                foreach (var shape in pasted) diagram.AddShape(shape);

                // The original plus one pasted copy, so pasting adds a new node rather than
                // re-adding box.
                Assert.Equal(2, diagram.Nodes.Count);
                Assert.NotSame(box, pasted[0]);
                Assert.Equal(new Point(10, 20), ((INode)pasted[0]).Position);
            }
        }

        [Fact]
        public void Committed_state_is_undone_and_redone()
        {
            var box = NewBox("A", 10, 20);
            var diagram = NewDiagram(box);
            State state = null;
            // The handler keeps the State of the committed transaction so the test can undo and
            // redo it directly.
            diagram.StateTracker.ChangesCommitted += (s, e) => state = e.State;

            diagram.StateTracker.StartTransaction("Move");
            box.Position = new Point(40, 50);
            diagram.StateTracker.CommitTransaction();

            // ResetChanges restores the position from before StartTransaction; Apply then puts the
            // committed (40,50) back.
            state.ResetChanges();
            Assert.Equal(new Point(10, 20), box.Position);
            state.Apply();
            Assert.Equal(new Point(40, 50), box.Position);
        }

        [Fact]
        public void Shapes_are_grouped_and_ungrouped()
        {
            var a = NewBox("A", 10, 20);
            var b = NewBox("B", 100, 40);
            var diagram = NewDiagram(a, b);

            // Grouping adds the composite to the diagram's nodes and makes its members
            // unselectable on their own. Ungrouping returns the members in order, removes the
            // composite and leaves them selectable and selected.
            var group = diagram.GroupShapes<CompositeNode>(new IShape[] { a, b });
            Assert.Contains(group, diagram.Nodes);
            Assert.Equal(new IShape[] { a, b }, group.Shapes);
            Assert.False(a.IsSelectable);

            var freed = diagram.UngroupShape(group).ToList();
            Assert.Equal(new IShape[] { a, b }, freed);
            Assert.DoesNotContain(group, diagram.Nodes);
            Assert.True(a.IsSelectable && a.IsSelected && b.IsSelected);
        }

        [Fact]
        public void Layout_manager_places_nodes_where_the_layout_puts_them()
        {
            var a = NewBox("A", 300, 300);
            var b = NewBox("B", 10, 500);
            var diagram = NewDiagram(a, b);
            // Opening the popup puts the diagram on screen; ProcessQueue then runs the work queued
            // on its dispatcher before the layout is applied.
            var popup = new Popup { Child = diagram, IsOpen = true };
            try
            {
                diagram.Dispatcher.ProcessQueue();
                // RowLayout puts a at 0 and b at 100, and PositionOffset (5,5) shifts them to
                // (5,5) and (105,5). The returned size of 150x30 spans from a's left edge to b's
                // right edge at x 150 and one box height, without the offset.
                var size = new DiagramLayoutManager(diagram, new RowLayout()) { PositionOffset = new Point(5, 5) }.ApplyLayout();

                Assert.Equal(new Point(5, 5), a.Position);
                Assert.Equal(new Point(105, 5), b.Position);
                Assert.Equal(new Size(150, 30), size);
            }
            finally { popup.IsOpen = false; }
        }

        [Fact]
        public void Printer_prints_the_diagram_as_one_page()
        {
            var box = NewBox("A", 10, 20);
            var other = NewBox("B", 100, 40);
            var diagram = NewDiagram(box, other);
            // Everything is selected before printing. Box must have been unselected at some point
            // during printing, and both boxes must be selected again afterwards.
            diagram.SelectAll();
            bool unselected = false;
            box.Unselected += (s, e) => unselected = true;

            DiagramPrinter.PrintDocument(diagram);

            // PrintDocument.Printed holds pairs of a job name and the printed element; the diagram
            // must appear under this name.
            Assert.Contains(PrintDocument.Printed, p => p.Key == "BRINENOR Print Diagram" && p.Value == diagram);
            // Box must still be connectable after printing.
            Assert.True(box.IsConnectable);
            Assert.True(unselected, "printed with the selection shown");
            Assert.True(box.IsSelected && other.IsSelected);
        }

        [Fact]
        public void Catalog_repository_imports_exported_catalogs()
        {
            // The container knows only the repository and BoxCatalog, so exactly one catalog
            // should be imported, carrying the attribute's category.
            var container = new CompositionContainer(new TypeCatalog(typeof(CompositionShapeCatalogRepository), typeof(BoxCatalog)));

            var catalogs = container.GetExportedValue<IShapeCatalogRepository>().Catalogs;

            Assert.Equal("Tests", Assert.Single(catalogs).Metadata.CategoryName);
            Assert.Equal("Boxes", catalogs[0].Value.Name);
        }
    

        [Fact]
        public void Orthogonal_route_runs_between_the_chosen_connectors_around_the_nodes_and_follows_a_moved_node()
        {
            // a spans x 100 to 160 and y 100 to 140; b spans x 300 to 360 and y 120 to 160.
            var a = new PaintedNode { Position = new Point(100, 100), Width = 60, Height = 40 };
            var b = new PaintedNode { Position = new Point(300, 120), Width = 60, Height = 40 };
            var line = new Connection { PathCalculator = new OrthogonalPathCalculator(), SinkDecorator = LineEndDecoratorType.Cross };
            line.Source.ConnectedNode = a;
            line.Source.ConnectorIndex = 0;   // a's left connector
            line.Sink.ConnectedNode = b;
            line.Sink.ConnectorIndex = 2;     // b's right connector
            var diagram = NewDiagram(a, b, line);
            diagram.Width = 600;
            diagram.Height = 400;
            var popup = new Popup { Child = diagram, IsOpen = true };
            try
            {
                diagram.Dispatcher.ProcessQueue();
                // Start (100,120) is the middle of a's left side and end (360,140) is the middle
                // of b's right side. The route cannot run straight across and must go around both
                // nodes.
                AssertRoute(line, new Point(100, 120), new Point(360, 140), a, b);
                // Setting SinkDecorator to Cross must select the shared Cross style object.
                Assert.Same(LineEndDecoratorStyles.Cross, line.SinkDecoratorStyle);

                // Moving b down by 130 moves the end to (360,270); once the queue runs, the route
                // must follow it.
                b.Position = new Point(300, 250);
                diagram.Dispatcher.ProcessQueue();
                AssertRoute(line, new Point(100, 120), new Point(360, 270), a, b);
            }
            finally { popup.IsOpen = false; }
        }

        /// <summary>
        /// Checks the endpoints, that every step is horizontal or vertical, and that no segment
        /// overlaps a node's interior. The strict comparisons let a segment run along a node's edge
        /// or stop on it, as the connector points do.
        /// </summary>
        private static void AssertRoute(Connection line, Point start, Point end, params INode[] nodes)
        {
            var points = line.Path.Points;
            Assert.Equal(start, points[0]);
            Assert.Equal(end, points[points.Count - 1]);
            for (int i = 1; i < points.Count; i++)
            {
                Point p = points[i - 1], q = points[i];
                Assert.True(p.X == q.X || p.Y == q.Y, "not orthogonal: " + string.Join(" ", points));
                foreach (var node in nodes)
                {
                    bool crosses = Math.Max(p.X, q.X) > node.Position.X && Math.Min(p.X, q.X) < node.Position.X + node.Width
                        && Math.Max(p.Y, q.Y) > node.Position.Y && Math.Min(p.Y, q.Y) < node.Position.Y + node.Height;
                    Assert.False(crosses, "through a node: " + string.Join(" ", points));
                }
            }
        }
    
        [Fact]
        public void Undo_of_an_X_flip_leaves_the_Y_flip_alone()
        {
            var box = NewBox("A", 10, 20);
            var diagram = NewDiagram(box);
            State state = null;
            diagram.StateTracker.ChangesCommitted += (s, e) => state = e.State;
            diagram.StateTracker.StartTransaction("Flip");
            box.IsFlippedAtXAxis = true;
            diagram.StateTracker.CommitTransaction();
            state.ResetChanges();
            // Only the X flip changed in the transaction, so undoing it must leave both flags
            // false. Comparing one string shows both values if the test fails.
            Assert.Equal("False False", box.IsFlippedAtXAxis + " " + box.IsFlippedAtYAxis);
        }

        [Fact]
        public void Empty_shapes_document_reads_back()
        {
            var stream = new MemoryStream();
            new ShapesDocument { Description = "none" }.WriteDiagram(stream);   // <Children> with no Item
            stream.Position = 0;
            var read = new ShapesDocument();
            read.ReadDiagram(stream);
            // Reading succeeds with no shapes, and the description is kept.
            Assert.Equal("none", read.Description);
        }

        /// <summary>
        /// The attribute has no arguments, so the repository has to import a catalog exported
        /// without the category and number that BoxCatalog gives.
        /// </summary>
        [ExportShapeCatalog]
        public sealed class PlainCatalog : ShapeCatalogBase { public PlainCatalog() : base("Plain") { } }

        [Fact]
        public void Catalog_with_the_plain_export_attribute_is_imported()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(CompositionShapeCatalogRepository), typeof(PlainCatalog)));
            Assert.Single(container.GetExportedValue<IShapeCatalogRepository>().Catalogs);
        }
    
        [Fact]
        public void Hiding_a_shape_is_undone()
        {
            var box = NewBox("A", 10, 20);
            var diagram = NewDiagram(box);
            State state = null;
            diagram.StateTracker.ChangesCommitted += (s, e) => state = e.State;
            diagram.StateTracker.StartTransaction("Hide");
            // Visibility is among the values a transaction records, so ResetChanges brings back
            // Visible.
            box.Visibility = Visibility.Collapsed;
            diagram.StateTracker.CommitTransaction();
            state.ResetChanges();
            Assert.Equal(Visibility.Visible, box.Visibility);
        }

        [Fact]
        public void Pasted_picture_keeps_its_loaded_image()
        {
            // A PNG header: 4 x 3 pixels.
            var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 4, 0, 0, 0, 3 };
            var picture = new PictureNode { SourceKey = "pic", Width = 40, Height = 30 };
            var diagram = NewDiagram(picture);
            var popup = new Popup { Child = diagram, IsOpen = true };
            try
            {
                diagram.Dispatcher.ProcessQueue();
                // Source is set after the popup is open and queued work has run. The copy made by
                // CloningShapeClipboard must carry the loaded bytes.
                picture.Source = new MemoryStream(png);
                var clipboard = new CloningShapeClipboard();
                clipboard.Copy(new List<IShape> { picture });
                var pasted = (PictureNode)clipboard.GetStoredShapes()[0];
                diagram.AddShape(pasted);
                diagram.Dispatcher.ProcessQueue();
                // The pasted picture must be a valid image whose OriginalStream holds the same
                // bytes that were assigned.
                Assert.True(pasted.IsValidImage);
                Assert.Equal(png, ((MemoryStream)pasted.OriginalStream).ToArray());
            }
            finally { popup.IsOpen = false; }
        }

        [Fact]
        public void Shapes_document_with_an_empty_description_or_an_unknown_nested_property_reads()
        {
            // An item is an ItemType element holding the assembly-qualified type name, followed by
            // an element named after the type. Extra is not a Box property and has nested
            // children; it must be skipped while Width is still read.
            var item = "<Item><ItemType>" + typeof(Box).AssemblyQualifiedName + "</ItemType><Box><Extra><A>1</A><B>2</B></Extra><Width>30</Width></Box></Item>";
            var read = new ShapesDocument();
            // The description element is present but empty.
            read.ReadDiagram(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Document><Description></Description><Children>" + item + "</Children></Document>")));
            Assert.Equal(30, ((Box)Assert.Single(read.Shapes)).Width);
        }

        [Fact]
        public void Short_orthogonal_path_whose_ends_move_apart_is_not_adjusted()
        {
            var path = new PathData(PathDataType.Orthogonal, new[] { new Point(0, 0), new Point(10, 0) });
            // A two-point horizontal path from (0,0) to (10,0); asking it to adjust to ends (0,0)
            // and (20,5) must return false.
            Assert.False(path.AdjustPath(new Point(0, 0), new Point(20, 5)));
        }

        [Fact]
        public void Committed_grouping_is_undone_after_a_grouping_outside_a_transaction()
        {
            var a = NewBox("A", 10, 20);
            var b = NewBox("B", 100, 40);
            var c = NewBox("C", 10, 200);
            var d = NewBox("D", 100, 200);
            var diagram = NewDiagram(a, b, c, d);
            State state = null;
            diagram.StateTracker.ChangesCommitted += (s, e) => state = e.State;
            diagram.StateTracker.StartTransaction("Group");
            var group = diagram.GroupShapes<CompositeNode>(new IShape[] { a, b });
            diagram.StateTracker.CommitTransaction();
            // This second grouping happens outside any transaction; undoing the earlier committed
            // state must still remove the first group.
            diagram.GroupShapes<CompositeNode>(new IShape[] { c, d });

            state.ResetChanges();
            Assert.DoesNotContain(group, diagram.Nodes);
        }

        public sealed class Folder : CompositeNode { public bool IsCollapsed { get; set; } }

        /// <summary>
        /// Exposes the protected OnCompositeNodeIsCollapsedChanged so a test can collapse a folder
        /// and report it. The event args carry the folder and its old value, false.
        /// </summary>
        private sealed class FolderDiagram : Diagram
        {
            public void Collapse(Folder folder)
            {
                folder.IsCollapsed = true;
                OnCompositeNodeIsCollapsedChanged(new ValueChangedEventArgs<ICompositeNode, bool>(folder, false));
            }
        }

        [Fact]
        public void Collapsing_a_composite_is_undone()
        {
            var diagram = new FolderDiagram();
            var box = NewBox("A", 10, 20);
            diagram.AddShape(box);
            // Passing Folder as the type argument makes the diagram create a Folder, and the cast
            // relies on that. This grouping happens before the subscription and the transaction,
            // so undo does not touch it.
            var folder = (Folder)diagram.GroupShapes<Folder>(new IShape[] { box });
            State state = null;
            diagram.StateTracker.ChangesCommitted += (s, e) => state = e.State;
            diagram.StateTracker.StartTransaction("Collapse");
            diagram.Collapse(folder);
            diagram.StateTracker.CommitTransaction();
            state.ResetChanges();
            Assert.False(folder.IsCollapsed);
        }

        [Fact]
        public void Snapshots_of_an_unchanged_connection_are_equal()
        {
            var line = new Connection();
            // Two snapshots of the same unchanged connection must compare equal by value.
            Assert.True(new ConnectionState(line).Equals(new ConnectionState(line)));
        }
    }
}


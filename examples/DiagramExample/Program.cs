// The BRINENOR diagram libraries' example, run in the host stand-in as the designer is: a palette
// beside a Diagram, the library's behaviors and adorners attached as a caller attaches them (F4
// turns painting on and off), and the commands that no gesture reaches (clipboard, undo and redo,
// grouping, layout, print, save), each printing what happened in one line.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BRINENOR.Layout;
using BRINENOR.Shapes.Common;
using BRINENOR.Shapes.Common.Clipboard;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.Interactivity;
using BRINENOR.Shapes.Common.IO;
using BRINENOR.Shapes.Common.Meta;
using BRINENOR.Utils.Windows.Interactivity;
using Host;

namespace DiagramExample
{
    public static class Program
    {
        private static readonly IShapeClipboard Clipboard = new CloningShapeClipboard();
        private static readonly Stack<State> Done = new Stack<State>(), Undone = new Stack<State>();   // the StateTracker's commits
        private static Diagram _diagram;

        /// <summary>The palette's catalog: one picture node.</summary>
        [ExportShapeCatalog(1, "Example")]
        public sealed class Catalog : ShapeCatalogBase
        {
            public Catalog() : base("Nodes") { Shapes.Add(new ShapeDescriptor(typeof(PictureNode)) { FactoryAction = () => new PictureNode { SourceKey = "node", Text = "Node", Width = 80, Height = 40 } }); }
        }

        /// <summary>The layout: the nodes in one row, 150 apart.</summary>
        private sealed class RowLayout : ILayout
        {
            public LayoutResult Arrange(Graph graph)
            {
                for (int i = 0; i < graph.Nodes.Count; i++) { graph.Nodes[i].X = 150 * i; graph.Nodes[i].Y = 0; }
                return new LayoutResult(graph);
            }
        }

        /// <summary>Argument: the shapes document to open, if any.</summary>
        public static int Main(string[] args)
        {
            var session = new HostSession(Console.In, Console.Out, "none");
            var commands = session.MoreCommands;
            commands["copy"] = w => { var shapes = _diagram.SelectedShapes.Concat(_diagram.SelectedShapes.OfType<ICompositeNode>().SelectMany(g => g.Shapes)).ToList(); if (shapes.Count > 0) Clipboard.Copy(shapes); return "copied " + Describe(shapes); };
            // Pasted shapes go beside the copied ones; a group's members (not selectable) move with their group.
            commands["paste"] = w => Step("Paste", () => { var shapes = Clipboard.GetStoredShapes(); foreach (var shape in shapes) { if (shape.IsSelectable) shape.MoveBy(new Point(20, 20)); _diagram.AddShape(shape); } return "pasted " + Describe(shapes); });
            commands["undo"] = w => { if (Done.Count == 0) return "nothing to undo"; Undone.Push(Done.Pop()); Undone.Peek().ResetChanges(); return "undid " + Undone.Peek().Description; };
            commands["redo"] = w => { if (Undone.Count == 0) return "nothing to redo"; Done.Push(Undone.Pop()); Done.Peek().Apply(); return "redid " + Done.Peek().Description; };
            commands["group"] = w => Step("Group", () => { var group = _diagram.GroupSelectedShapes<CompositeNode>(); return group == null ? "select two shapes or more" : "grouped " + Describe(group.Shapes); });
            commands["ungroup"] = w => Step("Ungroup", () => "ungrouped " + Describe(_diagram.UngroupSelectedShapes().ToList()));
            commands["layout"] = w => Step("Layout", () => { new DiagramLayoutManager(_diagram, new RowLayout()) { PositionOffset = new Point(20, 20) }.ApplyLayout(); return "laid out " + Describe(_diagram.Nodes); });
            commands["print"] = w => { DiagramPrinter.PrintDocument(_diagram); return "sent the diagram to the printer"; };
            commands["save"] = w => { if (w.Length < 2) return "save FILE: the file to write"; using (var stream = File.Create(w[1])) ShapesDocument.Create(_diagram.Shapes).WriteDiagram(stream); return "saved " + Describe(_diagram.Shapes) + " to " + w[1]; };
            session.Start(() => new Application { RootVisual = NewPage(args.FirstOrDefault()) }, new Dictionary<string, string>());
            string line;
            while (!session.HasQuit && (line = Console.In.ReadLine()) != null) session.Run(line);
            return 0;
        }

        /// <summary>The page: the palette's node (from the catalog repository) beside the diagram, which takes its drops; F4 turns painting on and off.</summary>
        private static UIElement NewPage(string file)
        {
            _diagram = new Diagram { Name = "Diagram", Width = 800, Height = 600, Background = new SolidColorBrush(Colors.White) };
            _diagram.ShapeAdded += (s, e) => Attach(e.Shape);
            _diagram.Grouped += (s, e) => Attach(e.CompositeNode);
            _diagram.StateTracker.ChangesCommitted += (s, e) => { Done.Push(e.State); Undone.Clear(); };
            var painting = new DiagramPaintingAdorner { IsExclusive = true, Visibility = Visibility.Collapsed, NodeFactory = () => new PaintedNode() };
            Interactions.GetAdorners(_diagram).Add(new DiagramSelectionAdorner());
            Interactions.GetAdorners(_diagram).Add(painting);
            var document = new ShapesDocument();
            if (file != null) using (var stream = File.OpenRead(file)) document.ReadDiagram(stream);
            foreach (var shape in document.Shapes) _diagram.AddShape(shape);
            if (file != null) Console.WriteLine("opened " + file + ": " + Describe(_diagram.Shapes));
            var catalogs = new CompositionContainer(new TypeCatalog(typeof(CompositionShapeCatalogRepository), typeof(Catalog))).GetExportedValue<IShapeCatalogRepository>().Catalogs;
            var layout = new Grid();
            layout.Children.Add(new ShapeDragSource { Name = "Palette", Content = catalogs.Single().Value.CreateSampleShape<PictureNode>(), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top });
            layout.Children.Add(new DiagramDropTarget { Content = _diagram, Margin = new Thickness(100, 0, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top });
            var page = new Border { Child = layout };   // the drag source puts its ghost into the first panel under the root
            page.KeyDown += (s, e) => { if (e.Key == Key.F4) painting.Visibility = painting.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible; };
            painting.VisibilityChanged += (s, e) => Console.WriteLine("painting " + (painting.Visibility == Visibility.Visible ? "on" : "off"));
            return page;
        }

        /// <summary>Attaches the library's behaviors and adorners to a shape that comes into the diagram, once.</summary>
        private static void Attach(IShape shape)
        {
            var behaviors = Interactions.GetBehaviors((DependencyObject)shape);
            var adorners = Interactions.GetAdorners((DependencyObject)shape);
            var node = shape as NodeBase;
            if (behaviors.Count > 0) return;
            behaviors.Add(new ShapeSelectionBehavior());
            if (node == null)
            {
                behaviors.Add(new ConnectionMovementBehavior());
                adorners.Add(new ConnectionPointAdorner());
                adorners.Add(new ConnectionSegmentAdorner());
                return;
            }
            behaviors.Add(new ShapeBaseMovementBehavior());
            behaviors.Add(new NodeBaseConnectorLinkBehavior<Connection>());
            if (node.CanResize) adorners.Add(new NodeBaseScalingAdorner());   // a group cannot be resized
            foreach (var adorner in new Adorner[] { new NodeBaseRotationAdorner(), new AutoConnectAdorner(), new TextEditorAdorner() }) adorners.Add(adorner);
        }

        /// <summary>Runs a change as one transaction: undo takes it back whole.</summary>
        private static string Step(string description, Func<string> change)
        {
            _diagram.StateTracker.StartTransaction(description);
            try { return change(); }
            finally { _diagram.StateTracker.CommitTransaction(); }
        }

        /// <summary>Shapes in one line: a group's size, a node's type, text, size, place and turn, a line's points.</summary>
        private static string Describe(IEnumerable<IShape> shapes)
        {
            return shapes.Any() ? string.Join(", ", shapes.Select(s => s is ICompositeNode g ? "CompositeNode of " + g.Shapes.Count : s is INode n
                ? FormattableString.Invariant($"{s.GetType().Name} '{s.Text}' {n.Width:0.#}x{n.Height:0.#} at {n.Position.X:0.#},{n.Position.Y:0.#} turned {n.Rotation:0.#}")
                : "Connection " + string.Join(" ", ((IConnection)s).Path.Points))) : "nothing";
        }
    }
}

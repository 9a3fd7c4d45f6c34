using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using BRINENOR.Shapes.Common;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.Interactivity;
using BRINENOR.Utils.Windows.Interactivity;
using Xunit;

namespace Libraries.Tests
{
    /// <summary>The behaviors and adorners of BRINENOR.Shapes.Common.Interactivity, driven by mouse and key input through the stand-in.</summary>
    [Collection("UI")]
    public class InteractivityTests : IDisposable
    {
        public sealed class Box : NodeBase { }

        /// <summary>The page the diagrams are shown on: the application's root visual, which can be set once per run
        /// (the line adorners hit-test from the root visual, which a popup is not under).</summary>
        private static readonly Canvas Page = NewPage();

        private static Canvas NewPage()
        {
            var page = new Canvas();
            new Application().RootVisual = page;
            return page;
        }

        public void Dispose()
        {
            Page.Children.Clear();
            InputManager.Modifiers = ModifierKeys.None;
        }

        /// <summary>Shows a diagram of 800 by 600 at the host's origin.</summary>
        private Diagram Show(params IShape[] shapes)
        {
            return Show(new Diagram(), shapes);
        }

        private Diagram Show(Diagram diagram, params IShape[] shapes)
        {
            diagram.Width = 800;
            diagram.Height = 600;
            foreach (var shape in shapes) diagram.AddShape(shape);
            Page.Children.Add(diagram);
            Pump(diagram);
            return diagram;
        }

        private static void Pump(FrameworkElement element)
        {
            element.UpdateLayout();
            element.Dispatcher.ProcessQueue();
            element.UpdateLayout();
        }

        private static Box NewBox(double x, double y)
        {
            // A face to press on: as in Silverlight, only what draws is hit.
            return new Box { Text = "A", Position = new Point(x, y), Width = 50, Height = 30, Content = new Border { Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White) } };
        }

        private static void Drag(Point from, Point to)
        {
            InputManager.MouseLeftButtonDown(from);
            InputManager.MouseMove(to);
            InputManager.MouseLeftButtonUp(to);
        }

        [Fact]
        public void Node_is_selected_moved_by_drag_and_key_on_the_grid()
        {
            var box = NewBox(100, 100);
            Interaction.GetBehaviors(box).Add(new ShapeSelectionBehavior());
            Interaction.GetBehaviors(box).Add(new ShapeBaseMovementBehavior());
            var diagram = Show(box);
            diagram.TransformationStep = 10;
            int commits = 0;
            diagram.StateTracker.ChangesCommitted += (s, e) => commits++;

            Drag(new Point(110, 110), new Point(133, 114));
            Assert.True(box.IsSelected);
            Assert.Equal(new Point(120, 100), box.Position);
            Assert.Equal(1, commits);

            // Each short press moves one unit; on a grid of 10 the position snaps down until the tenth.
            for (int i = 0; i < 9; i++) { InputManager.KeyDown(Key.Right); InputManager.KeyUp(Key.Right); }
            Assert.Equal(new Point(120, 100), box.Position);
            InputManager.KeyDown(Key.Right); InputManager.KeyUp(Key.Right);
            Assert.Equal(new Point(130, 100), box.Position);

            // The key movement is one transaction, committed when the stop timer ticks.
            System.Threading.Thread.Sleep(1100);
            Pump(diagram);
            Assert.Equal(2, commits);
        }

        /// <summary>Slips: arrow keys moved a node that the mouse may not move, and a drag within a second of a key
        /// move joined the key move's transaction.</summary>
        [Fact]
        public void Keys_move_only_an_editable_node_and_a_drag_after_a_key_move_is_a_step_of_its_own()
        {
            var box = NewBox(100, 100);
            Interaction.GetBehaviors(box).Add(new ShapeSelectionBehavior());
            Interaction.GetBehaviors(box).Add(new ShapeBaseMovementBehavior());
            var diagram = Show(box);
            Drag(new Point(110, 110), new Point(110, 110));   // selects the node and gives it the keys
            int commits = 0;
            diagram.StateTracker.ChangesCommitted += (s, e) => commits++;

            box.IsEditable = false;
            InputManager.KeyDown(Key.Right); InputManager.KeyUp(Key.Right);
            Assert.Equal(new Point(100, 100), box.Position);

            box.IsEditable = true;
            InputManager.KeyDown(Key.Right); InputManager.KeyUp(Key.Right);
            Drag(new Point(120, 115), new Point(140, 125));
            Assert.Equal(new Point(121, 110), box.Position);
            Assert.Equal(2, commits);   // the key move, then the drag
        }
            [Fact]
        public void Selected_node_is_resized_by_its_corner_thumb()
        {
            var box = NewBox(100, 100);
            Interactions.GetAdorners(box).Add(new NodeBaseScalingAdorner());
            var diagram = Show(box);
            box.IsSelected = true;
            Pump(diagram);

            Drag(new Point(150, 130), new Point(170, 140));
            Pump(diagram);
            Assert.Equal(new Size(70, 40), new Size(box.Width, box.Height));
            Assert.Equal(new Point(100, 100), box.Position);
        }

        /// <summary>A line from a's right connector to b's left connector, routed orthogonally, with the app's line behaviors and adorners.</summary>
        private static Connection NewLine(INode a, INode b)
        {
            var line = new Connection { PathCalculator = new OrthogonalPathCalculator() };
            line.Source.ConnectedNode = a;
            line.Source.ConnectorIndex = 2;
            line.Sink.ConnectedNode = b;
            line.Sink.ConnectorIndex = 0;
            Interaction.GetBehaviors(line).Add(new ShapeSelectionBehavior());
            Interaction.GetBehaviors(line).Add(new ConnectionMovementBehavior());
            Interactions.GetAdorners(line).Add(new ConnectionPointAdorner());
            Interactions.GetAdorners(line).Add(new ConnectionSegmentAdorner());
            return line;
        }

        [Fact]
        public void Line_end_is_dragged_onto_another_connector_and_to_a_free_point()
        {
            var a = new PaintedNode { Position = new Point(100, 100), Width = 60, Height = 40 };
            var b = new PaintedNode { Position = new Point(300, 100), Width = 60, Height = 40 };
            var c = new PaintedNode { Position = new Point(300, 300), Width = 60, Height = 40 };
            var line = NewLine(a, b);
            var diagram = Show(a, b, c, line);
            Drag(new Point(230, 120), new Point(230, 120));   // a click selects the line and shows its end handles
            Pump(diagram);

            Drag(new Point(300, 120), new Point(330, 300));   // the sink's handle onto c's top connector
            Pump(diagram);
            Assert.Same(c, line.Sink.ConnectedNode);
            Assert.Equal(1, line.Sink.ConnectorIndex);
            Assert.Equal("160,120 292,120 292,292 330,292 330,300", string.Join(" ", line.Path.Points));

            Drag(new Point(330, 300), new Point(500, 200));   // and on to a free point
            Pump(diagram);
            Assert.Null(line.Sink.ConnectedNode);
            Assert.Equal(-1, line.Sink.ConnectorIndex);
            Assert.Equal("160,120 292,120 292,200 500,200", string.Join(" ", line.Path.Points));
        }

        [Fact]
        public void Middle_segment_of_an_orthogonal_line_is_dragged_sideways()
        {
            var a = new PaintedNode { Position = new Point(100, 100), Width = 60, Height = 40 };
            var b = new PaintedNode { Position = new Point(300, 200), Width = 60, Height = 40 };
            var line = NewLine(a, b);
            var diagram = Show(a, b, line);
            Assert.Equal("160,120 292,120 292,220 300,220", string.Join(" ", line.Path.Points));

            // The first click selects the line and shows its segment handles (a slip left them out until a second selection).
            Drag(new Point(170, 120), new Point(170, 120));
            Pump(diagram);
            Drag(new Point(292, 170), new Point(317, 172));
            Pump(diagram);
            Assert.Equal(PathDataType.Orthogonal, line.Path.PathType);
            Assert.Equal("160,120 317,120 317,220 300,220", string.Join(" ", line.Path.Points));
        }

        /// <summary>Slips: a segment added to an empty list threw, and a removed segment forgot its points.</summary>
        [Fact]
        public void Path_segments_are_added_to_an_empty_list_and_keep_their_points_once_removed()
        {
            var empty = new System.Windows.Media.PointCollection();
            new PathDataSegmentCollection(empty).Add(new PathDataSegment { Start = new Point(0, 0), End = new Point(10, 0) });
            Assert.Equal("0,0 10,0", string.Join(" ", empty));

            var segments = new PathDataSegmentCollection(new System.Windows.Media.PointCollection { new Point(0, 0), new Point(10, 0), new Point(10, 10) });
            var first = segments[0];
            segments.RemoveAt(0);
            var joined = segments[0];
            segments.Clear();
            Assert.Equal(new[] { new Point(0, 0), new Point(10, 0), new Point(0, 0), new Point(10, 10) }, new[] { first.Start, first.End, joined.Start, joined.End });
        }

        [Fact]
        public void Selected_node_is_rotated_by_its_round_handle()
        {
            var box = NewBox(100, 100);
            Interactions.GetAdorners(box).Add(new NodeBaseRotationAdorner());
            var diagram = Show(box);
            box.IsSelected = true;
            Pump(diagram);
            int commits = 0;
            diagram.StateTracker.ChangesCommitted += (s, e) => commits++;

            // The handle sits 24 above the top edge's middle; dragged a quarter turn about the centre (125,115).
            Drag(new Point(125, 81), new Point(159, 115));
            Pump(diagram);
            Assert.Equal(90, box.Rotation, 6);
            Assert.Equal(1, commits);
        }

        /// <summary>A slip left the rotation's transaction open when its centre could not be found, as for a diagram in a
        /// popup (off the root visual's tree): no later change of that diagram was committed.</summary>
        [Fact]
        public void Rotation_drag_without_a_centre_closes_its_transaction()
        {
            var box = NewBox(100, 100);
            Interactions.GetAdorners(box).Add(new NodeBaseRotationAdorner());
            var diagram = new Diagram { Width = 800, Height = 600 };
            diagram.AddShape(box);
            Pump(Page);   // the root visual is up; the popup is shown over it
            var popup = new System.Windows.Controls.Primitives.Popup { Child = diagram, IsOpen = true };
            try
            {
                Pump(diagram);
                box.IsSelected = true;
                Pump(diagram);
                Drag(new Point(125, 81), new Point(159, 115));
                Assert.Equal(0, box.Rotation);
                Assert.Equal(0, diagram.StateTracker.TransactionLevel);
            }
            finally { popup.IsOpen = false; }
        }

        /// <summary>A slip put auto-connect's top button over the round handle: a node with both could not be rotated.</summary>
        [Fact]
        public void Round_handle_rotates_a_node_that_also_has_the_auto_connect_buttons()
        {
            var node = new PaintedNode { Position = new Point(100, 100), Width = 60, Height = 40 };   // connectors: the buttons show
            Interactions.GetAdorners(node).Add(new NodeBaseRotationAdorner());
            Interactions.GetAdorners(node).Add(new AutoConnectAdorner());
            var diagram = Show(node);
            node.IsSelected = true;
            Pump(diagram);

            Drag(new Point(130, 81), new Point(169, 120));   // a quarter turn about the centre (130,120)
            Pump(diagram);
            Assert.Equal(90, node.Rotation, 6);
            Assert.Single(diagram.Shapes);
        }

        [Fact]
        public void Double_click_opens_the_text_editor_and_Enter_commits_the_typed_text()
        {
            var box = NewBox(100, 100);
            Interaction.GetBehaviors(box).Add(new ShapeSelectionBehavior());
            var editor = new TextEditorAdorner();
            Interactions.GetAdorners(box).Add(editor);
            var diagram = Show(box);
            State state = null;
            diagram.StateTracker.ChangesCommitted += (s, e) => state = e.State;

            Drag(new Point(110, 110), new Point(110, 110));
            Drag(new Point(111, 111), new Point(111, 111));
            Pump(diagram);
            Assert.Equal(Visibility.Visible, editor.Visibility);
            ((TextBox)FocusManager.GetFocusedElement()).Text = "Customer";
            Assert.Equal("Customer", box.Text);

            InputManager.KeyDown(Key.Enter);
            Pump(diagram);
            Assert.Equal(Visibility.Collapsed, editor.Visibility);
            state.ResetChanges();
            Assert.Equal("A", box.Text);
        }

        [Fact]
        public void Auto_connect_button_adds_a_connected_clone_beside_the_node()
        {
            var a = new PaintedNode { Position = new Point(100, 100), Width = 60, Height = 40 };
            Interactions.GetAdorners(a).Add(new AutoConnectAdorner());
            var diagram = Show(a);
            a.IsSelected = true;
            Pump(diagram);

            Drag(new Point(176, 120), new Point(176, 120));   // the right button, 24 beyond the right edge
            Pump(diagram);
            var clone = (PaintedNode)diagram.Nodes.Last();
            var line = (Connection)diagram.Connections.Single();
            Assert.Equal(new Point(220, 100), clone.Position);   // one node width of space to the right
            Assert.Same(a, line.Source.ConnectedNode);
            Assert.Same(clone, line.Sink.ConnectedNode);
            Assert.Equal("160,120 220,120", string.Join(" ", line.Path.Points));   // right connector to the clone's left one
        }

        /// <summary>A slip chose the neighbour by its Top instead of the nearest one on the left and right.</summary>
        [Fact]
        public void Auto_connect_buttons_link_the_nearest_node_on_that_side()
        {
            var a = new PaintedNode { Position = new Point(300, 100), Width = 60, Height = 40 };
            var nearRight = new PaintedNode { Position = new Point(450, 110), Width = 60, Height = 40 };
            var farRight = new PaintedNode { Position = new Point(600, 90), Width = 60, Height = 40 };
            var nearLeft = new PaintedNode { Position = new Point(150, 90), Width = 60, Height = 40 };
            var farLeft = new PaintedNode { Position = new Point(0, 120), Width = 60, Height = 40 };
            Interactions.GetAdorners(a).Add(new AutoConnectAdorner());
            var diagram = Show(a, nearRight, farRight, nearLeft, farLeft);
            a.IsSelected = true;
            Pump(diagram);

            Drag(new Point(376, 120), new Point(376, 120));   // right button
            Drag(new Point(284, 120), new Point(284, 120));   // left button
            Pump(diagram);
            Assert.Equal(5, diagram.Nodes.Count);
            Assert.Equal(new INode[] { nearRight, nearLeft }, diagram.Connections.Select(x => x.Sink.ConnectedNode));
        }

        [Fact]
        public void Drag_from_a_connector_to_another_node_creates_a_line()
        {
            var a = new PaintedNode { Position = new Point(100, 100), Width = 60, Height = 40 };
            var b = new PaintedNode { Position = new Point(300, 200), Width = 60, Height = 40 };
            Interaction.GetBehaviors(a).Add(new NodeBaseConnectorLinkBehavior<Connection>());
            var diagram = Show(a, b);
            int commits = 0;
            diagram.StateTracker.ChangesCommitted += (s, e) => commits++;

            InputManager.MouseLeftButtonDown(new Point(160, 120));   // a's right connector
            InputManager.MouseMove(new Point(230, 160));
            InputManager.MouseMove(new Point(300, 220));   // b's left connector
            InputManager.MouseLeftButtonUp(new Point(300, 220));
            Pump(diagram);
            var line = diagram.Connections.Single();
            Assert.Same(a, line.Source.ConnectedNode);
            Assert.Same(b, line.Sink.ConnectedNode);
            Assert.Equal(0, line.Sink.ConnectorIndex);
            Assert.Equal("160,120 300,220", string.Join(" ", line.Path.Points));
            Assert.Equal(1, commits);
        }

        [Fact]
        public void Rubber_band_selects_the_nodes_inside_it()
        {
            var inside = NewBox(100, 100);
            var across = NewBox(200, 100);
            var diagram = new Diagram { Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White) };
            Interactions.GetAdorners(diagram).Add(new DiagramSelectionAdorner());
            Show(diagram, inside, across);

            InputManager.MouseLeftButtonDown(new Point(50, 50));
            InputManager.MouseMove(new Point(100, 100));
            InputManager.MouseMove(new Point(220, 200));
            InputManager.MouseLeftButtonUp(new Point(220, 200));
            Assert.True(inside.IsSelected);
            Assert.False(across.IsSelected);   // reaches out of the band
            Assert.Equal(1, diagram.SelectedShapes.Count);

            InputManager.MouseRightButtonDown(new Point(50, 50));   // a right click unselects all
            Assert.Empty(diagram.SelectedShapes);
        }

        [Fact]
        public void Painting_a_stroke_adds_a_painted_node_around_it()
        {
            var diagram = new Diagram();
            Interactions.GetAdorners(diagram).Add(new DiagramPaintingAdorner());
            Show(diagram);
            int commits = 0;
            diagram.StateTracker.ChangesCommitted += (s, e) => commits++;

            InputManager.MouseLeftButtonDown(new Point(100, 100));
            InputManager.MouseMove(new Point(150, 120));
            InputManager.MouseMove(new Point(200, 180));
            InputManager.MouseLeftButtonUp(new Point(200, 180));
            Pump(diagram);
            var node = (PaintedNode)diagram.Nodes.Single();
            Assert.Equal(new Point(99, 99), node.Position);   // the stroke's box, one unit of ink around it
            Assert.Equal(new Size(102, 82), new Size(node.Width, node.Height));
            Assert.Equal("0,0 50,20 100,80", string.Join(" ", node.Points));
            Assert.Equal(1, commits);
        }

        [Fact]
        public void Shape_dragged_from_the_palette_drops_into_the_diagram()
        {
            var diagram = new Diagram { Width = 800, Height = 600, Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White) };
            var palette = new ShapeDragSource { Content = NewBox(0, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            var target = new DiagramDropTarget { Content = diagram, Margin = new Thickness(100, 0, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            var layout = new Grid();   // the drag source puts its overlay into the root's first panel
            layout.Children.Add(palette);
            layout.Children.Add(target);
            Page.Children.Add(layout);
            Pump(diagram);
            int commits = 0;
            diagram.StateTracker.ChangesCommitted += (s, e) => commits++;

            InputManager.MouseLeftButtonDown(new Point(30, 20));
            InputManager.MouseMove(new Point(200, 150));
            InputManager.MouseMove(new Point(300, 200));
            InputManager.MouseLeftButtonUp(new Point(300, 200));   // the drop is found where the mouse is when capture ends
            Pump(diagram);
            var dropped = (Box)diagram.Nodes.Single();
            Assert.NotSame(palette.Content, dropped);   // a clone
            Assert.Equal(new Point(170, 180), dropped.Position);   // where its ghost was: grabbed at (30,20), host (300,200), diagram at x 100
            Assert.Equal(1, commits);
        }

        /// <summary>A slip moved a rotated node sideways by the size change when it was resized from the top.</summary>
        [Fact]
        public void Rotated_node_resized_from_its_top_keeps_its_bottom_edge()
        {
            var box = NewBox(100, 100);
            Interactions.GetAdorners(box).Add(new NodeBaseScalingAdorner());
            var diagram = Show(box);
            box.Rotation = 90;   // the top edge now faces right, at x 140; the bottom edge at x 110
            box.IsSelected = true;
            Pump(diagram);

            Drag(new Point(140, 115), new Point(160, 115));
            Pump(diagram);
            Assert.Equal(50, box.Height);
            Assert.Equal(new Point(110, 90), box.Position);   // centre (135,115): the bottom edge stays at x 110
        }
    }
}

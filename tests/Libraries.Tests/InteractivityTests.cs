using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Markup;
using BRINENOR.Shapes.Common;
using BRINENOR.Shapes.Common.Interactivity;
using BRINENOR.Utils.Windows.Interactivity;
using Xunit;

namespace Libraries.Tests
{
    /// <summary>The behaviors and adorners of 005, driven by mouse and key input through the stand-in.</summary>
    [Collection("UI")]
    public class InteractivityTests : IDisposable
    {
        public sealed class Box : NodeBase { }

        private readonly Popup _host = new Popup();

        public void Dispose()
        {
            _host.IsOpen = false;
            InputManager.Modifiers = ModifierKeys.None;
        }

        /// <summary>Shows a diagram of 800 by 600 at the host's origin.</summary>
        private Diagram Show(params IShape[] shapes)
        {
            var diagram = new Diagram { Width = 800, Height = 600 };
            foreach (var shape in shapes) diagram.AddShape(shape);
            _host.Child = diagram;
            _host.IsOpen = true;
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
            return new Box { Text = "A", Position = new Point(x, y), Width = 50, Height = 30 };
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
    }
}

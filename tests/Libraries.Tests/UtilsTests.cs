/*
 * Unit tests for line intersection, rotated rectangles, rounding, rectangle union, collection
 * hashing, selection, visual tree search, XML value round trips, a brush converter and adorner
 * attachment. Item is a minimal ISelectable whose setter raises Selected or Unselected only on a
 * real change. Picker and Mark are the smallest concrete Selector and Adorner. WithApplication
 * lets the adorner test install its own root visual and then puts the earlier one back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using BRINENOR.Utils;
using BRINENOR.Utils.Mathematics;
using BRINENOR.Utils.Windows;
using BRINENOR.Utils.Windows.Interactivity;
using Xunit;

namespace Libraries.Tests
{
    /// <summary>The helpers, maths, selection and adorner framework of BRINENOR.Utils (with the other UI tests: some set the application).</summary>
    [Collection("UI")]
    public class UtilsTests
    {
        private sealed class Item : ISelectable
        {
            private bool _isSelected;
            public bool IsSelected
            {
                get { return _isSelected; }
                // Returns early when the value is unchanged, so setting the same value twice
                // raises no event. The handler is read once into a local before the null check.
                set { if (_isSelected == value) return; _isSelected = value; var handler = value ? Selected : Unselected; if (handler != null) handler(this, EventArgs.Empty); }
            }
            public bool IsSelectable { get; set; } = true;
            public event EventHandler Selected;
            public event EventHandler Unselected;
        }

        private sealed class Picker : Selector<Item> { }

        private sealed class Mark : Adorner<Border>
        {
            public bool IsAttached { get; private set; }
            protected override void OnAttached() { IsAttached = true; }
            protected override void OnDetaching() { IsAttached = false; }
        }

        /// <summary>Runs a test with a new application, then makes the earlier application's root visual current again.</summary>
        private static void WithApplication(Action<Application> test)
        {
            var previous = Application.Current;
            try { test(new Application()); }
            finally { if (previous != null && previous.RootVisual != null) new Application().RootVisual = previous.RootVisual; }
        }

        [Fact]
        public void Intersects_gives_the_crossing_point_and_null_for_parallel_or_apart_lines()
        {
            // The diagonals of the square from (0,0) to (2,2) cross at its center (1,1).
            var crossing = new Line(new Point(0, 0), new Point(2, 2)).Intersects(new Line(new Point(0, 2), new Point(2, 0)));
            Assert.Equal(new Vector2(1, 1), crossing);

            Assert.Null(new Line(new Point(0, 0), new Point(2, 0)).Intersects(new Line(new Point(0, 1), new Point(2, 1))));
            // These lines are not parallel, but y=x would meet the second one near x 1.6, past the
            // first segment's end at 1. A null here shows that Intersects treats its lines as
            // segments.
            Assert.Null(new Line(new Point(0, 0), new Point(1, 1)).Intersects(new Line(new Point(3, 0), new Point(0, 3.5))));
        }

        [Fact]
        public void RotatedRect_corners_turn_about_the_center_and_meet_lines()
        {
            // A 4x2 rectangle centered at (10,10) is turned a quarter turn. Its top-left corner
            // (8,9) lands at (11,8), and the rectangle now spans x 9 to 11, so the vertical line
            // at x=10 crosses it and the one at x=12 misses.
            var rect = new RotatedRect(new Vector2(10, 10), new Size(4, 2), Math.PI / 2);

            Assert.True(DoubleUtil.AreClose(new Vector2(11, 8), rect.TopLeft, 1e-9), rect.TopLeft.X + "," + rect.TopLeft.Y);
            Assert.True(rect.IsIntersecting(new Line(new Point(10, 0), new Point(10, 20))));
            Assert.False(rect.IsIntersecting(new Line(new Point(12, 0), new Point(12, 20))));
        }

        [Fact]
        public void RoundToMultipleOf_rounds_down_on_both_sides_of_zero_and_keeps_multiples()
        {
            // Rounding goes down: 27 becomes 20 and -27 becomes -30, while exact multiples such as
            // -20 stay. The 0.1 cases are compared to 12 decimals because 0.3 is not an exact
            // binary multiple of 0.1. A zero step throws ArgumentException.
            Assert.Equal(20, DoubleUtil.RoundToMultipleOf(27, 10));
            Assert.Equal(-30, DoubleUtil.RoundToMultipleOf(-27, 10));
            Assert.Equal(-20, DoubleUtil.RoundToMultipleOf(-20, 10));
            Assert.Equal(0.3, DoubleUtil.RoundToMultipleOf(0.3, 0.1), 12);
            Assert.Equal(-0.3, DoubleUtil.RoundToMultipleOf(-0.3, 0.1), 12);
            Assert.Throws<ArgumentException>(() => DoubleUtil.RoundToMultipleOf(5, 0));
        }

        [Fact]
        public void Equal_lists_and_dictionaries_hash_alike()
        {
            // Two distinct but equal collections must give the same hash, so CreateHashCode
            // depends on content, not on reference.
            Assert.Equal(new List<int> { 1, 2 }.CreateHashCode(), new List<int> { 1, 2 }.CreateHashCode());
            Assert.Equal(new Dictionary<string, int> { { "a", 1 } }.CreateHashCode(), new Dictionary<string, int> { { "a", 1 } }.CreateHashCode());
        }

        [Fact]
        public void Rectangles_unite_into_bounds_that_overlap_no_other()
        {
            // The first and third rectangles overlap at y 25 to 30. Their bounds (0,0,60,30) then
            // contain the second rectangle, so one rectangle results.
            var united = new List<Rect> { new Rect(0, 0, 10, 30), new Rect(30, 5, 10, 10), new Rect(0, 25, 60, 5) }.Union();
            Assert.Equal(new[] { new Rect(0, 0, 60, 30) }, united);

            // Uniting only empty rectangles gives an empty result.
            Assert.True(new List<Rect> { Rect.Empty, Rect.Empty }.UnionAllToSingle().IsEmpty);
            // A negative width and height flip the rectangle: going back 4.25 from corner 10.5
            // gives origin 6.25 and size 4.25.
            Assert.Equal(new Rect(6.25, 6.25, 4.25, 4.25), new DoubleRectangle(10.5, 10.5, -4.25, -4.25).ToPositiveRect());
        }

        [Fact]
        public void Selections_keep_their_items_selected_and_apart()
        {
            var manager = new SelectionManager<Item>();
            var single = new Item { IsSelected = true };
            // Adding the same item twice keeps one entry and leaves it selected.
            manager.AddItem(single);
            manager.AddItem(single);
            Assert.True(single.IsSelected);
            Assert.Equal(new[] { single }, manager.SelectedItems);

            var items = new ObservableCollection<Item> { new Item(), new Item() };
            // IsMultiSelecting must still be set after SelectAll, and a second Picker shares no
            // selection with the first.
            var picker = new Picker { ItemsSource = items, IsMultiSelecting = true };
            var other = new Picker();
            picker.SelectAll();
            Assert.True(picker.IsMultiSelecting);
            Assert.Empty(other.SelectedItems);

            // Reordering the source must neither drop nor deselect items.
            items.Move(0, 1);
            Assert.True(items.All(x => x.IsSelected));
            Assert.Equal(2, picker.SelectedItems.Count);
        }

        [Fact]
        public void Child_search_skips_every_ignored_type_at_every_depth()
        {
            var root = new Grid();
            var inner = new Grid();
            inner.Children.Add(new Border { Child = new TextBlock { Name = "Text" } });
            root.Children.Add(inner);

            // The TextBlock sits inside a Border, so skipping Border subtrees hides it. The inner
            // Grid shows that the skip applies below the first level.
            Assert.Empty(root.GetChildObjects<TextBlock>(typeof(Border), typeof(Button)));
            Assert.Null(root.GetChildObject<TextBlock>(typeof(Border)));
            Assert.Null(root.GetChildObjectByName<TextBlock>("Text", typeof(Border)));
        }

        [Fact]
        public void TimeSpan_is_read_back_as_written()
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("Value");
                // ReadContentWithType, given the same type, must return a TimeSpan equal to the
                // one written here.
                writer.WriteExtendedValue(TimeSpan.FromMinutes(90), typeof(TimeSpan));
                writer.WriteEndElement();
            }

            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.ReadStartElement("Value");
                Assert.Equal(TimeSpan.FromMinutes(90), reader.ReadContentWithType(typeof(TimeSpan)));
            }
        }

        [Fact]
        public void NotWhiteBrushConverter_gives_gray_and_leaves_the_white_brush_white()
        {
            var white = new SolidColorBrush(Colors.White);
            // A white brush converts to a LightGray brush, while the input brush keeps its white
            // color.
            var result = (SolidColorBrush)new NotWhiteBrushConverter().Convert(white, typeof(Brush), null, CultureInfo.InvariantCulture);

            Assert.Equal(Colors.LightGray, result.Color);
            Assert.Equal(Colors.White, white.Color);
        }

        [Fact]
        public void Adorners_attach_to_a_loaded_element_and_leave_it_when_cleared()
        {
            WithApplication(app =>
            {
                var element = new Border { Width = 20, Height = 20 };
                var page = new Canvas();
                page.Children.Add(element);
                // Making the page the root visual and running layout loads the element; attachment
                // is checked after the dispatcher queue runs.
                app.RootVisual = page;
                page.UpdateLayout();

                var adorner = new Mark();
                var adorners = Interactions.GetAdorners(element);
                adorners.Add(adorner);
                page.Dispatcher.ProcessQueue();
                Assert.True(adorner.IsAttached);

                // Clearing the collection detaches the adorner at once, with no queue processing.
                adorners.Clear();
                Assert.False(adorner.IsAttached);
                // Removes the element before the application's root visual is restored.
                page.Children.Clear();
            });
        }
    }
}

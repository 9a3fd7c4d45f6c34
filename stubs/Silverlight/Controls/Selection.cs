// Stands in for the Silverlight 5 runtime and SDK (System.Windows.Controls): list controls with a
// selected item (ComboBox, ListBox), ScrollViewer, and the Toolkit's Expander and BusyIndicator.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>Closed, it shows the selected item; choosing one is setting SelectedItem.</summary>
    public class ComboBox : Selector
    {
        public ComboBox() { DefaultStyleKey = typeof(ComboBox); }

        internal override bool ApplyTemplateCore()
        {
            if (Template == null)
            {
                // This template has no drop-down or item list. Silverlight's ComboBox opens a
                // popup of its items (IsDropDownOpen) for the user to choose from.
                Template = new ControlTemplate
                {
                    Build = p =>
                    {
                        var presenter = new ContentPresenter { TemplatedParent = p, ContentTemplate = ItemTemplate ?? MemberTemplate() };
                        presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("SelectedItem") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
                        return presenter;
                    }
                };
            }
            return base.ApplyTemplateCore();
        }
    }

    /// <summary>
    /// Only one item at a time can be selected here: there is no SelectionMode or SelectedItems,
    /// which Silverlight's ListBox has for selecting several items.
    /// </summary>
    public class ListBox : Selector
    {
        public ListBox() { DefaultStyleKey = typeof(ListBox); }
        protected override DependencyObject GetContainerForItemOverride() { return new ListBoxItem(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ListBoxItem; }
    }

    /// <summary>A list entry: a press on it selects its item in the list that holds it, and is handled there.</summary>
    public class ListBoxItem : ContentPresenter
    {
        /// <summary>
        /// Here the item derives from ContentPresenter and has no IsSelected. Silverlight's
        /// ListBoxItem is a ContentControl with an IsSelected property.
        /// </summary>
        public ListBoxItem() { AddHandler(UIElementEvents.MouseLeftButtonDown, new MouseButtonEventHandler(OnPressed), true); }

        private void OnPressed(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var list = Parent as Selector;
            if (list != null) list.SelectedItem = Content;
        }
    }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled, OnLayoutPropertyChanged));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible, OnLayoutPropertyChanged));
        /// <summary>Settable here (Silverlight scrolls through ScrollToHorizontalOffset), so a binding can move it.</summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(ScrollViewer), new PropertyMetadata(0.0, OnLayoutPropertyChanged));
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ScrollViewer), new PropertyMetadata(0.0, OnLayoutPropertyChanged));

        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } set { SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }
        public double ExtentWidth { get; private set; }
        public double ExtentHeight { get; private set; }
        public double ViewportWidth { get { return ActualWidth; } }
        public double ViewportHeight { get { return ActualHeight; } }

        /// <summary>
        /// The offset is stored as given, even below 0 or past the end. Silverlight's ScrollViewer
        /// keeps it between 0 and the extent less the viewport.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset) { HorizontalOffset = offset; }
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = offset; }

        /// <summary>The content is measured without limit where it may scroll, and shown moved by the offsets.</summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Only Disabled limits the measure. Auto, Visible and Hidden all measure without
            // limit, and no scroll bar is drawn or given room. In Silverlight, a shown bar takes
            // room and narrows the viewport.
            Size room = new Size(HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled ? availableSize.Width : double.PositiveInfinity,
                                 VerticalScrollBarVisibility == ScrollBarVisibility.Disabled ? availableSize.Height : double.PositiveInfinity);
            Size desired = new Size();
            foreach (var child in VisualChildren) { child.Measure(room); desired = child.DesiredSize; }
            ExtentWidth = desired.Width; ExtentHeight = desired.Height;
            return new Size(Math.Min(desired.Width, availableSize.Width), Math.Min(desired.Height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in VisualChildren)
            {
                child.Arrange(new Rect(-HorizontalOffset, -VerticalOffset, Math.Max(finalSize.Width, ExtentWidth), Math.Max(finalSize.Height, ExtentHeight)));
            }
            return finalSize;
        }
    }

    public class HeaderedContentControl : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedContentControl), new PropertyMetadata(null));
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
    }

    /// <summary>The Toolkit's Expander: a header button that opens and closes the content below it.</summary>
    public class Expander : HeaderedContentControl
    {
        /// <summary>
        /// Content here always opens below the header. The Toolkit's Expander also has
        /// ExpandDirection, which lets it open to the other sides.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(Expander), new PropertyMetadata(false, OnIsExpandedChanged));

        public bool IsExpanded { get { return (bool)GetValue(IsExpandedProperty); } set { SetValue(IsExpandedProperty, value); } }
        public event RoutedEventHandler Expanded;
        public event RoutedEventHandler Collapsed;

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var expander = (Expander)d;
            var handler = (bool)e.NewValue ? expander.Expanded : expander.Collapsed;
            if (handler != null) handler(expander, new RoutedEventArgs { OriginalSource = expander });
        }

        internal override bool ApplyTemplateCore()
        {
            if (Template == null)
            {
                Template = new ControlTemplate
                {
                    Build = p =>
                    {
                        var header = new Button { Name = "ExpanderButton", TemplatedParent = p };
                        header.SetBinding(ContentControl.ContentProperty, new Binding("Header") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
                        header.Click += (s, e) => IsExpanded = !IsExpanded;
                        var content = new ContentPresenter { TemplatedParent = p };
                        content.SetBinding(VisibilityProperty, new Binding("IsExpanded") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new VisibleWhenTrue() });
                        var panel = new StackPanel { TemplatedParent = p };
                        panel.Children.Add(header);
                        panel.Children.Add(content);
                        return panel;
                    }
                };
            }
            return base.ApplyTemplateCore();
        }

        internal sealed class VisibleWhenTrue : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture) { return true.Equals(value) ? Visibility.Visible : Visibility.Collapsed; }
            public object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture) { throw new NotSupportedException(); }
        }
    }

    /// <summary>The Toolkit's BusyIndicator: over its content, a "Please wait..." text while IsBusy.</summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));
        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }

        internal override bool ApplyTemplateCore()
        {
            if (Template == null)
            {
                Template = new ControlTemplate
                {
                    Build = p =>
                    {
                        var grid = new Grid { TemplatedParent = p };
                        grid.Children.Add(new ContentPresenter { TemplatedParent = p });
                        // The text here is fixed and shows as soon as IsBusy is true. The
                        // Toolkit's BusyIndicator takes its text from BusyContent and waits for
                        // DisplayAfter before showing it.
                        var text = new TextBlock { Text = "Please wait...", TemplatedParent = p, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                        text.SetBinding(VisibilityProperty, new Binding("IsBusy") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Converter = new Expander.VisibleWhenTrue() });
                        grid.Children.Add(text);
                        return grid;
                    }
                };
            }
            return base.ApplyTemplateCore();
        }

    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>An items control with one selected item.</summary>
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, OnSelectedItemChanged));

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public int SelectedIndex { get { return SelectedItem == null ? -1 : Items.IndexOf(SelectedItem); } set { SelectedItem = value < 0 || value >= Items.Count ? null : Items[value]; } }

        public event SelectionChangedEventHandler SelectionChanged;

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            var handler = selector.SelectionChanged;
            var removed = new List<object>(); if (e.OldValue != null) removed.Add(e.OldValue);
            var added = new List<object>(); if (e.NewValue != null) added.Add(e.NewValue);
            if (handler != null) handler(selector, new SelectionChangedEventArgs(removed, added) { OriginalSource = selector });
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // A selected item that left the list is no longer selected.
            if (SelectedItem != null && !Items.Contains(SelectedItem)) SelectedItem = null;
        }
    }
}

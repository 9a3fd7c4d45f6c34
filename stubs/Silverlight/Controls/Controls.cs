// Stands in for the Silverlight 5 runtime (System.Windows.Controls): templated controls, content and
// items controls, text, user controls and popups.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(null, OnTemplateChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(null)).Inheriting();
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), new PropertyMetadata(new FontFamily("Portable User Interface"))).Inheriting();
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0)).Inheriting();
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(Control), new PropertyMetadata(FontStretches.Normal)).Inheriting();
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Control), new PropertyMetadata(FontStyles.Normal)).Inheriting();
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal)).Inheriting();
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), new PropertyMetadata(new Thickness()));
        /// <summary>
        /// Setting this to false here leaves the controls inside this one enabled, unlike
        /// Silverlight, where a disabled control also disables the controls below it in the tree.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, OnIsEnabledChanged));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), new PropertyMetadata(VerticalAlignment.Stretch));
        internal static readonly DependencyProperty DefaultStyleKeyProperty = DependencyProperty.Register("DefaultStyleKey", typeof(object), typeof(Control), new PropertyMetadata(null));

        private UIElement _templateRoot;
        private bool _templateApplied;

        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontStretch FontStretch { get { return (FontStretch)GetValue(FontStretchProperty); } set { SetValue(FontStretchProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public bool IsTabStop { get { return (bool)GetValue(IsTabStopProperty); } set { SetValue(IsTabStopProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }
        public VerticalAlignment VerticalContentAlignment { get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); } set { SetValue(VerticalContentAlignmentProperty, value); } }
        protected object DefaultStyleKey { get { return GetValue(DefaultStyleKeyProperty); } set { SetValue(DefaultStyleKeyProperty, value); } }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var handler = ((Control)d).IsEnabledChanged;
            if (handler != null) handler(d, e);
        }

        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)d;
            control._templateApplied = false;
            control.InvalidateMeasure();
        }

        internal override int VisualChildrenCount { get { return _templateRoot == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { return _templateRoot; }

        public bool ApplyTemplate() { return ApplyTemplateCore(); }

        internal override bool ApplyTemplateCore()
        {
            if (_templateApplied) return false;
            if (Template == null && DefaultStyleKey is Type)
            {
                Style theme = Markup.XamlReader.FindThemeStyle((Type)DefaultStyleKey);
                if (theme != null) theme.Apply(this);
            }
            // After the theme style, whose Template setter would otherwise ask for a second template.
            _templateApplied = true;
            if (_templateRoot != null) { RemoveVisualChild(_templateRoot); _templateRoot = null; }
            ControlTemplate template = Template;
            if (template == null) return false;
            _templateRoot = template.LoadContentFor(this) as UIElement;
            AddVisualChild(_templateRoot);
            OnApplyTemplate();
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            var root = _templateRoot as FrameworkElement;
            if (root == null) return null;
            object found;
            if (root.NameScope != null && root.NameScope.TryGetValue(childName, out found)) return found as DependencyObject;
            return root.Name == childName ? root : null;
        }

        public bool Focus()
        {
            // IsTabStop is not checked in this stub, so a control with IsTabStop false still takes
            // focus, unlike Silverlight, where such a control does not receive focus.
            if (!IsLive || !IsEnabled) return false;
            var old = FocusManager.Focused as UIElement;
            if (old == this) return true;
            FocusManager.Focused = this;
            if (old != null) old.RaiseEvent(UIElementEvents.LostFocus, new RoutedEventArgs { OriginalSource = old });
            RaiseEvent(UIElementEvents.GotFocus, new RoutedEventArgs { OriginalSource = this });
            return true;
        }

        internal override void OnRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            if (routedEvent == UIElementEvents.MouseLeftButtonDown) OnMouseLeftButtonDown((MouseButtonEventArgs)e);
            else if (routedEvent == UIElementEvents.MouseLeftButtonUp) OnMouseLeftButtonUp((MouseButtonEventArgs)e);
            else if (routedEvent == UIElementEvents.MouseRightButtonDown) OnMouseRightButtonDown((MouseButtonEventArgs)e);
            else if (routedEvent == UIElementEvents.MouseMove) OnMouseMove((MouseEventArgs)e);
            else if (routedEvent == UIElementEvents.MouseEnter) OnMouseEnter((MouseEventArgs)e);
            else if (routedEvent == UIElementEvents.MouseLeave) OnMouseLeave((MouseEventArgs)e);
            else if (routedEvent == UIElementEvents.MouseWheel) OnMouseWheel((MouseWheelEventArgs)e);
            else if (routedEvent == UIElementEvents.LostMouseCapture) OnLostMouseCapture((MouseEventArgs)e);
            else if (routedEvent == UIElementEvents.KeyDown) OnKeyDown((KeyEventArgs)e);
            else if (routedEvent == UIElementEvents.KeyUp) OnKeyUp((KeyEventArgs)e);
            else if (routedEvent == UIElementEvents.GotFocus) OnGotFocus(e);
            else if (routedEvent == UIElementEvents.LostFocus) OnLostFocus(e);
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
        protected virtual void OnMouseEnter(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }
        protected virtual void OnMouseWheel(MouseWheelEventArgs e) { }
        protected virtual void OnLostMouseCapture(MouseEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }
    }

    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, OnContentPropertyChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(null));

        public ContentControl() { DefaultStyleKey = typeof(ContentControl); }

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ContentControl)d;
            var oldElement = e.OldValue as FrameworkElement;
            if (oldElement != null && oldElement.Parent == control) oldElement.Parent = null;
            var newElement = e.NewValue as FrameworkElement;
            if (newElement != null && newElement.Parent == null) newElement.Parent = control;
            control.OnContentChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        internal override bool ApplyTemplateCore()
        {
            // Without a template, the content is shown by a presenter, as the default template does.
            if (Template == null && Markup.XamlReader.FindThemeStyle(DefaultStyleKey as Type) == null)
            {
                Template = new ControlTemplate { Build = p => new ContentPresenter { TemplatedParent = p } };
            }
            return base.ApplyTemplateCore();
        }
    }

    /// <summary>Shows its content: an element as it is, other data through a template or as text.</summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null, OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(null, OnContentChanged));

        private UIElement _child;
        private bool _explicitContent;

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ContentPresenter)d).Rebuild(); }

        internal override int VisualChildrenCount { get { return _child == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { return _child; }

        internal override bool ApplyTemplateCore()
        {
            // In a content control's template, the presenter shows that control's content.
            var owner = TemplatedParent as ContentControl;
            if (!_explicitContent && owner != null && ReadLocalValue(ContentProperty) == DependencyProperty.UnsetValue)
            {
                _explicitContent = true;
                SetBinding(ContentProperty, new Data.Binding("Content") { RelativeSource = new Data.RelativeSource(Data.RelativeSourceMode.TemplatedParent) });
                SetBinding(ContentTemplateProperty, new Data.Binding("ContentTemplate") { RelativeSource = new Data.RelativeSource(Data.RelativeSourceMode.TemplatedParent) });
            }
            return false;
        }

        private void Rebuild()
        {
            if (_child != null) { RemoveVisualChild(_child); _child = null; }
            object content = Content;
            var element = content as UIElement;
            if (element != null)
            {
                // An element shown by a content control belongs to it and sits in the presenter.
                if (element.VisualParent != null) element.VisualParent.RemoveVisualChild(element);
                _child = element;
            }
            else if (ContentTemplate != null)
            {
                var built = ContentTemplate.LoadContentFor(this) as FrameworkElement;
                if (built != null) built.DataContext = content;
                _child = built;
            }
            else if (content != null)
            {
                _child = new TextBlock { Text = content.ToString() };
            }
            if (_child != null && !(content is UIElement)) DataContext = content;
            AddVisualChild(_child);
        }
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, OnContentChanged));
        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UserControl)d;
            var old = e.OldValue as UIElement;
            if (old != null) control.RemoveVisualChild(old);
            var element = e.NewValue as UIElement;
            if (element != null)
            {
                var fe = element as FrameworkElement;
                if (fe != null) fe.Parent = control;
                control.AddVisualChild(element);
            }
        }

        internal override int VisualChildrenCount { get { return Content == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { return Content; }
        internal override bool ApplyTemplateCore() { return false; }
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata("", OnLayoutPropertyChanged));
        /// <summary>
        /// This FontSize, like Foreground below, is the TextBlock's own value with its own default.
        /// It does not take the value of an enclosing control, unlike Silverlight, where a
        /// TextBlock inherits these text properties from its ancestors.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0, OnLayoutPropertyChanged));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(null));
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }

        /// <summary>No fonts are rendered: a character is taken as 0.6 of the font size wide, a line as 1.3 high.</summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // availableSize and TextWrapping are ignored here, so a line is only broken at '\n'
            // and never at the available width. This is unlike Silverlight, where
            // TextWrapping.Wrap breaks text to fit that width.
            string[] lines = (Text ?? "").Split('\n');
            double width = lines.Max(l => l.Length) * FontSize * 0.6;
            return new Size(width, lines.Length * FontSize * 1.3);
        }
    }

    /// <summary>The items of an items control; while it shows an ItemsSource, they mirror it and cannot be changed.</summary>
    public class ItemCollection : ObservableCollection<object>
    {
        private bool _syncing;
        internal bool IsReadOnly { get; set; }

        internal void Sync(IEnumerable source)
        {
            _syncing = true;
            try { Clear(); if (source != null) foreach (object item in source) Add(item); }
            finally { _syncing = false; }
        }

        private void Check() { if (IsReadOnly && !_syncing) throw new InvalidOperationException("Operation not supported while ItemsSource is in use."); }
        protected override void InsertItem(int index, object item) { Check(); base.InsertItem(index, item); }
        protected override void RemoveItem(int index) { Check(); base.RemoveItem(index); }
        protected override void SetItem(int index, object item) { Check(); base.SetItem(index, item); }
        protected override void ClearItems() { Check(); base.ClearItems(); }
    }

    public class ItemsPanelTemplate : FrameworkTemplate
    {
    }

    public sealed class ItemContainerGenerator
    {
        private readonly ItemsControl _owner;
        internal ItemContainerGenerator(ItemsControl owner) { _owner = owner; }
        internal readonly List<DependencyObject> Containers = new List<DependencyObject>();

        public DependencyObject ContainerFromIndex(int index) { return index >= 0 && index < Containers.Count ? Containers[index] : null; }
        public DependencyObject ContainerFromItem(object item) { int i = _owner.ItemList.IndexOf(item); return ContainerFromIndex(i); }
        public int IndexFromContainer(DependencyObject container) { return Containers.IndexOf(container); }
        public object ItemFromContainer(DependencyObject container) { int i = Containers.IndexOf(container); return i < 0 ? DependencyProperty.UnsetValue : _owner.ItemList[i]; }
    }

    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null));
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), new PropertyMetadata(null));

        private readonly ItemCollection _items = new ItemCollection();
        private readonly ItemContainerGenerator _generator;
        private INotifyCollectionChanged _observedSource;
        internal Panel ItemsHost { get; set; }

        public ItemsControl()
        {
            _generator = new ItemContainerGenerator(this);
            _items.CollectionChanged += (s, e) => { if (ItemsSource == null) ItemsChanged(e); };
            DefaultStyleKey = typeof(ItemsControl);
        }

        public ItemCollection Items { get { return _items; } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public ItemsPanelTemplate ItemsPanel { get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); } set { SetValue(ItemsPanelProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public string DisplayMemberPath { get { return (string)GetValue(DisplayMemberPathProperty); } set { SetValue(DisplayMemberPathProperty, value); } }
        public ItemContainerGenerator ItemContainerGenerator { get { return _generator; } }

        /// <summary>The items shown: the source's when one is set.</summary>
        internal IList ItemList { get { return _items; } }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ItemsControl)d;
            if (control._observedSource != null) control._observedSource.CollectionChanged -= control.OnSourceCollectionChanged;
            control._observedSource = e.NewValue as INotifyCollectionChanged;
            if (control._observedSource != null) control._observedSource.CollectionChanged += control.OnSourceCollectionChanged;
            control._items.IsReadOnly = e.NewValue != null;
            // Items already added by hand are silently replaced by the source's items in this
            // stub, unlike Silverlight, which throws when ItemsSource is set while Items is not
            // empty.
            control._items.Sync((IEnumerable)e.NewValue);
            control.ItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { _items.Sync(ItemsSource); ItemsChanged(e); }

        private void ItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            RegenerateContainers();
            OnItemsChanged(e);
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        protected virtual DependencyObject GetContainerForItemOverride() { return new ContentPresenter(); }
        protected virtual bool IsItemItsOwnContainerOverride(object item) { return item is UIElement; }
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var presenter = element as ContentPresenter;
            if (presenter != null && presenter != item) { presenter.ContentTemplate = ItemTemplate ?? MemberTemplate(); presenter.Content = item; }
        }
        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item) { }

        /// <summary>With a DisplayMemberPath, an item shows as the text of that member.</summary>
        internal DataTemplate MemberTemplate()
        {
            string path = DisplayMemberPath;
            if (string.IsNullOrEmpty(path)) return null;
            return new DataTemplate { Build = p => { var text = new TextBlock(); text.SetBinding(TextBlock.TextProperty, new Data.Binding(path)); return text; } };
        }

        internal override bool ApplyTemplateCore()
        {
            if (Template == null && Markup.XamlReader.FindThemeStyle(DefaultStyleKey as Type) == null)
            {
                Template = new ControlTemplate { Build = p => new ItemsPresenter { TemplatedParent = p } };
            }
            return base.ApplyTemplateCore();
        }

        /// <summary>Puts one container per item into the items host (the presenter's panel).</summary>
        internal void RegenerateContainers()
        {
            var host = ItemsHost;
            var items = ItemList;
            var old = _generator.Containers.ToList();
            _generator.Containers.Clear();
            foreach (object item in items)
            {
                DependencyObject container = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : old.FirstOrDefault(c => c is ContentPresenter && ((ContentPresenter)c).Content == item) ?? GetContainerForItemOverride();
                _generator.Containers.Add(container);
            }
            if (host == null) return;
            foreach (var container in old.Except(_generator.Containers).OfType<UIElement>())
            {
                if (host.Children.Contains(container)) host.Children.Remove(container);
            }
            for (int i = 0; i < _generator.Containers.Count; i++)
            {
                var container = (UIElement)_generator.Containers[i];
                if (!host.Children.Contains(container))
                {
                    var fe = container as FrameworkElement;
                    if (fe != null && fe.Parent == null) fe.Parent = this;
                    // A container that is new to the host is appended at the end of the panel, and
                    // reused containers keep their places. For items A, B with C then inserted
                    // first, the panel shows A, B, C. Silverlight instead keeps the panel's
                    // children in the items' order (C, A, B).
                    host.Children.Add(container);
                    PrepareContainerForItemOverride(container, items[i]);
                }
            }
        }
    }

    /// <summary>The place in an items control's template where its panel goes.</summary>
    public sealed class ItemsPresenter : FrameworkElement
    {
        private Panel _panel;
        internal override int VisualChildrenCount { get { return _panel == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { return _panel; }

        internal override bool ApplyTemplateCore()
        {
            if (_panel != null) return false;
            var owner = TemplatedParent as ItemsControl;
            if (owner == null) return false;
            _panel = (owner.ItemsPanel == null ? null : owner.ItemsPanel.LoadContentFor(owner) as Panel) ?? new StackPanel();
            AddVisualChild(_panel);
            owner.ItemsHost = _panel;
            owner.RegenerateContainers();
            return true;
        }
    }

    /// <summary>A window over the page: shown in a popup until its DialogResult is set or it is closed.</summary>
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(ChildWindow), new PropertyMetadata(null));
        private Popup _popup;
        private bool? _dialogResult;

        public ChildWindow() { DefaultStyleKey = typeof(ChildWindow); }

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public bool IsOpen { get { return _popup != null && _popup.IsOpen; } }
        public event EventHandler Closed;

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; Close(); }
        }

        public void Show()
        {
            if (_popup == null) _popup = new Popup { Child = this };
            _popup.IsOpen = true;
        }

        /// <summary>
        /// No Closing event is raised before the window closes, so a close cannot be cancelled in
        /// this stub, unlike Silverlight's ChildWindow, which raises a cancellable Closing first.
        /// </summary>
        public void Close()
        {
            if (_popup == null || !_popup.IsOpen) return;
            _popup.IsOpen = false;
            var handler = Closed;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>Shows its child above the page, as its own tree, while open.</summary>
    public sealed class Popup : FrameworkElement
    {
        /// <summary>
        /// Child has no change callback here. Replacing Child while the popup is open leaves the
        /// old child as the layout root and in view. A Child set after IsOpen became true is never
        /// shown until the popup is closed and reopened, unlike Silverlight, where the popup shows
        /// its current child.
        /// </summary>
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(null));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false, OnIsOpenChanged));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), new PropertyMetadata(0.0));
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), new PropertyMetadata(0.0));

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } set { SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }

        /// <summary>The popups open now, oldest first (the host shows them over the page).</summary>
        public static readonly List<Popup> OpenPopups = new List<Popup>();

        /// <summary>
        /// This stub's Popup raises no Opened or Closed events when IsOpen changes, unlike
        /// Silverlight's Popup, which raises both.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            if (popup.Child == null) return;
            if ((bool)e.NewValue)
            {
                OpenPopups.Add(popup);
                LayoutManager.Instance.AddRoot(popup.Child, () => popup.IsLive ? popup.TransformToRoot.Transform(new Point(popup.HorizontalOffset, popup.VerticalOffset)) : new Point(popup.HorizontalOffset, popup.VerticalOffset));
            }
            else
            {
                OpenPopups.Remove(popup);
                LayoutManager.Instance.RemoveRoot(popup.Child);
            }
            popup.Child.InvalidateMeasure();
        }
    }
}

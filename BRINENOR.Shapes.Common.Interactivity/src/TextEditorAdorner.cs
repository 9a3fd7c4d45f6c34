/*
 * Shows an in-place text box over a shape so its Text can be typed. The editor opens when an
 * editable shape is double-clicked, when a letter or digit is typed on a selected editable shape
 * with no modifiers, or after a drop if IsActivatingOnDrop is set. It closes on Enter without
 * Shift or when the shape is unselected. Opening and closing go through Visibility: OnVisible
 * starts a "Text Changed" state transaction and OnCollapsed commits it. While open, the text box
 * follows the size and position of the shape's text decorator element as its layout changes.
 */
namespace BRINENOR.Shapes.Common.Interactivity
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using BRINENOR.Utils.Windows;

    [TemplatePart(Name = TextEditorAdorner.TextBoxPart, Type = typeof(TextBox))]
    public sealed class TextEditorAdorner : ShapeBaseAdorner<ShapeBase>
    {
        public const string TextBoxPart = "TextBox";

        public static readonly DependencyProperty IsActivatingOnDropProperty = DependencyProperty.Register("IsActivatingOnDrop", typeof(bool), typeof(TextEditorAdorner), new PropertyMetadata(false));

        /// <summary>
        /// Text from before a drop opened the editor, put back by OnCollapsed if nothing was typed.
        /// </summary>
        private string _previousText;
        private bool _isVisibleByDrop;
        private TextBox _textBox;
        private FrameworkElement _textDecorator;

        public bool IsActivatingOnDrop
        {
            get { return (bool)GetValue(IsActivatingOnDropProperty); }
            set { SetValue(IsActivatingOnDropProperty, value); }
        }

        public TextEditorAdorner()
        {
            DefaultStyleKey = typeof(TextEditorAdorner);
            IsAdaptingOrientation = false;
            IsExclusive = true;
        }

        protected override void OnAttached()
        {
            AssociatedObject.Unselected += AssociatedObject_Unselected;
            AssociatedObject.DoubleClick += AssociatedObject_DoubleClick;
            AssociatedObject.KeyDown += AssociatedObject_KeyDown;
            AssociatedObject.Dropped += AssociatedObject_Dropped;
            // Template bindings resolve against the shape itself.
            DataContext = AssociatedObject;

            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Unselected -= AssociatedObject_Unselected;
            AssociatedObject.DoubleClick -= AssociatedObject_DoubleClick;
            AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
            AssociatedObject.Dropped -= AssociatedObject_Dropped;

            base.OnDetaching();
        }

        public override void OnApplyTemplate()
        {
            BindXamlElements();

            base.OnApplyTemplate();
        }

        private void BindXamlElements()
        {
            _textBox = GetTemplateChild(TextBoxPart) as TextBox;
            if (_textBox != null)
            {
                _textBox.GotFocus += textBox_GotFocus;
                _textBox.LostFocus += textBox_LostFocus;
                _textBox.TextChanged += textBox_TextChanged;

                // OnVisible only focuses the text box when it already exists, so if the editor
                // became visible before the template was applied, focus is given here instead.
                if (Visibility == Visibility.Visible)
                {
                    _textBox.Focus();
                    _textBox.UpdateLayout();
                }
            }
        }


        void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_textBox != null)
            {
                // Pushes the text to the binding source on every change instead of leaving the
                // timing to the binding's own trigger.
                BindingExpression bindingExpression = _textBox.GetBindingExpression(TextBox.TextProperty);

                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
            }
        }

        void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus changes start and commit their own transaction, alongside the pair made by
            // OnVisible and OnCollapsed.
            StateTracker.StartTransaction("Text Changed");
        }

        void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            StateTracker.CommitTransaction();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            bool isShiftKeyDown = ((Keyboard.Modifiers) & ModifierKeys.Shift) == ModifierKeys.Shift;

            // Plain Enter closes the editor and is marked handled; Shift+Enter is passed on
            // untouched.
            if (e.Key == Key.Enter && !isShiftKeyDown)
            {
                e.Handled = true;
                Visibility = Visibility.Collapsed;
            }

            base.OnKeyDown(e);
        }

        void AssociatedObject_Unselected(object sender, EventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        void AssociatedObject_Dropped(object sender, EventArgs e)
        {
            if (AssociatedObject.IsEditable && IsActivatingOnDrop)
            {
                // The old text is saved and cleared so the editor opens empty; e.g. a shape
                // labelled "A" that is dropped and closed with nothing typed gets "A" back.
                _previousText = AssociatedObject.Text;
                _isVisibleByDrop = true;
                AssociatedObject.Text = String.Empty;
                AssociatedObject.IsSelected = true;
                AssociatedObject.UpdateLayout();
                Visibility = Visibility.Visible;
            }
        }

        void AssociatedObject_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (AssociatedObject.IsEditable)
            {
                Visibility = Visibility.Visible;
            }
        }

        void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (AssociatedObject.IsSelected && AssociatedObject.IsEditable)
            {
                if (e.IsKeyLetter() || e.IsKeyNumeric())
                {
                    // Any held modifier, such as Ctrl with a letter, leaves the editor closed.
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        Visibility = Visibility.Visible;
                    }
                }
            }
        }

        protected override void OnVisible()
        {
            // The first child flagged by Decorator.GetIsTextDecorator sets the editor's size and
            // place, falling back to the whole shape, so the null check below fails only when
            // there is no shape.
            _textDecorator = AssociatedObject.GetChildObjects<FrameworkElement>().FirstOrDefault(x => Decorator.GetIsTextDecorator(x)) ?? AssociatedObject;

            if (_textDecorator != null)
            {
                // Every layout pass of the decorator calls Invalidate so the text box keeps
                // tracking it.
                _textDecorator.LayoutUpdated += textDecorator_LayoutUpdated;

                Invalidate();

                if (_textBox != null)
                {
                    _textBox.Focus();
                    _textBox.UpdateLayout();
                }

                // A null Text is replaced by an empty string before editing starts.
                if (AssociatedObject.Text == null)
                {
                    AssociatedObject.Text = String.Empty;
                }

                // Every other shape in the diagram is deselected so only the shape being edited
                // stays selected.
                foreach (IShape shape in Diagram.Shapes)
                {
                    if (shape != null && shape != AssociatedObject)
                    {
                        shape.IsSelected = false;
                    }
                }
            }

            StateTracker.StartTransaction("Text Changed");

            base.OnVisible();
        }

        protected override void OnCollapsed()
        {
            if (_textDecorator != null)
            {
                _textDecorator.LayoutUpdated -= textDecorator_LayoutUpdated;
                _textDecorator = null;
            }

            // Closing the editor also deselects the shape.
            AssociatedObject.IsSelected = false;

            if (_isVisibleByDrop)
            {
                _isVisibleByDrop = false;
                // Text is restored only when a drop opened the editor and the text was left null
                // or empty.
                if (String.IsNullOrEmpty(AssociatedObject.Text))
                {
                    AssociatedObject.Text = _previousText;
                }
            }

            StateTracker.CommitTransaction();

            base.OnCollapsed();
        }

        private void textDecorator_LayoutUpdated(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected override void OnInvalidated(EventArgs e)
        {
            if (_textBox != null)
            {
                if (_textDecorator != null)
                {
                    // An ArgumentException raised while transforming leaves the text box's size
                    // and position as they were.
                    try
                    {
                        // Maps the decorator's origin into the shape's coordinates; e.g. a
                        // decorator at (12, 30) sized 80 by 20 gives an 80 by 20 text box moved by
                        // (12, 30).
                        GeneralTransform transform = _textDecorator.TransformToVisual(AssociatedObject);

                        if (transform != null)
                        {
                            Point point = transform.Transform(new Point(0, 0));

                            _textBox.Width = _textDecorator.ActualWidth;
                            _textBox.Height = _textDecorator.ActualHeight;

                            TranslateTransform translateTransform = new TranslateTransform();

                            translateTransform.X = point.X;
                            translateTransform.Y = point.Y;

                            _textBox.RenderTransform = translateTransform;
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                }   
                else
                {
                    // With no decorator, that is before OnVisible or after OnCollapsed, the text
                    // box takes the adorner's own size.
                    _textBox.Width = ActualWidth;
                    _textBox.Height = ActualHeight;
                }
            }

            base.OnInvalidated(e);
        }
    }
}

using System.Linq;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using BRINENOR.Utils.Windows.Interactivity;
using System.Diagnostics.Contracts;

namespace BRINENOR.Utils.Windows.Interactivity
{
    /// <summary>
    /// Represents a behavior that executes a command when a given key is pressed.
    /// </summary>
    public sealed class KeyPressedBehavior : Behavior<FrameworkElement>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the command to execute when the given key is pressed.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="Command"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(KeyPressedBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the command parameter to pass when the given key is pressed.
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(KeyPressedBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the key to check for.
        /// </summary>
        public Key RequiredKey
        {
            get { return (Key)GetValue(RequiredKeyProperty); }
            set { SetValue(RequiredKeyProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="RequiredKey"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RequiredKeyProperty = DependencyProperty.Register("RequiredKey", typeof(Key), typeof(KeyPressedBehavior), new PropertyMetadata(Key.None));

        /// <summary>
        /// Gets or sets the required ModifierKeys to check for.
        /// </summary>
        public ModifierKeys RequiredModifierKeys
        {
            get { return (ModifierKeys)GetValue(RequiredModifierKeysProperty); }
            set { SetValue(RequiredModifierKeysProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="RequiredModifierKeys"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RequiredModifierKeysProperty = DependencyProperty.Register("RequiredModifierKeys", typeof(ModifierKeys), typeof(KeyPressedBehavior), new PropertyMetadata(ModifierKeys.None));

        /// <summary>
        /// Gets or sets whether the event should be intercepted on the application root to ensure it's always catched. Default is <c>True</c>.
        /// </summary>
        public bool BindToApplicationRoot
        {
            get { return (bool)GetValue(BindToApplicationRootProperty); }
            set { SetValue(BindToApplicationRootProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="BindToApplicationRoot"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BindToApplicationRootProperty = DependencyProperty.Register("BindToApplicationRoot", typeof(bool), typeof(KeyPressedBehavior), new PropertyMetadata(true, OnBindToApplicationRootChanged));
        /// <summary>
        /// Rebinding is done only while attached; before attachment OnAttached reads the current
        /// value.
        /// </summary>
        private static void OnBindToApplicationRootChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            KeyPressedBehavior behavior = o as KeyPressedBehavior;
            if (behavior != null)
            {
                behavior.OnBindToApplicationRootChanged();
            }
        }
        private void OnBindToApplicationRootChanged()
        {
            if (_isAttached)
            {
                UnbindEvents();
                BindEvents();
            }
        }

        #endregion
        #region Methods

        #region Overrides

        /// <summary>
        /// Needed because BindToApplicationRoot can change before the behavior is attached, when
        /// there is nothing to rebind.
        /// </summary>
        private bool _isAttached;

        /// <summary>
        /// Called when attached to the <see cref="DependencyObject"/> and after the <see cref="Behavior.AssociatedObjectProperty"/> has been set.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            BindEvents();
            // Set after binding, so a property change during BindEvents does not rebind twice.
            _isAttached = true;
        }

        /// <summary>
        /// Called when detaching from the associatedobject.
        /// <remarks>
        /// While <see cref="OnDetaching"/> is being called, <see cref="Behavior.AssociatedObjectProperty"/> still has it's assigned value. Once <see cref="OnDetaching"/> returns, the <see cref="DependencyObject"/> is null..
        /// </remarks>
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unbinding covers both the root and the element regardless of the current
            // BindToApplicationRoot value, since it may have changed since binding.
            UnbindEvents();
            _isAttached = false;
        }

        #endregion

        private void BindEvents()
        {
            if (AssociatedObject != null)
            {
                if (BindToApplicationRoot)
                {
                    Application app = Application.Current;
                    if (app != null)
                    {
                        if (app.RootVisual != null)
                        {
                            // Key presses anywhere under the root reach the command, not only
                            // those on the focused element.
                            app.RootVisual.KeyUp += Target_KeyUp;
                        }
                        else
                        {
                            // The root visual is not yet set during startup, so binding waits
                            // until the element loads. UnbindEvents removes this Loaded handler.
                            AssociatedObject.Loaded += AssociatedObject_Loaded;
                        }
                    }
                }
                else if (AssociatedObject != null)
                {
                    AssociatedObject.KeyUp += Target_KeyUp;
                }
            }
        }

        private void UnbindEvents()
        {
            Application app = Application.Current;
            if (app != null)
            {
                if (app.RootVisual != null)
                {
                    app.RootVisual.KeyUp -= Target_KeyUp;
                }
            }

            if (AssociatedObject != null)
            {
                AssociatedObject.KeyUp -= Target_KeyUp;
                AssociatedObject.Loaded -= AssociatedObject_Loaded;
            }
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            if (BindToApplicationRoot)
            {
                Application app = Application.Current;
                if (app != null)
                {
                    if (app.RootVisual != null)
                    {
                        // Removed first, so a repeated Loaded does not bind the handler twice.
                        app.RootVisual.KeyUp -= Target_KeyUp;
                        app.RootVisual.KeyUp += Target_KeyUp;
                    }
                }
            }
        }

        private void Target_KeyUp(object sender, KeyEventArgs e)
        {
            // Modifiers must match exactly; with Ctrl required, Ctrl+Shift does not trigger.
            if (RequiredKey == e.Key && RequiredModifierKeys == Keyboard.Modifiers)
            {
                if (Command != null && Command.CanExecute(CommandParameter))
                {
                    Command.Execute(CommandParameter);
                }
                // The event is marked handled on a key match even when the command is missing or
                // cannot run.
                e.Handled = true;
            }
        }

        #endregion
    }
}

using System.Windows;
using System.Windows.Data;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;


namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Provides notification for framework element <see cref="System.Windows.UIElement.Visibility"/> changes.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501", Justification = "Visibility package.")]
    public sealed class VisibilityListener : FrameworkElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibilityListener"/> class with target <see cref="System.Windows.FrameworkElement"/>.
        /// </summary>
        /// <param name="frameworkElement">The element whose visibility is listened to.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="frameworkElement"/> is null.</exception>
        public VisibilityListener(FrameworkElement frameworkElement)
        {
            // The element must not be null.
            Contract.Requires<ArgumentNullException>(frameworkElement != null, "Framework element cannot be null.");

            // The current value is seeded before binding. The binding's first transfer then
            // carries an equal value, and no change is reported for the starting state.
            SetValue(OverrideVisibilityProperty, frameworkElement.Visibility);
            SetBinding(OverrideVisibilityProperty, new Binding("Visibility") { Source = frameworkElement });
        }

        /// <summary>
        /// The dependency property instance.
        /// </summary>
        public static readonly DependencyProperty OverrideVisibilityProperty =
            DependencyProperty.Register("OverrideVisibility", 
                                        typeof(Visibility), 
                                        typeof(VisibilityListener), 
                                        new PropertyMetadata(Visibility.Visible, OnOverrideVisibilityChanged));

        private static void OnOverrideVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var visibilityListener = o as VisibilityListener;
            if (visibilityListener != null)
            {
                visibilityListener.OnOverrideVisibilityChanged(e);
            }
        }

        /// <summary>
        /// The <see cref="System.Windows.UIElement.Visibility"/> changed event.
        /// </summary>
        public event DependencyPropertyChangedEventHandler VisibilityChanged;

        /// <summary>
        /// Re-raises each change of the bound Visibility with the same event args, so OldValue and
        /// NewValue are Visibility values.
        /// </summary>
        private void OnOverrideVisibilityChanged(DependencyPropertyChangedEventArgs e)
        {
            DependencyPropertyChangedEventHandler handler = VisibilityChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Releases the <see cref="VisibilityListener"/> binding.
        /// </summary>
        public void Unbind()
        {
            // Clearing removes the binding, so no further changes arrive. The value returns to the
            // Visible default, which raises VisibilityChanged once if the last value was
            // Collapsed.
            ClearValue(OverrideVisibilityProperty);
        }
    }
}

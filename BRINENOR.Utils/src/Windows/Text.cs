using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.Contracts;
using System.Diagnostics.CodeAnalysis;


namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Attached property which can set/get text on <see cref="System.Windows.Controls.TextBlock"/>.
    /// </summary>
    public static class Text
    {
        /// <summary>
        /// Dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(Text), new PropertyMetadata(string.Empty, OnTextChanged));

        /// <summary>
        /// Gets text
        /// </summary>
        /// <param name="textBlock"><see cref="System.Windows.Controls.TextBlock"/> instance.</param>
        /// <returns>The text.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="textBlock"/> must not be null.</exception>
        public static string GetText(TextBlock textBlock)
        {
            // textBlock must not be null.
            Contract.Requires<ArgumentNullException>(textBlock != null, "textBlock");

            return (string)textBlock.GetValue(TextProperty);
        }

        /// <summary>
        /// Sets text.
        /// </summary>
        /// <param name="textBlock">Target <see cref="System.Windows.Controls.TextBlock"/> instance.</param>
        /// <param name="value">Text value.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="textBlock"/> must not be null.</exception>
        public static void SetText(TextBlock textBlock, string value)
        {
            Contract.Requires<ArgumentNullException>(textBlock != null, "textBlock");

            textBlock.SetValue(TextProperty, value);
        }

        /// <summary>
        /// Called when <see cref="BRINENOR.Utils.Windows.Text.TextProperty"/> is changed.
        /// </summary>
        /// <param name="d">The <see cref="System.Windows.DependencyObject"/> instance.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance.</param>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Callbacks run only on a real change. Setting an empty string while the value is
            // still the empty default leaves Visibility as it was, and non-TextBlock targets are
            // ignored.
            var source = d as TextBlock;
            if (source != null)
            {
                OnTextChanged(source);
            }
        }

        /// <summary>
        /// Called when <see cref="BRINENOR.Utils.Windows.Text.TextProperty"/> is changed.
        /// </summary>
        /// <param name="textBlock">The <see cref="System.Windows.Controls.TextBlock"/> instance.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="textBlock"/> must not be null.</exception>
        [SuppressMessage("Microsoft.Maintainability", "CA1501", Justification = "Visibility package.")]
        private static void OnTextChanged(TextBlock textBlock)
        {
            // Copies the attached value into Text and collapses the block when the value is null
            // or empty. Setting Text directly later does not update Visibility.
            textBlock.Text = GetText(textBlock);

            if (string.IsNullOrEmpty(textBlock.Text))
            {
                textBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                textBlock.Visibility = Visibility.Visible;
            }
        }
    }
}

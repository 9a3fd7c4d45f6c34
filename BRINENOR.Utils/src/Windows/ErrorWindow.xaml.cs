using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.Contracts;


namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Shows an error.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506", Justification = "Static methods.")]
    public sealed partial class ErrorWindow
        : ChildWindow
    {
        /// <summary>
        /// The constructor is private, so windows are created only through Show. TextBlock is the
        /// named element from the XAML and is filled after InitializeComponent.
        /// </summary>
        private ErrorWindow(string message)
        {
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(message), "Message cannot be null or empty.");

            InitializeComponent();

            if (TextBlock != null)
            {
                TextBlock.Text = message;
            }
        }

        /// <summary>
        /// Shows <see cref="BRINENOR.Utils.Windows.ErrorWindow"/> with <paramref name="message"/>.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <exception cref="System.ArgumentException"><paramref name="message"/> cannot be null or empty.</exception>
        public static void Show(string message)
        {
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(message), "Message cannot be null or empty.");

            var window = new ErrorWindow(message);
            window.Show();
        }

        /// <summary>
        /// Shows <see cref="BRINENOR.Utils.Windows.ErrorWindow"/> with <paramref name="message"/> and <paramref name="title"/>.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="title">The error window title.</param>
        /// <exception cref="System.ArgumentException"><paramref name="message"/> cannot be null or empty.</exception>
        public static void Show(string message, string title)
        {
            // Only the message is checked, so a null or empty title is accepted.
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(message), "Message cannot be null or empty.");

            var window = new ErrorWindow(message);
            window.Title = title;
            // Returns at once without waiting for the window to close.
            window.Show();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the ChildWindow.
            DialogResult = true;
        }
    }
}

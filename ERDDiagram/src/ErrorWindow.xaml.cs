/*
 * Modal dialog that fills one text box with error text taken from an exception, a missing page
 * address, or a caller-supplied message and details, and closes when OK sets a true dialog result.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ERDDiagram
{
    public partial class ErrorWindow : ChildWindow
    {
        public ErrorWindow(Exception e)
        {
            InitializeComponent();
            // When the exception is null, the text box keeps whatever text the markup gives it.
            if (e != null)
            {
                this.ErrorTextBox.Text = e.Message + Environment.NewLine + Environment.NewLine + e.StackTrace;
            }
        }

        public ErrorWindow(Uri uri)
        {
            InitializeComponent();
            if (uri != null)
            {
                this.ErrorTextBox.Text = "Page not found: \"" + uri.ToString() + "\"";
            }
        }

        public ErrorWindow(string message, string details)
        {
            InitializeComponent();
            // A blank line separates the message from the details.
            this.ErrorTextBox.Text = message + Environment.NewLine + Environment.NewLine + details;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}

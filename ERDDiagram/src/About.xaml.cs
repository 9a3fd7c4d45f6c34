/*
 * Shows a child window whose OK handler sets DialogResult to true, which closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace ERDDiagram
{
    public partial class About : ChildWindow
    {
        public About()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}

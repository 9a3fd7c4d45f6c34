/*
 * Diagram page that exposes save, dirty-check and node refresh to browser script by delegating to
 * the MainViewModel held in its DataContext. It also handles printing, PNG export and layout
 * sizing. Printing and export both render LayoutRoot2, while resizing and the expander adjust
 * LayoutRoot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ERDDiagram.ViewModel;
using ERDDiagram.helpers;
using System.Windows.Printing;
using ImageTools;
using System.IO;

namespace ERDDiagram
{
    [System.Windows.Browser.ScriptableType()]
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
            // The page starts with the expander open. Its Expanded and Collapsed handlers set the
            // first row of LayoutRoot to 130 or 40.
            Expander1.IsExpanded = true;
            // Marking right-button presses handled keeps the default plug-in context menu from
            // appearing over the page.
            MouseRightButtonDown += new MouseButtonEventHandler(MainPage_MouseRightButtonDown);
            pd = new PrintDocument();
            pd.PrintPage += new EventHandler<PrintPageEventArgs>(pd_PrintPage);
        }

        [System.Windows.Browser.ScriptableMember()]
        public void SaveDiagram(bool closeForm)
        {
            // The cast throws if DataContext holds anything other than a MainViewModel. CloseForm
            // is set before the save command executes, so the flag is already in place when the
            // command runs.
            MainViewModel vModel = (MainViewModel)this.DataContext;
            vModel.CloseForm = closeForm;
            vModel.SaveDiagram.Execute(null);
        }
        [System.Windows.Browser.ScriptableMember()]
        public bool IsDirty()
        {
            MainViewModel vModel = (MainViewModel)this.DataContext;
            return vModel.IsDirty;
        }
        [System.Windows.Browser.ScriptableMember()]
        public void RefreshNode(string entityname)
        {
            MainViewModel vModel = (MainViewModel)this.DataContext;
            vModel.RefreshNode(entityname);
        }
        void MainPage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// One PrintDocument is created in the constructor and reused for every print. Because
        /// HasMorePages is never set, each print job yields a single page.
        /// </summary>
        PrintDocument pd;
        private void printButton_Click(object sender, RoutedEventArgs e)
        {
            
            pd.Print("CRM 2011 ERD Designer");
            
        }
        void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            e.PageVisual = this.LayoutRoot2;
        }

        private void page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps LayoutRoot at the page's actual size, so the grid follows every resize of the
            // page.
            LayoutRoot.Width = this.page.ActualWidth;
            LayoutRoot.Height = this.page.ActualHeight;
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {

            // The image is rendered before the dialog opens, so cancelling simply discards it.
            // ShowDialog returns a nullable bool, and comparing it with true treats cancel as
            // false.
            ExtendedImage image = this.LayoutRoot2.ToImage();

            SaveFileDialog _saveDialog = new SaveFileDialog();
            _saveDialog.Filter = "Image Files (*.png)|*.png;";
            if (_saveDialog.ShowDialog() == true)
            {
                using (System.IO.Stream stream = _saveDialog.OpenFile())
                {
                    image.WriteToStream(stream, _saveDialog.SafeFileName);
                }

            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            LayoutRoot.RowDefinitions[0].Height = new GridLength(130);
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            LayoutRoot.RowDefinitions[0].Height = new GridLength(40);
        }
    }
}

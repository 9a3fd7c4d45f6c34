// Stands in for the Silverlight 5 runtime (System.Windows.Printing): a printer device that "prints" a
// page by recording its PageVisual in Printed, one entry per page, under the document's name.
using System.Collections.Generic;

namespace System.Windows.Printing
{
    public sealed class PrintDocument
    {
        /// <summary>What the device printed: document name and page visual, in order.</summary>
        public static readonly List<KeyValuePair<string, UIElement>> Printed = new List<KeyValuePair<string, UIElement>>();

        public event EventHandler<BeginPrintEventArgs> BeginPrint;
        public event EventHandler<EndPrintEventArgs> EndPrint;
        public event EventHandler<PrintPageEventArgs> PrintPage;

        public int PrintedPageCount { get; private set; }

        public void Print(string documentName)
        {
            if (BeginPrint != null) BeginPrint(this, new BeginPrintEventArgs());
            Exception error = null;
            try
            {
                PrintPageEventArgs page;
                do
                {
                    page = new PrintPageEventArgs();
                    if (PrintPage != null) PrintPage(this, page);
                    lock (Printed) Printed.Add(new KeyValuePair<string, UIElement>(documentName, page.PageVisual));
                    PrintedPageCount++;
                } while (page.HasMorePages);
            }
            catch (Exception e) { error = e; }
            if (EndPrint != null) EndPrint(this, new EndPrintEventArgs { Error = error });
        }
    }

    public sealed class BeginPrintEventArgs : EventArgs { }

    public sealed class EndPrintEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    public sealed class PrintPageEventArgs : EventArgs
    {
        public UIElement PageVisual { get; set; }
        public bool HasMorePages { get; set; }
        public Size PrintableArea { get { return new Size(816, 1056); } }
    }
}

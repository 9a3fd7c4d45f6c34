/*
 * Prints the diagram control as a single page through the platform's PrintDocument. The static
 * entry point focuses the diagram and creates one printer per call, whose handlers wrap the page.
 * The begin handler makes nodes unconnectable and saves and clears the selection. The page handler
 * hands the diagram over as the page visual, and the end handler reverses both changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Printing;

namespace BRINENOR.Shapes.Common
{
    using System;
    using System.Diagnostics.Contracts;

    public sealed class DiagramPrinter
    {

        private readonly Diagram _diagram;
        /// <summary>
        /// The begin handler fills this list and the end handler reads it. A fresh instance per
        /// print keeps it from holding items from earlier prints.
        /// </summary>
        private readonly List<IShape> _oldSelectedShapes = new List<IShape>();

        private DiagramPrinter(Diagram diagram)
        {
            _diagram = diagram;
        }

        public static void PrintDocument(Diagram diagram)
        {
            Contract.Requires<ArgumentNullException>(diagram != null, "Diagram cannot be null.");
            diagram.Focus();
            var worker = new DiagramPrinter(diagram);
            worker.PrintDocument();
        }

        private void PrintDocument()
        {
            var printDocument = new PrintDocument();
            // The handlers must be attached before Print starts the job.
            printDocument.BeginPrint += printDocument_BeginPrint;
            printDocument.EndPrint += printDocument_EndPrint;
            printDocument.PrintPage += printDocument_PrintPage;
            printDocument.Print("BRINENOR Print Diagram");
        }

        /// <summary>
        /// Connection affordances are turned off while printing, and the current selection is saved
        /// for restoring afterwards and cleared, so no selection markers are printed.
        /// </summary>
        private void printDocument_BeginPrint(object sender, BeginPrintEventArgs e)
        {
            foreach (var node in _diagram.Shapes.OfType<INode>())
            {
                if (node != null)
                {
                    node.IsConnectable = false;
                }
            }
            var diagramSelectedItems = _diagram.SelectedItems;
            if (diagramSelectedItems != null)
            {
                foreach (var item in diagramSelectedItems)
                {
                    _oldSelectedShapes.Add(item);
                }
                _diagram.UnselectAll();
            }
        }

        /// <summary>
        /// Makes nodes connectable again and selects again the saved selections that are now
        /// missing, all together. Items selected during printing are kept.
        /// </summary>
        private void printDocument_EndPrint(object sender, EndPrintEventArgs e)
        {
            foreach (var node in _diagram.Shapes.OfType<INode>())
            {
                if (node != null)
                {
                    node.IsConnectable = true;
                }
            }
            // If the diagram has no selection collection at this point, the saved items are not
            // reselected.
            var diagramSelectedItems = _diagram.SelectedItems;
            if (diagramSelectedItems != null)
            {
                // The saved flag is restored after the loop, so forcing multi-selection affects
                // only this reselection.
                var isMultiSelecting = _diagram.IsMultiSelecting;
                _diagram.IsMultiSelecting = true;
                foreach (var item in _oldSelectedShapes)
                {
                    if (!diagramSelectedItems.Contains(item))
                        item.IsSelected = true;
                }
                _diagram.IsMultiSelecting = isMultiSelecting;
            }
        }

        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            e.PageVisual = _diagram;
            // Only one page is produced, whatever the diagram's size.
            e.HasMorePages = false;
        }

    }
}

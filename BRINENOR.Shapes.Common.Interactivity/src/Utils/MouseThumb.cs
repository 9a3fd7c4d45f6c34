/*
 * Turns left-button presses on one bound element into a drag with start, move and completion
 * events. A press with exactly the ModifierKey modifiers attaches move, release and capture-lost
 * handlers and captures the mouse. Releasing the button drops capture, and the capture-lost
 * handler ends the drag and detaches them. Every event reports positions relative to the element
 * returned by the parent function, along with the offset since the previous event.
 */
namespace BRINENOR.Shapes.Common.Interactivity.Utils
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    public sealed class MouseThumb
    {
        /// <summary>
        /// Position at the last raised event, used to compute each offset.
        /// </summary>
        private Point _previousMousePosition;
        private Point _startMousePosition;
        private FrameworkElement _bindingObject;
        /// <summary>
        /// Supplies the element whose coordinates positions are measured in; the one-argument Bind
        /// uses the visual parent.
        /// </summary>
        private Func<FrameworkElement, FrameworkElement> _bindingObjectParentFunc;

        public event EventHandler<MouseThumbEventArgs> DragStarted;
        public event EventHandler<MouseThumbEventArgs> DragDelta;
        public event EventHandler<MouseThumbEventArgs> DragCompleted;

        public bool IsDragging { get; private set; }
        public ModifierKeys ModifierKey { get; set; }

        public void Bind(FrameworkElement bindingObject)
        {
            Contract.Requires<ArgumentNullException>(bindingObject != null, "Binding object cannot be null.");

            Bind(bindingObject, x => VisualTreeHelper.GetParent(x) as FrameworkElement);
        }

        public void Bind(FrameworkElement bindingObject, Func<FrameworkElement, FrameworkElement> bindingObjectParentFunc)
        {
            Contract.Requires<ArgumentNullException>(bindingObject != null, "Binding object cannot be null.");
            Contract.Requires<ArgumentNullException>(bindingObjectParentFunc != null, "Binding object function cannot be null.");

            // Only one element is listened to at a time; binding again removes the press handler
            // from the previous element.
            Unbind();

            bindingObject.MouseLeftButtonDown += bindingObject_MouseLeftButtonDown;

            _bindingObject = bindingObject;
            _bindingObjectParentFunc = bindingObjectParentFunc;
        }

        /// <summary>
        /// Removes the press handler only; handlers attached for a drag in progress stay until
        /// capture is lost.
        /// </summary>
        public void Unbind()
        {
            if (_bindingObject != null)
            {
                _bindingObject.MouseLeftButtonDown -= bindingObject_MouseLeftButtonDown;
            }
        }

        private void bindingObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Modifiers must match exactly: with ModifierKey Shift, a Ctrl+Shift press starts
            // nothing, and with the default None any held modifier blocks the drag.
            if (!IsDragging && Keyboard.Modifiers == ModifierKey)
            {
                // Capture and IsDragging are set in the finally block so the drag begins even if a
                // DragStarted handler throws; IsDragging is still false while those handlers run.
                try
                {
                    _bindingObject.MouseLeftButtonUp += bindingObject_MouseLeftButtonUp;
                    _bindingObject.MouseMove += bindingObject_MouseMove;
                    _bindingObject.LostMouseCapture += bindingObject_LostMouseCapture;
                    e.Handled = true;

                    HandleMouseInteraction(DragStarted, e, sender, false, true);
                }
                finally
                {
                    _bindingObject.CaptureMouse();
                    IsDragging = true;
                }
            }
        }

        private void bindingObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture raises LostMouseCapture, which completes the drag.
            _bindingObject.ReleaseMouseCapture();
        }

        private void bindingObject_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragging)
            {
                HandleMouseInteraction(DragDelta, e, sender, true, false);
            }
        }

        private void bindingObject_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Any capture loss during a drag ends it here, not only one caused by releasing the
            // button.
            if (IsDragging)
            {
                try
                {
                    _bindingObject.MouseLeftButtonUp -= bindingObject_MouseLeftButtonUp;
                    _bindingObject.MouseMove -= bindingObject_MouseMove;
                    _bindingObject.LostMouseCapture -= bindingObject_LostMouseCapture;

                    // DragCompleted carries the offset from the last move to the point where
                    // capture was lost.
                    HandleMouseInteraction(DragCompleted, e, sender, true, false);
                }
                finally
                {
                    _bindingObject.ReleaseMouseCapture();
                    IsDragging = false;
                }
            }
        }

        [Pure]
        private void HandleMouseInteraction(EventHandler<MouseThumbEventArgs> dragEvent, MouseEventArgs mouseEventArgs, object sender, bool calculateOffset, bool updateStartPosition)
        {
            FrameworkElement parent = _bindingObjectParentFunc(_bindingObject);

            // With no parent element nothing is raised and the stored previous position is kept.
            if (parent != null)
            {
                Point currentMousePosition = mouseEventArgs.GetPosition(parent);
                Point mouseOffset = new Point(0, 0);

                if (calculateOffset)
                {
                    // Offset since the last event, e.g. previous (10, 20) and current (14, 18)
                    // give (4, -2); a drag's start carries no offset.
                    mouseOffset = new Point(currentMousePosition.X - _previousMousePosition.X, currentMousePosition.Y - _previousMousePosition.Y);
                }

                if (updateStartPosition)
                {
                    // Only DragStarted records the start position, which later events repeat.
                    _startMousePosition = mouseEventArgs.GetPosition(parent);
                }

                if (dragEvent != null)
                {
                    dragEvent(sender, new MouseThumbEventArgs(mouseEventArgs, mouseOffset, currentMousePosition, _startMousePosition));
                }

                _previousMousePosition = currentMousePosition;
            }
        }
    }
}

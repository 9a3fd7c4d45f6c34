/*
 * Changes a shape's selection on left mouse press: a plain click selects the shape, a Ctrl-click
 * toggles it, and a press arriving within ShapeBase.DoubleClickTimeSpan of the previous one leaves
 * selection alone. The press handler is hooked in OnAttached and removed in OnDetaching, and the
 * time of the last press is the only state kept between calls.
 */
namespace BRINENOR.Shapes.Common.Interactivity
{
    using System;
    using System.Windows.Input;
    using BRINENOR.Utils.Windows;

    public class ShapeSelectionBehavior : ShapeBaseBehavior<ShapeBase>
    {
        /// <summary>
        /// Time of the previous press, stored for every press including ignored ones; its default
        /// DateTime value makes the very first press always count.
        /// </summary>
        private DateTime _lastClick;

        protected override void OnAttached()
        {
            AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= AssociatedObject_MouseLeftButtonDown;
            base.OnDetaching();
        }

        void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TimeSpan timeSinceLastClick = DateTime.Now - _lastClick;

            // Non-selectable shapes and presses too close to the last one fall through, but still
            // refresh the stored press time below.
            if (timeSinceLastClick > ShapeBase.DoubleClickTimeSpan && AssociatedObject.IsSelectable)
            {
                bool isControlKeyDown = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

                if (isControlKeyDown)
                {
                    Selector<IShape> selector = Diagram as Selector<IShape>;
                    if (selector != null)
                    {
                        // The toggle happens while the selector's IsMultiSelecting flag is set,
                        // and the flag is cleared straight after it.
                        selector.IsMultiSelecting = true;
                        AssociatedObject.IsSelected = !AssociatedObject.IsSelected;
                        selector.IsMultiSelecting = false;
                    }
                    else
                    {
                        AssociatedObject.IsSelected = !AssociatedObject.IsSelected;
                    }
                }
                else
                {
                    // Without Ctrl the shape is only ever selected, never deselected, by a click.
                    AssociatedObject.IsSelected = true;
                }
                
            }

            _lastClick = DateTime.Now;
        }
    }
}

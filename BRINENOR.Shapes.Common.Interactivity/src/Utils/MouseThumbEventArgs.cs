/*
 * Carries one drag step from MouseThumb: the offset since the previous event and the current and
 * start positions, all measured against the thumb's parent element, plus the original mouse
 * arguments.
 */
namespace BRINENOR.Shapes.Common.Interactivity.Utils
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Windows;
    using System.Windows.Input;

    public sealed class MouseThumbEventArgs : EventArgs
    {
        private readonly MouseEventArgs _mouseEventArgs;

        public Point MouseOffset { get; private set; }

        public Point MousePosition { get; private set; }

        public Point MouseStartPosition { get; private set; }

        public MouseThumbEventArgs(MouseEventArgs mouseEventArgs, Point mouseOffset, Point mousePosition, Point mouseStartPosition)
        {
            Contract.Requires<ArgumentNullException>(mouseEventArgs != null, "Mouse event args cannot be null.");

            _mouseEventArgs = mouseEventArgs;
            MouseOffset = mouseOffset;
            MousePosition = mousePosition;
            MouseStartPosition = mouseStartPosition;
        }

        /// <summary>
        /// Lets handlers measure the pointer against any element, not only the thumb's parent.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return _mouseEventArgs.GetPosition(relativeTo);
        }
    }
}

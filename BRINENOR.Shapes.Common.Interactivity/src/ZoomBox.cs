/*
 * Hosts content inside a zoom-and-pan control and drives it from the mouse. The wheel pans
 * horizontally with Shift, vertically with Ctrl, and otherwise zooms about the pointer in steps of
 * 0.3. A Shift-drag, tracked by a MouseThumb bound to the zoom-and-pan part, draws a selection
 * border over the content and zooms to that rectangle on release. Template parts are looked up in
 * OnApplyTemplate, and most paths check their part for null before using it.
 */
namespace BRINENOR.Shapes.Common.Interactivity
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.Contracts;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using BRINENOR.Utils.Mathematics;
    using BRINENOR.Shapes.Common.Interactivity.Utils;

    [TemplatePart(Name = ContentPresenterPart, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = ZoomAndPanPart, Type = typeof(ZoomAndPanControl))]
    public class ZoomBox : ContentControl
    {
        public const string SelectionBorderPart = "SelectionBorder";
        public const string ContentPresenterPart = "ContentPresenter";
        public const string ZoomAndPanPart = "ZoomAndPan";

        public static readonly DependencyProperty MinimumContentScaleProperty = DependencyProperty.Register("MinimumContentScale", typeof(double), typeof(ZoomBox), new PropertyMetadata(0.1));
        public static readonly DependencyProperty MaximumContentScaleProperty = DependencyProperty.Register("MaximumContentScale", typeof(double), typeof(ZoomBox), new PropertyMetadata(4.0));
        public static readonly DependencyProperty ContentScaleProperty = DependencyProperty.Register("ContentScale", typeof(double), typeof(ZoomBox), new PropertyMetadata(1.0));

        private ZoomAndPanControl _zoomAndPan;
        private Border _selectionBorder;
        private FrameworkElement _content;
        /// <summary>
        /// Selection rectangle in content coordinates: X and Y hold the press point, Width and
        /// Height the signed distance to the pointer.
        /// </summary>
        private DoubleRectangle _mouseSelection;

        public double MinimumContentScale
        {
            get { return (double)GetValue(MinimumContentScaleProperty); }
            set { SetValue(MinimumContentScaleProperty, value); }
        }

        public double MaximumContentScale
        {
            get { return (double)GetValue(MaximumContentScaleProperty); }
            set { SetValue(MaximumContentScaleProperty, value); }
        }

        public double ContentScale
        {
            get { return (double)GetValue(ContentScaleProperty); }
            set { SetValue(ContentScaleProperty, value); }
        }

        public ZoomBox()
        {
            DefaultStyleKey = typeof(ZoomBox);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            BindXamlElements();

            if (!DesignerProperties.IsInDesignTool)
            {
                // Outside a design tool the selection border starts at zero size, so nothing shows
                // until a drag.
                if (_selectionBorder != null)
                {
                    _selectionBorder.Width = 0;
                    _selectionBorder.Height = 0;
                }
            }
        }

        private void BindXamlElements()
        {
            _content = GetTemplateChild(ContentPresenterPart) as FrameworkElement;

            _zoomAndPan = GetTemplateChild(ZoomAndPanPart) as ZoomAndPanControl;
            if (_zoomAndPan != null)
            {
                _zoomAndPan.MouseWheel += zoomAndPan_MouseWheel;

                // The thumb is referenced only by the handler it adds to the zoom-and-pan part,
                // which keeps it alive as long as that part is.
                MouseThumb mouseThumb = new MouseThumb();
                // Only Shift with no other modifier starts a selection drag.
                mouseThumb.ModifierKey = ModifierKeys.Shift;
                mouseThumb.DragStarted += mouseThumb_DragStarted;
                mouseThumb.DragDelta += mouseThumb_DragDelta;
                mouseThumb.DragCompleted += mouseThumb_DragCompleted;

                mouseThumb.Bind(_zoomAndPan);
            }

            _selectionBorder = GetTemplateChild(SelectionBorderPart) as Border;
        }

        private void mouseThumb_DragStarted(object sender, MouseThumbEventArgs e)
        {
            Point position = e.GetPosition(_content);
            _mouseSelection = new DoubleRectangle(position.X, position.Y, 0, 0);
        }

        private void mouseThumb_DragDelta(object sender, MouseThumbEventArgs e)
        {
            UpdateSelectionInput(e);
        }

        private void mouseThumb_DragCompleted(object sender, MouseThumbEventArgs e)
        {
            if (_zoomAndPan != null && _selectionBorder != null)
            {
                // A press released without moving gives a zero-size rectangle, which fails the
                // size test and does not zoom.
                Rect positiveSelection = _mouseSelection.ToPositiveRect();

                if (positiveSelection.Width > 0 && positiveSelection.Height > 0)
                {
                    _zoomAndPan.ZoomTo(positiveSelection);
                }

                _zoomAndPan.ReleaseMouseCapture();

                // The border shrinks back to zero size once the drag ends.
                UpdateSelectionBorder(MathExtensions.ZeroRect);
            }
        }

        private void UpdateSelectionInput(MouseThumbEventArgs e)
        {
            Point position = e.GetPosition(_content);
            // Size may go negative; e.g. anchor (100, 80) and pointer (60, 120) give Width -40 and
            // Height 40, and the signed rectangle goes through ToPositiveRect before drawing.
            _mouseSelection.Height = position.Y - _mouseSelection.Y;
            _mouseSelection.Width = position.X - _mouseSelection.X;
            UpdateSelectionBorder(_mouseSelection.ToPositiveRect());
        }

        private void UpdateSelectionBorder(Rect selection)
        {
            if (_selectionBorder != null)
            {
                // Positioned with Canvas attached properties, which take effect when the border
                // sits in a Canvas.
                _selectionBorder.SetValue(Canvas.LeftProperty, selection.X);
                _selectionBorder.SetValue(Canvas.TopProperty, selection.Y);

                _selectionBorder.Width = selection.Width;
                _selectionBorder.Height = selection.Height;

                _selectionBorder.UpdateLayout();
            }
        }

        /// <summary>
        /// Wheel input reaches ZoomIn both from the zoom-and-pan part and from the box itself, and
        /// ZoomIn marks it handled.
        /// </summary>
        private void zoomAndPan_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ZoomIn(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            ZoomIn(e);

            base.OnMouseWheel(e);
        }

        private void ZoomIn(MouseWheelEventArgs mouseEventArgs)
        {
            if (_zoomAndPan != null && _content != null)
            {
                // Modifiers are compared exactly, so Ctrl+Shift falls through to zooming.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // The raw wheel Delta is added to the offset unchanged.
                    _zoomAndPan.ContentOffsetX += mouseEventArgs.Delta;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    _zoomAndPan.ContentOffsetY += mouseEventArgs.Delta;
                }
                else
                {
                    Point point = mouseEventArgs.GetPosition(_content);

                    // e.g. a scale of 1.0 becomes 1.3 on wheel up and 0.7 on wheel down; at 0.2 a
                    // wheel down gives -0.1, which fails the check and leaves the scale unchanged.
                    if (mouseEventArgs.Delta > 0)
                    {
                        double maximumBoundScale = _zoomAndPan.ContentScale + 0.3;

                        if (maximumBoundScale > 0)
                        {
                            _zoomAndPan.ZoomAboutPoint(maximumBoundScale, point);
                        }
                    }
                    else if (mouseEventArgs.Delta < 0)
                    {
                        double minimumBoundScale = _zoomAndPan.ContentScale - 0.3;

                        if (minimumBoundScale > 0)
                        {
                            _zoomAndPan.ZoomAboutPoint(minimumBoundScale, point);
                        }
                    }
                }

                mouseEventArgs.Handled = true;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace BRINENOR.Utils.Windows.Interactivity
{
    /// <summary>
    /// An overlay above a visual tree that hosts the adorners of its elements, each in a container
    /// placed over its element and re-placed whenever the adorner is invalidated.
    /// </summary>
    public sealed class AdornerLayer
    {
        private static readonly Dictionary<UIElement, AdornerLayer> Layers = new Dictionary<UIElement, AdornerLayer>();
        private readonly Canvas _canvas = new Canvas();

        private AdornerLayer()
        {
            new Popup { Child = _canvas, IsOpen = true };
        }

        /// <summary>
        /// Gets the layer over the visual tree of the specified element, or null if it is no element.
        /// </summary>
        public static AdornerLayer GetAdornerLayer(DependencyObject element)
        {
            UIElement root = element as UIElement;
            if (root == null)
            {
                return null;
            }

            while (VisualTreeHelper.GetParent(root) is UIElement)
            {
                root = (UIElement)VisualTreeHelper.GetParent(root);
            }

            AdornerLayer layer;
            if (!Layers.TryGetValue(root, out layer))
            {
                layer = new AdornerLayer();
                Layers[root] = layer;
            }

            return layer;
        }

        public void Add(Adorner adorner)
        {
            adorner.Container = new ContentControl { Content = adorner, HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
            adorner.PreviousMatrix = new Matrix(0, 0, 0, 0, 0, 0);
            _canvas.Children.Add(adorner.Container);
            adorner.Invalidated += adorner_Invalidated;
            Place(adorner);
        }

        public void Remove(Adorner adorner)
        {
            adorner.Invalidated -= adorner_Invalidated;
            if (adorner.Container != null)
            {
                _canvas.Children.Remove(adorner.Container);
                adorner.Container.Content = null;
                adorner.Container = null;
            }
        }

        /// <summary>
        /// Gets the adorners in this layer that are attached to the specified element.
        /// </summary>
        internal List<Adorner> GetAdorners(DependencyObject element)
        {
            var adorners = new List<Adorner>();
            foreach (ContentControl container in _canvas.Children)
            {
                var adorner = (Adorner)container.Content;
                if (adorner.AssociatedObject == element)
                {
                    adorners.Add(adorner);
                }
            }

            return adorners;
        }

        private void adorner_Invalidated(object sender, EventArgs e)
        {
            Place((Adorner)sender);
        }

        /// <summary>
        /// Puts the container over the element: with its whole transform when the adorner adapts to
        /// transformations, else over its bounds, turned with it only when it adapts its orientation.
        /// </summary>
        private static void Place(Adorner adorner)
        {
            var element = adorner.AssociatedObject as FrameworkElement;
            ContentControl container = adorner.Container;
            if (element == null || container == null)
            {
                return;
            }

            Matrix matrix = ((MatrixTransform)element.TransformToVisual(null)).Matrix;
            Size size = new Size(element.ActualWidth, element.ActualHeight);
            if (matrix == adorner.PreviousMatrix && size == adorner.PreviousSize)
            {
                return;
            }

            adorner.PreviousMatrix = matrix;
            adorner.PreviousSize = size;

            if (adorner.IsAdaptingTransformation)
            {
                container.Width = size.Width;
                container.Height = size.Height;
                container.RenderTransform = new MatrixTransform { Matrix = matrix };
                return;
            }

            Point center = matrix.Transform(new Point(size.Width / 2, size.Height / 2));
            Rect bounds = new MatrixTransform { Matrix = matrix }.TransformBounds(new Rect(0, 0, size.Width, size.Height));
            if (adorner.IsAdaptingOrientation)
            {
                // Keep the element's own size and turn with it about its center.
                double angle = Math.Atan2(matrix.M12, matrix.M11) * 180 / Math.PI;
                container.Width = size.Width;
                container.Height = size.Height;
                container.RenderTransformOrigin = new Point(0.5, 0.5);
                container.RenderTransform = new RotateTransform { Angle = angle };
                Canvas.SetLeft(container, center.X - size.Width / 2);
                Canvas.SetTop(container, center.Y - size.Height / 2);
            }
            else
            {
                container.Width = bounds.Width;
                container.Height = bounds.Height;
                container.RenderTransform = null;
                Canvas.SetLeft(container, bounds.X);
                Canvas.SetTop(container, bounds.Y);
            }
        }
    }
}

/*
 * Lets the user draw a freehand stroke over a Diagram and turns it into a PaintedNode. A
 * MouseThumb bound to the adorner delivers drag events. The drag start resets the point list. Each
 * delta draws a preview line on the template Canvas and records the point. Completion clears the
 * preview, shifts the points to their bounding box and adds the node to the diagram inside a
 * state-tracker transaction. The adorner's BorderBrush and BorderThickness style both the preview
 * and the finished node, and nothing happens while the template lacks the Canvas part.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Utils.Windows.Interactivity;

namespace BRINENOR.Shapes.Common.Interactivity
{
    /// <summary>
    ///   Adorner for the Diagram.
    /// </summary>
    [TemplatePart(Name = CanvasPart, Type = typeof(Canvas))]
    public sealed class DiagramPaintingAdorner : Adorner<Diagram>
    {
        public const string CanvasPart = "Canvas";
        /// <summary>
        /// Last recorded point; each new preview line is drawn from here to the current pointer
        /// position.
        /// </summary>
        Point _previousPoint;
        Canvas _canvas;
        /// <summary>
        /// Points of the current stroke in adorner coordinates; replaced at each drag start and
        /// assigned to the new node's Points, so the node holds this very collection.
        /// </summary>
        PointCollection _points = new PointCollection();

        #region NodeFactory

        /// <summary>
        /// Optional creator for painted nodes; when it is null or returns null, a plain PaintedNode
        /// with rotation, selection and movement support is built instead.
        /// </summary>
        public Func<PaintedNode> NodeFactory { get; set; }

        #endregion

        #region Events


        #region ShapeCreated

        /// <summary>
        ///   Occurs after a new PaintedNode is created by painting, but before it is added to Diagram.
        /// </summary>
        public event EventHandler<ShapeEventArgs<PaintedNode>> ShapeCreated;


        void OnShapeCreated(ShapeEventArgs<PaintedNode> e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list even if a subscriber detaches in between.
            EventHandler<ShapeEventArgs<PaintedNode>> handler = ShapeCreated;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Turns mouse input on the adorner into the drag start, delta and completion events
        /// handled below; it is bound while attached and unbound on detaching.
        /// </summary>
        MouseThumb _mouseThumb = new MouseThumb();

        public DiagramPaintingAdorner()
        {
            DefaultStyleKey = typeof(DiagramPaintingAdorner);

            _mouseThumb.DragStarted += mouseThumb_DragStarted;
            _mouseThumb.DragDelta += mouseThumb_DragDelta;
            _mouseThumb.DragCompleted += mouseThumb_DragCompleted;
        }

        protected override void OnAttached()
        {
            _mouseThumb.Bind(this);
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            _mouseThumb.Unbind();
            base.OnDetaching();
        }


        public override void OnApplyTemplate()
        {
            BindXamlElement();
            base.OnApplyTemplate();
        }

        void BindXamlElement()
        {
            // Stays null when the template has no Canvas part, and every drag handler then does
            // nothing.
            _canvas = GetTemplateChild(CanvasPart) as Canvas;
        }

        void mouseThumb_DragStarted(object sender, MouseThumbEventArgs e)
        {
            if (_canvas != null && _canvas.Children != null)
            {
                Point point = e.GetPosition(this);

                // A fresh collection per stroke, so the one given to the previous node is not
                // altered.
                _points = new PointCollection();
                _points.Add(point);

                _previousPoint = point;
            }
        }

        void mouseThumb_DragDelta(object sender, MouseThumbEventArgs e)
        {
            if (_canvas != null && _canvas.Children != null)
            {
                Point point = e.GetPosition(this);

                // Each delta adds one short line, so the preview is a chain of lines that together
                // trace the pointer path.
                var line = new Line();
                line.X1 = point.X;
                line.Y1 = point.Y;
                line.X2 = _previousPoint.X;
                line.Y2 = _previousPoint.Y;

                line.Stroke = BorderBrush;
                line.StrokeStartLineCap = PenLineCap.Round;
                line.StrokeEndLineCap = PenLineCap.Round;
                // Only the left side of the border thickness sets the pen width.
                line.StrokeThickness = BorderThickness.Left;

                _canvas.Children.Add(line);
                _points.Add(point);

                _previousPoint = point;
            }
        }

        void mouseThumb_DragCompleted(object sender, MouseThumbEventArgs e)
        {
            if (_canvas != null && _canvas.Children != null)
            {
                // The preview lines are removed whether or not a node is created.
                _canvas.Children.Clear();

                if (_points.Count > 0)
                {
                    IEnumerable<double> xValues = _points.Select(x => x.X);
                    IEnumerable<double> yValues = _points.Select(x => x.Y);

                    double minX = xValues.Min();
                    double maxX = xValues.Max();
                    // The extra 2 leaves one unit of margin on each side; for points (10,10),
                    // (20,15), (14,30) the width is 12 and the height 22.
                    double width = 2 + maxX - minX;

                    double minY = yValues.Min();
                    double maxY = yValues.Max();
                    double height = 2 + maxY - minY;

                    // Strokes whose width plus height is 20 or less are discarded, so a click
                    // without movement gives 2 + 2 = 4 and makes nothing; the example above gives
                    // 34 and makes a node.
                    if (width + height > 20)
                    {
                        // Offset good coordinates
                        for (int i = 0; i < _points.Count; i++)
                        {
                            // Point is a struct, so the copy is shifted and written back; the
                            // example's points become (0,0), (10,5), (4,20).
                            Point point = _points[i];

                            point.X -= minX;
                            point.Y -= minY;

                            _points[i] = point;
                        }

                        PaintedNode newShape = null;

                        if (NodeFactory != null)
                        {
                            newShape = NodeFactory();
                        }

                        if (newShape == null)
                        {
                            newShape = new PaintedNode();

                            // Default Adorner/Behavior to make it work
                            Interactions.GetAdorners(newShape).Add(new NodeBaseRotationAdorner());
                            Interactions.GetBehaviors(newShape).Add(new ShapeSelectionBehavior());
                            Interactions.GetBehaviors(newShape).Add(new ShapeBaseMovementBehavior());
                        }

                        // Binding
                        newShape.Background = BorderBrush;
                        newShape.BorderThickness = BorderThickness;

                        // Sizing
                        newShape.Position = new Point(minX - 1, minY - 1);
                        // The position sits one unit up and left of the bounding box, (9,9) in the
                        // example, matching the margin counted into the width and height.
                        newShape.Width = width;
                        newShape.Height = height;

                        // Points
                        newShape.Points = _points;

                        // Notification
                        OnShapeCreated(new ShapeEventArgs<PaintedNode>(newShape));

                        // Transaction/Add
                        AssociatedObject.StateTracker.StartTransaction("Add painted node");
                        // ShapeCreated handlers have already seen the node; adding it runs between
                        // StartTransaction and CommitTransaction on the diagram's state tracker.
                        AssociatedObject.AddShape(newShape);
                        AssociatedObject.StateTracker.CommitTransaction();
                    }
                }
            }
        }
    }
}

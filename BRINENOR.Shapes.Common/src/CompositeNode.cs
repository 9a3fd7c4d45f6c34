/*
 * Groups a set of child shapes into one node whose size and placement come from the children, and
 * whose later moves are passed down to them. Children are added once through Fill into a private
 * collection; Shapes exposes it read-only, and Nodes and Connections filter it by type. Position
 * and rotation start as NaN. The first measure pass sizes the node to the combined child bounds,
 * takes its top-left as the position when no valid transformation is set, and replays any
 * transformation saved before that pass. After that pass, each Transformed change is forwarded to
 * the children, and visibility is pushed down to all of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BRINENOR.Shapes.Common;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Utils;
using BRINENOR.Utils.Mathematics;

namespace BRINENOR.Shapes.Common
{
    /// <summary>Represents the composition of various shapes (composite pattern).</summary>
    public class CompositeNode : NodeBase, ICompositeNode
    {
        /// <summary>Initial transformation update.</summary>
        private Transformation? _initialTransformationUpdate;

        /// <summary>Indicates whether this shape was measured at the first time.</summary>
        private bool _isInitialMeasured;

        /// <summary>Shapes collection.</summary>
        private ReadOnlyObservableCollection<IShape> _shapesCollection;

        #region ICompositeNode Members

        /// <summary>Gets the collection of connections.</summary>
        public IEnumerable<IConnection> Connections
        {
            // Filters on each enumeration, so the result always reflects the current children
            // rather than a snapshot.
            get { return Shapes.OfType<IConnection>(); }
        }

        /// <summary>Gets the collection of nodes.</summary>
        public IEnumerable<INode> Nodes
        {
            get { return Shapes.OfType<INode>(); }
        }

        /// <summary>Gets the collection of shapes.</summary>
        public ReadOnlyObservableCollection<IShape> Shapes
        {
            get
            {
                Contract.Ensures(Contract.Result<ReadOnlyObservableCollection<IShape>>() != null);

                // The wrapper is created on first access and then reused; it is a live view over
                // _shapes, so items added later by Fill show up without a new wrapper.
                if (_shapesCollection == null)
                    _shapesCollection = new ReadOnlyObservableCollection<IShape>(_shapes);
                return _shapesCollection;
            }
        }

        /// <summary>
        /// Only Fill adds to this collection; outside code sees it only through the read-only
        /// Shapes wrapper.
        /// </summary>
        private readonly ShapeCollection _shapes = new ShapeCollection();
        #endregion

        /// <summary>Initializes a new instance of the <see cref="CompositeNode"/> class.</summary>
        public CompositeNode()
            : base(TransformationLockings.Resize | TransformationLockings.Flip)
        {
            DefaultStyleKey = typeof(CompositeNode);

            // Position and rotation start as NaN rather than zero, so the node carries no usable
            // placement until MeasureOverride fills it from the child bounds when
            // HasValidTransformation is false.
            Position = new Point(double.NaN, double.NaN);
            Rotation = double.NaN;
            // Loading forces a fresh measure, so size and position are derived from the children
            // once the node is in the tree.
            Loaded += CompositeNode_Loaded;
        }

        private void CompositeNode_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateMeasure();
        }

        /// <summary>When overridden in a derived class, is invoked whenever application code or
        ///             internal processes (such as a rebuilding layout pass) call <see
        ///             cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms,
        ///             this means the method is called just before a UI element displays in an
        ///             application. For more information, see Remarks.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            InvalidateMeasure();
        }

        /// <summary>Fills the composite node with the specified <paramref name="shapes" />.</summary>
        /// <param name="shapes">The shapes that compose the Node composition.</param>
        public void Fill(IEnumerable<IShape> shapes)
        {
            Contract.Requires<ArgumentNullException>(shapes != null);
            // Blocks a second fill. An empty first call leaves Count at zero, so Fill can then
            // still be called again.
            if (Shapes.Count > 0)
                throw new InvalidOperationException("This method has been called before.");

            _shapes.AddRange(shapes);
        }

        /// <summary>Raises the <see cref="NodeBase.Transformed" /> event.</summary>
        /// <param name="e">Event's data.</param>
        protected override void OnTransformed(ValueChangedEventArgs<INode, Transformation> e)
        {
            // Until the first measure, the children are not yet aligned with the node. So only the
            // first valid transformation is saved, as a snapshot of this node with its Width and
            // Height, for MeasureOverride to replay; later ones before that pass are not saved.
            // Once measured, the children are moved using the old value from the event.
            if (_isInitialMeasured)
                //Transform shapes
                CompositeTransformer.TransformShapes(this, e.OldValue);
            else if (HasValidTransformation && !_initialTransformationUpdate.HasValue)
                //Save this transformation
                _initialTransformationUpdate = new Transformation(this, Width, Height);

            base.OnTransformed(e);
        }

        #region Measure Override

        /// <summary>Called to remeasure a control.</summary>
        /// <param name="availableSize">The maximum size that the method can return.</param>
        protected override Size MeasureOverride(Size availableSize)
        {
            // The children's bounds are combined by UnionAll. For a result of (10,5,40,25), a node
            // with no valid transformation takes Position (10,5) and rotation 0, and it measures
            // 40 by 25.
            Rect bounds = Shapes.Select(x => x.Bounds).ToList().UnionAll();
            // With a negative width or height, layout falls back to the base measure and
            // _isInitialMeasured stays false. Transformations are then still saved instead of
            // forwarded.
            if (bounds.Width >= 0 && bounds.Height >= 0)
            {
                if (!HasValidTransformation)
                {
                    Position = new Point(bounds.X, bounds.Y);
                    Rotation = 0;
                }

                // Replays the transformation saved in OnTransformed: rotations first, then
                // positions. The saved value is cleared afterwards, so the replay happens once.
                if (_initialTransformationUpdate.HasValue)
                {
                    CompositeTransformer.UpdateRotations(this, _initialTransformationUpdate.Value.Rotation);
                    CompositeTransformer.UpdatePositions(this, _initialTransformationUpdate.Value.Position);
                    _initialTransformationUpdate = null;
                }
                // From here on, OnTransformed forwards changes to the children instead of saving
                // them.
                _isInitialMeasured = true;
                return new Size(bounds.Width, bounds.Height);
            }
            return base.MeasureOverride(availableSize);
        }

        #endregion

        /// <summary>Raises the event.</summary>
        /// <param name="e">Event's data.</param>
        protected override void OnVisibilityChanged(ValueChangedEventArgs<IShape, Visibility> e)
        {
            // Copies this node's current visibility onto every child, overwriting whatever each
            // child had before.
            Shapes.Foreach(x => x.Visibility = Visibility);
            base.OnVisibilityChanged(e);
        }

        #region IShape Members

        /// <summary>
        /// These explicit interface members only forward to the inherited control members of the
        /// same name, so reading or setting through the interface acts on the control itself.
        /// </summary>
        double INode.ActualWidth
        {
            get { return ActualWidth; }
        }

        double INode.ActualHeight
        {
            get { return ActualHeight; }
        }

        double INode.Width
        {
            get { return Width; }
            set { Width = value; }
        }

        double INode.Height
        {
            get { return Height; }
            set { Height = value; }
        }

        Brush IShape.Background
        {
            get { return Background; }
            set { Background = value; }
        }

        Brush IShape.BorderBrush
        {
            get { return BorderBrush; }
            set { BorderBrush = value; }
        }

        Thickness IShape.BorderThickness
        {
            get { return BorderThickness; }
            set { BorderThickness = value; }
        }

        Brush IShape.Foreground
        {
            get { return Foreground; }
            set { Foreground = value; }
        }

        FontFamily IShape.FontFamily
        {
            get { return FontFamily; }
            set { FontFamily = value; }
        }

        double IShape.FontSize
        {
            get { return FontSize; }
            set { FontSize = value; }
        }

        FontStretch IShape.FontStretch
        {
            get { return FontStretch; }
            set { FontStretch = value; }
        }

        FontStyle IShape.FontStyle
        {
            get { return FontStyle; }
            set { FontStyle = value; }
        }

        FontWeight IShape.FontWeight
        {
            get { return FontWeight; }
            set { FontWeight = value; }
        }

        bool IShape.IsEnabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        Visibility IShape.Visibility
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        string IShape.Name
        {
            get { return Name; }
            set { Name = value; }
        }

        event DependencyPropertyChangedEventHandler IShape.IsEnabledChanged
        {
            add { IsEnabledChanged += value; }
            remove { IsEnabledChanged -= value; }
        }

        event RoutedEventHandler IShape.Loaded
        {
            add { Loaded += value; }
            remove { Loaded -= value; }
        }

        event RoutedEventHandler IShape.Unloaded
        {
            add { Unloaded += value; }
            remove { Unloaded -= value; }
        }

        #endregion
    }
}

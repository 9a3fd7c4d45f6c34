namespace BRINENOR.Shapes.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel.Composition;
    using System.Diagnostics.Contracts;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using BRINENOR.Shapes.Common.Connections;
    using BRINENOR.Utils;
    using BRINENOR.Utils.Mathematics;
    using BRINENOR.Utils.Windows;

    /// <summary>
    /// The base implementation of <see cref="INode"/>.
    /// </summary>
    public abstract class NodeBase : ShapeBase, INode
    {
        /// <summary>
        /// The transform instance that allows manipulation of the object.
        /// </summary>
        private readonly CompositeTransform _transform = new CompositeTransform();

        /// <summary>
        /// Indicates the transformation operations that are not allowed on this instance.
        /// </summary>
        private TransformationLockings _transformationLockings;

        /// <summary>
        /// Indicates whether or not the template has been applied.
        /// </summary>
        private bool _isTemplateApplied;

        /// <summary>
        /// Indicates whether or not the layout has been updated.
        /// </summary>
        private bool _isLayoutUpdated;

        /// <summary>
        /// Indicates whether the node has been resized before.
        /// </summary>
        private bool _isResized;

        /// <summary>
        /// Raised when a transformation operation has been performed.
        /// </summary>
        /// <seealso cref="INode.Transformed"/>
        public event EventHandler<ValueChangedEventArgs<INode, Transformation>> Transformed;

        /// <summary>
        /// Allows derived classes to provide their own handling when a transformation operation is performed.
        /// </summary>
        /// <param name="e">Provides information about the event.</param>
        protected virtual void OnTransformed(ValueChangedEventArgs<INode, Transformation> e)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot leave a null delegate to invoke.
            EventHandler<ValueChangedEventArgs<INode, Transformation>> handler = this.Transformed;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Event is triggered when the connectors for the node has been loaded.
        /// </summary>
        /// <seealso cref="INode.ConnectorsLoaded"/>
        public event EventHandler ConnectorsLoaded;

        /// <summary>
        /// Allows derived classes to provide their own handling when connectors for this node are loaded.
        /// </summary>
        /// <param name="e">Provides information about the event.</param>
        protected virtual void OnConnectorsLoaded(EventArgs e)
        {
            // Copied to a local for the same reason as in OnTransformed.
            EventHandler handler = this.ConnectorsLoaded;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Event raised when the <see cref="INode.Connectors"/> collection has changed.
        /// </summary>
        /// <seealso cref="INode.ConnectorsChanged"/>
        public event NotifyCollectionChangedEventHandler ConnectorsChanged;

        /// <summary>
        /// Allows derived classes to provide their own handling when <see cref="INode.Connectors"/> has changed.
        /// </summary>
        /// <param name="e">Provides information about the event.</param>
        protected virtual void OnConnectorsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Copied to a local for the same reason as in OnTransformed.
            NotifyCollectionChangedEventHandler handler = this.ConnectorsChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #region implementing INode

        /// <summary>
        /// Gets a value indicating whether this instance has a valid transformation.
        /// </summary>
        /// <value><c>true</c> if this instance has a valid transformation, otherwise <c>false</c>.</value>
        /// <seealso cref="INode.HasValidTransformation"/>
        public bool HasValidTransformation
        {
            get
            {
                // A NaN rotation or position coordinate makes the whole transformation invalid.
                // Using &= keeps all three checks in one flag.
                bool flag = this.Rotation.IsNumber();
                flag &= this.Position.X.IsNumber();
                flag &= this.Position.Y.IsNumber();

                return flag;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the size of this instance is valid.
        /// </summary>
        /// <value><c>true</c> if the size of this instance is valid, otherwise <c>false</c>.</value>
        /// <seealso cref="INode.HasValidSize"/>
        public bool HasValidSize
        {
            get
            {
                // Width and Height are NaN until an explicit size is set, so an auto-sized node
                // reports false here.
                return this.Width.IsNumber() && this.Height.IsNumber();
            }
        }

        /// <summary>
        /// Gets a value indicating whether flipping is allowed.
        /// </summary>
        /// <value><c>true</c> if flipping is allowed, otherwise <c>false</c>.</value>
        /// <seealso cref="INode.CanFlip"/>
        public bool CanFlip
        {
            // The lockings are bit flags. Flipping is allowed only while the Flip bit is clear.
            get { return (_transformationLockings & TransformationLockings.Flip) == 0; }
        }

        /// <summary>
        /// Gets a value indicating whether resizing is allowed.
        /// </summary>
        /// <value><c>true</c> if resizing is allowed, otherwise <c>false</c>.</value>
        /// <seealso cref="INode.CanResize"/>
        public bool CanResize
        {
            // Resizing is allowed only while the Resize bit is clear.
            get { return (_transformationLockings & TransformationLockings.Resize) == 0; }
        }

        /// <summary>
        /// Gets the bounding box of the node.
        /// </summary>
        /// <value>A <see cref="Rect"/> instance that represent the bounding box.</value>
        /// <seealso cref="INode.Bounds"/>
        public override Rect Bounds
        {
            get
            {
                // Position is the top-left corner of the unrotated box. The result is the box that
                // encloses that rectangle after rotating it by Rotation degrees.
                Rect box = new Rect(this.Position, this.RenderSize);
                return box.RotateBoundingBox(this.Rotation);
            }
        }

        /// <summary>
        /// The list of connectors.
        /// </summary>
        private readonly ObservableCollection<IConnector> _connectorsList = new ObservableCollection<IConnector>();

        /// <summary>
        /// The read-only collection of connectors.
        /// </summary>
        private ConnectorCollection _connectors;

        /// <summary>
        /// Gets the <see cref="IConnector"/> instances of this instance.
        /// </summary>
        /// <value>If this instance is connectable, the <see cref="IConnector"/> instances are returned, otherwise <c>null</c>.</value>
        /// <seealso cref="INode.Connectors"/>
        public ConnectorCollection Connectors
        {
            get
            {
                // The wrapper is created once and views the same list, so connectors added later
                // appear through it.
                if (_connectors == null)
                {
                    _connectors = new ConnectorCollection(_connectorsList);
                }

                return _connectors;
            }
        }

        /// <summary>
        /// Gets a value indicating if all connectors have been loaded for this instance.
        /// </summary>
        /// <value><c>true</c> if all connectors have been loaded for this instance, otherwise <c>false</c>.</value>
        /// <seealso cref="INode.IsConnectorsLoaded"/>
        public bool IsConnectorsLoaded { get; set; }

        /// <summary>
        /// Gets the parent of this instance.
        /// </summary>
        /// <value>If the node is loaded and has a parent node, the parent instance is returned, otherwise <c>null</c>.</value>
        /// <seealso cref="INode.ParentNode"/>
        public INode ParentNode { get; private set; }

        #endregion

        /// <summary>
        /// Indentifies the <see cref="ConnectionStyle"/> dependency proerty.
        /// </summary>
        public static readonly DependencyProperty ConnectionStyleProperty =
            DependencyProperty.Register("ConnectionStyle", typeof(Style), typeof(NodeBase), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the <see cref="Style"/> of the <see cref="ConnectionBase"/>s and <see cref="IConnector"/>s of this instance.
        /// </summary>
        /// <value>A <see cref="Style"/> instance that specifies the value, which must be <c>null</c>
        /// or be a <see cref="Style"/> for a <see cref="ConnectionBase"/> or an <see cref="IConnector"/> instance.
        /// The default value is <c>null</c>.</value>
        public Style ConnectionStyle
        {
            get { return this.GetValue(ConnectionStyleProperty) as Style; }
            set { this.SetValue(ConnectionStyleProperty, value); }
        }

        /// <summary>
        /// Indentifies the <see cref="IsConnectable"/> dependency proerty.
        /// </summary>
        public static readonly DependencyProperty IsConnectableProperty =
            DependencyProperty.Register(
                "IsConnectable", 
                typeof(bool),
                typeof(NodeBase),
                new PropertyMetadata(true, OnIsConnectableChanged));

        /// <summary>
        /// Gets or sets whether the node is allowed to have node connections.
        /// </summary>
        /// <value><c>true</c> if the node is connectable, otherwise <c>false</c>. The default value is <c>true</c>.</value>
        public bool IsConnectable
        {
            [ContractVerification(false)]
            get { return (bool)this.GetValue(IsConnectableProperty); }
            set { this.SetValue(IsConnectableProperty, value); }
        }

        /// <summary>
        /// Handles changes to the <see cref="IsConnectable"/> property.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnIsConnectableChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NodeBase node = o as NodeBase;

            if (node != null)
            {
                // Toggling IsConnectable only changes connector visibility. Connectors stay in the
                // collection either way.
                if (node.IsConnectable)
                {
                    node.UpdateConnectorsVisibility(Visibility.Visible);
                }
                else
                {
                    node.UpdateConnectorsVisibility(Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// Indentifies the <see cref="IsFlippedAtXAxis"/> dependency proerty.
        /// </summary>
        public static readonly DependencyProperty IsFlippedAtXAxisProperty =
            DependencyProperty.Register(
                "IsFlippedAtXAxis", 
                typeof(bool),
                typeof(NodeBase),
                new PropertyMetadata(false, OnIsFlippedAtXAxisChanged));

        /// <summary>
        /// Gets or sets a value whether this node should be flipped at X axis.
        /// </summary>
        /// <value><c>true</c> if this node should be flipped, otherwise <c>false</c>. The default value is <c>false</c>.</value>
        public bool IsFlippedAtXAxis
        {
            [ContractVerification(false)]
            get { return (bool)this.GetValue(IsFlippedAtXAxisProperty); }
            set { this.SetValue(IsFlippedAtXAxisProperty, value); }
        }

        /// <summary>
        /// Handles changes to the <see cref="IsFlippedAtXAxis"/> property.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        [ContractVerification(false)]
        private static void OnIsFlippedAtXAxisChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NodeBase node = o as NodeBase;

            if (node != null)
            {
                node.OnIsFlippedAtXAxisChanged((bool)e.OldValue);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="IsFlippedAtXAxis"/> property.
        /// </summary>
        /// <param name="oldFlippedX">The old value for the <see cref="IsFlippedAtXAxis"/> property.</param>
        private void OnIsFlippedAtXAxisChanged(bool oldFlippedX)
        {
            // Setting IsFlippedAtXAxis on a node with the Flip locking throws from inside the
            // property change.
            if (!this.CanFlip)
            {
                throw new NotSupportedException("Flipping is not allowed.");
            }

            // Flipping at the X axis mirrors vertically, hence ScaleY. A scale of -1 mirrors
            // around the render origin, which the constructor sets to the centre.
            double scaleY = this.IsFlippedAtXAxis ? -1 : 1;

            _transform.ScaleY = scaleY;
            // The event carries the previous X flip and the current Y flip, matching the argument
            // order used for the Y-axis change.
            Transformation transformation = new Transformation(this, this.ActualWidth, this.ActualHeight, oldFlippedX, this.IsFlippedAtYAxis);
            this.OnTransformed(new ValueChangedEventArgs<INode, Transformation>(this, transformation));
        }

        /// <summary>
        /// Indentifies the <see cref="IsFlippedAtYAxis"/> dependency proerty.
        /// </summary>
        public static readonly DependencyProperty IsFlippedAtYAxisProperty =
            DependencyProperty.Register(
                "IsFlippedAtYAxis", 
                typeof(bool),
                typeof(NodeBase),
                new PropertyMetadata(false, OnIsFlippedAtYAxisChanged));

        /// <summary>
        /// Gets or sets a value whether this node should be flipped at Y axis.
        /// </summary>
        /// <value><c>true</c> if this node should be flipped, otherwise <c>false</c>. The default value is <c>false</c>.</value>
        public bool IsFlippedAtYAxis
        {
            [ContractVerification(false)]
            get { return (bool)this.GetValue(IsFlippedAtYAxisProperty); }
            set { this.SetValue(IsFlippedAtYAxisProperty, value); }
        }

        /// <summary>
        /// Handles changes to the <see cref="IsFlippedAtYAxis"/> property.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        [ContractVerification(false)]
        private static void OnIsFlippedAtYAxisChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NodeBase node = o as NodeBase;

            if (node != null)
            {
                node.OnIsFlippedAtYAxisChanged((bool)e.OldValue);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="IsFlippedAtYAxis"/> property.
        /// </summary>
        /// <param name="oldFlippedY">The old value for the <see cref="IsFlippedAtYAxis"/> property.</param>
        private void OnIsFlippedAtYAxisChanged(bool oldFlippedY)
        {
            if (!this.CanFlip)
            {
                throw new NotSupportedException("Flipping is not allowed.");
            }

            // Flipping at the Y axis mirrors horizontally, hence ScaleX.
            double scaleX = this.IsFlippedAtYAxis ? -1 : 1;

            _transform.ScaleX = scaleX;
            // The current X flip and the previous Y flip are passed here, matching the argument
            // order used for the X-axis change.
            Transformation transformation = new Transformation(this, this.ActualWidth, this.ActualHeight, this.IsFlippedAtXAxis, oldFlippedY);
            this.OnTransformed(new ValueChangedEventArgs<INode, Transformation>(this, transformation));
        }

        /// <summary>
        /// Indentifies the <see cref="Rotation"/> dependency proerty.
        /// </summary>
        public static readonly DependencyProperty RotationProperty =
            DependencyProperty.Register("Rotation", typeof(double), typeof(NodeBase), new PropertyMetadata(0.0, OnRotationChanged));

        /// <summary>
        /// Gets or sets the rotation angle of this instance.
        /// </summary>
        /// <value>
        /// The rotation angle in degrees. The default value is 0.0.
        /// </value>
        public double Rotation
        {
            [ContractVerification(false)]
            get { return (double)this.GetValue(RotationProperty); }
            set { this.SetValue(RotationProperty, value); }
        }

        /// <summary>
        /// Handles changes to the <see cref="Rotation"/> property.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        [ContractVerification(false)]
        private static void OnRotationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NodeBase node = o as NodeBase;

            if (node != null)
            {
                node.OnRotationChanged((double)e.OldValue);
            }
        }

        /// <summary>
        /// Allows integrated classes to respond to change of the <see cref="Rotation"/> property.
        /// </summary>
        /// <param name="oldRotation">The old value.</param>
        protected virtual void OnRotationChanged(double oldRotation)
        {
            // The angle is applied in degrees around the centre of the node.
            _transform.Rotation = this.Rotation;

            Transformation transformation = new Transformation(this, this.ActualWidth, this.ActualHeight, oldRotation);
            this.OnTransformed(new ValueChangedEventArgs<INode, Transformation>(this, transformation));
        }

        /// <summary>
        /// Indentifies the <see cref="Position"/> dependency proerty.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Point), typeof(NodeBase), new PropertyMetadata(new Point(0, 0), OnPositionChanged));

        /// <summary>
        /// Gets or sets the position of this instance.
        /// </summary>
        /// <value>
        /// The position of the node. The default value is (0, 0).
        /// </value>
        public Point Position
        {
            [ContractVerification(false)]
            get { return (Point)this.GetValue(PositionProperty); }
            set { this.SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Handles changes to the <see cref="Position"/> property.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        [ContractVerification(false)]
        private static void OnPositionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NodeBase node = o as NodeBase;

            if (node != null)
            {
                node.OnPositionChanged((Point)e.OldValue);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="Position"/> property.
        /// </summary>
        /// <param name="oldPosition">The old value.</param>
        private void OnPositionChanged(Point oldPosition)
        {
            // Position is applied as a translation of the render transform, not as layout
            // placement.
            _transform.TranslateX = this.Position.X;
            _transform.TranslateY = this.Position.Y;

            Transformation transformation = new Transformation(this, this.ActualWidth, this.ActualHeight, oldPosition);

            // raise events
            this.OnTransformed(new ValueChangedEventArgs<INode, Transformation>(this, transformation));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeBase"/> class.
        /// </summary>
        protected NodeBase()
            : this(TransformationLockings.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeBase"/> class.
        /// </summary>
        /// <param name="transformationLocking">Indicates the transformation operations that are not allowed.</param>
        protected NodeBase(TransformationLockings transformationLocking)
        {
            // layout event registration
            this.LayoutUpdated += this.NodeBase_LayoutUpdated;

            // transform
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            // One composite transform carries translation, rotation and flip. With the origin at
            // (0.5, 0.5), rotation and flips pivot on the node's centre.
            this.RenderTransform = _transform;

            // size
            this.SizeChanged += this.NodeBase_SizeChanged;

            // locking
            _transformationLockings = transformationLocking;
        }

        /// <summary>
        /// Occurs when a node is resized.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="SizeChangedEventArgs"/> that contains the event data.</param>
        /// <exception cref="InvalidOperationException">If a resize operation is not allowed for this node.</exception>
        private void NodeBase_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The first SizeChanged comes from the initial layout. It is skipped, and the flag is
            // set at the end of this method.
            if (_isResized)
            {
                // at load time width and height are NaN
                bool isWidthNumber = this.Width.IsNumber();
                bool isHeightNumber = this.Height.IsNumber();

                if (this.CanResize)
                {
                    // Only an explicit size on both axes raises Transformed. Size changes from
                    // automatic layout are not reported.
                    if (isWidthNumber && isHeightNumber)
                    {
                        //// a definite size is set so raise Transformed event
                        Transformation transformation = new Transformation(
                            this, e.PreviousSize.Width, e.PreviousSize.Height);

                        this.OnTransformed(new ValueChangedEventArgs<INode, Transformation>(this, transformation));
                    }
                }
                else
                {
                    // A node with the Resize locking throws as soon as either dimension has been
                    // set explicitly after its first layout.
                    if (isWidthNumber || isHeightNumber)
                    {
                        throw new InvalidOperationException("A composite node cannot be resized once it has been created.");
                    }
                }
            }

            _isResized = true;
        }

        /// <summary>
        /// Invoked when the node has been loaded.
        /// </summary>
        protected override void OnLoaded()
        {
            // The parent is looked up on load. Its Transformed events are re-raised as this node's
            // own, so anything tracking this node, such as its connectors, follows when the parent
            // moves.
            this.ParentNode = this.FindParent<INode>();

            if (this.ParentNode != null)
            {
                this.ParentNode.Transformed += this.parentNode_Transformed;
            }

            base.OnLoaded();
        }

        /// <summary>
        /// Invoked when the <see cref="E:System.Windows.FrameworkElement.Unloaded"/> event occurs.
        /// </summary>
        protected override void OnUnloaded()
        {
            if (this.ParentNode != null)
            {
                // Unsubscribing on unload stops the parent from keeping this node alive and from
                // driving it while it is detached.
                this.ParentNode.Transformed -= this.parentNode_Transformed;
            }

            base.OnUnloaded();
        }

        /// <summary>
        /// Occurs when a parent node is transformed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/>that contains the event data.</param>
        private void parentNode_Transformed(object sender, ValueChangedEventArgs<INode, Transformation> e)
        {
            // This Transformation carries only the current size and no old values, because this
            // node's own properties did not change.
            Transformation transformation = new Transformation(this, this.ActualWidth, this.ActualHeight);

            this.OnTransformed(new ValueChangedEventArgs<INode, Transformation>(this, transformation));
        }

        /// <summary>
        /// Moves the node to the specified location.
        /// </summary>
        /// <param name="position">The new location.</param>
        /// <exception cref="InvalidOperationException">If the instance is locked.</exception>
        /// <seealso cref="INode.Position"/>
        public override void Move(Point position)
        {
            // The Position setter triggers the change callback, which updates the transform and
            // raises Transformed.
            this.Position = position;
        }

        /// <summary>
        /// Moves the node to the specified location.
        /// </summary>
        /// <param name="offset">The offset in x and y direction.</param>
        /// <exception cref="InvalidOperationException">If the instance is locked.</exception>
        /// <seealso cref="INode.Position"/>
        public override void MoveBy(Point offset)
        {
            // The move is relative. For example, a position of (10, 20) moved by (5, -5) becomes
            // (15, 15).
            this.Position = this.Position.Add(offset);
        }

        /// <summary>
        /// Rotates the node by the specified value.
        /// </summary>
        /// <param name="offset">The offset to rotate by.</param>
        /// <exception cref="InvalidOperationException">If the instance is locked.</exception>
        /// <seealso cref="INode.Rotation"/>
        public override void Rotate(double offset)
        {
            // The angle is not normalised. For example, 350 rotated by 20 gives 370, not 10.
            this.Rotation += offset;
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) 
        /// call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just 
        /// before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Connectors need both the template and a completed layout. Whichever of the two
            // arrives last triggers their creation.
            _isTemplateApplied = true;
            this.CreateConnectorsInternal();

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Called when [layout updated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void NodeBase_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass. The handler is removed once the connectors
            // have been created.
            _isLayoutUpdated = true;
            this.CreateConnectorsInternal();
        }

        /// <summary>
        /// Creates the connectors if all conditions are met.
        /// </summary>
        private void CreateConnectorsInternal()
        {
            // may get multiple events, but "IsConnectorsLoaded" ensures that this code is execute only once
            if (_isTemplateApplied && _isLayoutUpdated && !this.IsConnectorsLoaded)
            {
                // The connectors are created before the CollectionChanged subscription, so the
                // initial adds do not raise ConnectorsChanged.
                this.CreateConnectors();
                _connectorsList.CollectionChanged += this.connectorsList_CollectionChanged;

                // The handler is removed here so later layout passes no longer reach this method.
                this.LayoutUpdated -= this.NodeBase_LayoutUpdated;
                this.UpdateConnectors();
                // The flag is set before ConnectorsLoaded is raised, so handlers already see
                // IsConnectorsLoaded as true.
                this.IsConnectorsLoaded = true;
                this.OnConnectorsLoaded(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates the connectors based on their current configuration.
        /// </summary>
        private void UpdateConnectors()
        {
            // Connectors created while the node is not connectable start out collapsed.
            if (!this.IsConnectable)
            {
                this.UpdateConnectorsVisibility(Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Occurs when connectors changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="NotifyCollectionChangedEventArgs"/> that contains the event data.</param>
        private void connectorsList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnConnectorsChanged(e);
        }

        /// <summary>
        /// Creates the connectors.
        /// </summary>
        protected virtual void CreateConnectors()
        {
            // Every IConnector found among the child objects is initialised with this node as its
            // owner. Null entries are skipped.
            IList<IConnector> connectors = this.GetChildObjects<IConnector>(typeof(ShapeBase));

            foreach (var connector in connectors)
            {
                if (connector != null)
                {
                    connector.Initialize(this);
                    _connectorsList.Add(connector);
                }
            }
        }

        /// <summary>
        /// Updates the connectors visibility.
        /// </summary>
        /// <param name="visibility">The visibility.</param>
        private void UpdateConnectorsVisibility(Visibility visibility)
        {
            foreach (IConnector connector in this.Connectors)
            {
                if (connector != null)
                {
                    connector.Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// Clones the shape.
        /// </summary>
        /// <returns>The clone of the instance.</returns>
        public override IShape Clone()
        {
            IShape clone = base.Clone();
            NodeBase nodeClone = clone as NodeBase;

            if (nodeClone != null)
            {
                // The clone receives size, position, rotation and IsConnectable. Flip state and
                // transformation lockings keep the clone's own values.
                nodeClone.Width = this.Width;
                nodeClone.Height = this.Height;
                nodeClone.Position = this.Position;
                nodeClone.Rotation = this.Rotation;
                nodeClone.IsConnectable = this.IsConnectable;
            }

            return clone;
        }

        #region explicit interface implemenation

        #region INodeShape

        /// <summary>
        /// Gets the actual width of this instance.
        /// </summary>
        /// <value>The actual width.</value>
        /// <seealso cref="FrameworkElement.ActualWidth"/>
        double INode.ActualWidth
        {
            get { return this.ActualWidth; }
        }

        /// <summary>
        /// Gets the actual hight of this instance.
        /// </summary>
        /// <value>The actual height.</value>
        /// <seealso cref="FrameworkElement.ActualHeight"/>
        double INode.ActualHeight
        {
            get { return this.ActualHeight; }
        }

        /// <summary>
        /// Gets or sets the width of this instance.
        /// </summary>
        /// <value>The numeric value of this instance's width or Empty.</value>
        /// <seealso cref="FrameworkElement.Width"/>
        double INode.Width
        {
            get { return this.Width; }
            set { this.Width = value; }
        }

        /// <summary>
        /// Gets or sets the height of this instance.
        /// </summary>
        /// <value>The numeric value of this instance's height or Empty.</value>
        /// <seealso cref="FrameworkElement.Height"/>
        double INode.Height
        {
            get { return this.Height; }
            set { this.Height = value; }
        }

        #endregion

        /// <summary>
        /// Gets or sets a brush that describes the background of a control.
        /// </summary>
        /// <value>
        /// A brush that specifies the background of the node. The default value is <c>null</c>.
        /// </value>
        /// <seealso cref="IShape.Background"/>
        Brush IShape.Background
        {
            get { return this.Background; }
            set { this.Background = value; }
        }

        /// <summary>
        /// Gets or sets a brush that describes the border fill of a control.
        /// </summary>
        /// <value>A brush that specifies the border fill of the node.</value>
        /// <seealso cref="IShape.BorderBrush"/>
        Brush IShape.BorderBrush
        {
            get { return this.BorderBrush; }
            set { this.BorderBrush = value; }
        }

        /// <summary>
        /// Gets or sets the border thickness of a control.
        /// </summary>
        /// <value>A <see cref="Thickness"/> that describes the border thickness of the node. The default value is an emtpy <see cref="Thickness"/> structure.</value>
        /// <seealso cref="IShape.BorderThickness"/>
        Thickness IShape.BorderThickness
        {
            get { return this.BorderThickness; }
            set { this.BorderThickness = value; }
        }

        /// <summary>
        /// Gets or sets a brush that describes the foreground color of the text within.
        /// </summary>
        /// <value>The brush used to render the foreground of the node. The default value is <c>null</c>.</value>
        /// <seealso cref="IShape.Foreground"/>
        Brush IShape.Foreground
        {
            get { return this.Foreground; }
            set { this.Foreground = value; }
        }

        /// <summary>
        /// Gets or sets the font used to display the text within the node.
        /// </summary>
        /// <value>The font family of the node.</value>
        /// <seealso cref="IShape.FontFamily"/>
        FontFamily IShape.FontFamily
        {
            get { return this.FontFamily; }
            set { this.FontFamily = value; }
        }

        /// <summary>
        /// Gets or sets the font size of the text within the node.
        /// </summary>
        /// <value>The size, in points, of the node's text.</value>
        /// <seealso cref="IShape.FontSize"/>
        double IShape.FontSize
        {
            get { return this.FontSize; }
            set { this.FontSize = value; }
        }

        /// <summary>
        /// Gets or sets the degree to which the the node should be stretched.
        /// </summary>
        /// <value>
        /// The degree to which the node should be stretched, as defined in the <see cref="FontStretch"/> enumeration.
        /// The default value is <see cref="System.Windows.FontStretches.Normal"/>.
        /// </value>
        /// <seealso cref="IShape.FontStretch"/>
        FontStretch IShape.FontStretch
        {
            get { return this.FontStretch; }
            set { this.FontStretch = value; }
        }

        /// <summary>
        /// Gets or sets the font style used to display the text in the control.
        /// </summary>
        /// <value>A <see cref="FontStyle"/> instance that specifies the style for the nodes text content. The default is <see cref="System.Windows.FontStyles.Normal"/>.</value>
        /// <seealso cref="IShape.FontStyle"/>
        FontStyle IShape.FontStyle
        {
            get { return this.FontStyle; }
            set { this.FontStyle = value; }
        }

        /// <summary>
        /// Gets or sets the weight or thickness of the specified font.
        /// </summary>
        /// <value>
        /// The thickness of the node font. The default value is <see cref="System.Windows.FontWeights.Normal"/>.
        /// </value>
        /// <seealso cref="IShape.FontWeight"/>
        FontWeight IShape.FontWeight
        {
            get { return this.FontWeight; }
            set { this.FontWeight = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the node is enabled in the user interface (UI).
        /// </summary>
        /// <value><c>true</c> if this instance is enabled, otherwise <c>false</c>.</value>
        /// <seealso cref="IShape.IsEnabled"/>
        bool IShape.IsEnabled
        {
            get { return this.IsEnabled; }
            set { this.IsEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the node visibility.
        /// </summary>
        /// <value>One of the <see cref="Visibility"/> values. The default value is <see cref="System.Windows.Visibility.Visible"/>.</value>
        /// <seealso cref="IShape.Visibility"/>
        Visibility IShape.Visibility
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }

        /// <summary>
        /// Gets or sets the identifying name of the node.
        /// The name provides a reference so that code-behind, such as event handler code, can refer to a node 
        /// after it is constructed during processing.
        /// </summary>
        /// <value>The identifying name of the node. The default value is an empty string ("").</value>
        /// <seealso cref="IShape.Name"/>
        string IShape.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        #region IShape CLR event registeration

        /// <summary>
        /// Occurs when the value of the <see cref="IShape.IsEnabled"/> property changes.
        /// </summary>
        event DependencyPropertyChangedEventHandler IShape.IsEnabledChanged
        {
            add { this.IsEnabledChanged += value; }
            remove { this.IsEnabledChanged -= value; }
        }

        /// <summary>
        /// Occurs when a node has been loaded in the visual tree.
        /// </summary>
        event RoutedEventHandler IShape.Loaded
        {
            add { this.Loaded += value; }
            remove { this.Loaded -= value; }
        }

        /// <summary>
        /// Occurs when a node has been removed from the visual tree.
        /// </summary>
        event RoutedEventHandler IShape.Unloaded
        {
            add { this.Unloaded += value; }
            remove { this.Unloaded -= value; }
        }

        #endregion
        #endregion
    }
}

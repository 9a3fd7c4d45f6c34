/*
 * A WPF selector of shapes that keeps its own lists of nodes and connections, re-raises the events
 * of the shapes it holds as diagram events, and keeps a 1-based drawing order among its
 * non-composite shapes. Items enter and leave through OnItemAdded and OnItemRemoved, which
 * renumber orders, set or clear the shape's Diagram link, attach or detach handlers and sort the
 * shape into the node and connection lists. Grouping builds a composite node, adds it and disables
 * its children; ungrouping reverses this. The _isGrouping flag, set during composite adds and
 * removes, holds back the ShapeAdded, ShapeRemoved and ShapeReordered events.
 */
namespace BRINENOR.Shapes.Common
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.Contracts;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using BRINENOR.Shapes.Common.Connections;
	using BRINENOR.Utils;
	using BRINENOR.Utils.Windows;

	public class Diagram : Selector<IShape>, IDiagram
	{
		#region Routed Event Handlers

		public event EventHandler<ValueChangedEventArgs<ICompositeNode, bool>> CompositeNodeIsCollapsedChanged;

		/// <summary>
		/// Each On method copies the event to a local before the null check, so a handler removed
		/// between the check and the call cannot cause a null dereference.
		/// </summary>
		protected virtual void OnCompositeNodeIsCollapsedChanged(ValueChangedEventArgs<ICompositeNode, bool> e)
		{
			var handler = CompositeNodeIsCollapsedChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> ConnectionRelinked;

		protected virtual void OnConnectionRelinked(ValueChangedEventArgs<IConnectionPoint, ConnectionPointState> e)
		{
			var handler = ConnectionRelinked;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ValueChangedEventArgs<IConnection, ConnectionState>> ConnectionStateChanged;

		protected virtual void OnConnectionStateChanged(ValueChangedEventArgs<IConnection, ConnectionState> e)
		{
			var handler = ConnectionStateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ValueChangedEventArgs<INode, Transformation>> NodeTransformed;

		protected virtual void OnNodeTransformed(ValueChangedEventArgs<INode, Transformation> e)
		{
			var handler = NodeTransformed;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ShapesGroupingEventArgs> Ungrouped;

		protected virtual void OnUngrouped(ShapesGroupingEventArgs e)
		{
			var handler = Ungrouped;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ShapesGroupingEventArgs> Grouped;

		protected virtual void OnGrouped(ShapesGroupingEventArgs e)
		{
			var handler = Grouped;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ShapeEventArgs> ShapeAdded;

		protected virtual void OnShapeAdded(ShapeEventArgs e)
		{
			var handler = ShapeAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ShapeEventArgs> ShapeRemoved;

		protected virtual void OnShapeRemoved(ShapeEventArgs e)
		{
			var handler = ShapeRemoved;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ValueChangedEventArgs<IShape, Appearance>> ShapeAppearanceChanged;

		protected virtual void OnShapeAppearanceChanged(ValueChangedEventArgs<IShape, Appearance> e)
		{
			var handler = ShapeAppearanceChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ValueChangedEventArgs<IShape, int>> ShapeReordered;

		protected virtual void OnShapesReordered(ValueChangedEventArgs<IShape, int> e)
		{
			var handler = ShapeReordered;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ValueChangedEventArgs<IShape, Visibility>> ShapeVisibilityChanged;

		protected virtual void OnShapeVisibilityChanged(ValueChangedEventArgs<IShape, Visibility> e)
		{
			var handler = ShapeVisibilityChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public event EventHandler<ValueChangedEventArgs<IShape, string>> ShapeTextChanged;

		protected virtual void OnShapeTextChanged(ValueChangedEventArgs<IShape, string> e)
		{
			var handler = ShapeTextChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		#endregion Routed Event Handlers

		#region Dependency properties

		/// <summary>
		/// Registered with a default of 0.0 and read and written through the TransformationStep
		/// property.
		/// </summary>
		public static readonly DependencyProperty TransformationStepProperty =
			DependencyProperty.Register("TransformationStep", typeof(double), typeof(Diagram), new PropertyMetadata(0.0d));

		#endregion Dependency properties

		#region Constituents

		public static SelectionManager<IShape> DefaultSelectionManager
		{
			get { return SelectionManager<IShape>.Default; }
		}

		/// <summary>
		/// True only inside AddComposite and RemoveComposite; while set, per-item ShapeAdded,
		/// ShapeRemoved and ShapeReordered are not raised.
		/// </summary>
		private bool _isGrouping;
		/// <summary>
		/// Starts true and is cleared while shape_Reordered renumbers, so any Reordered event
		/// arriving in that span is ignored instead of re-entering the handler.
		/// </summary>
		private bool _isHandlingOrderingEvent = true;
		private readonly Collection<IConnection> _connections = new Collection<IConnection>();
		/// <summary>
		/// Read-only wrapper over _connections, built on first access and reused; it is a view, so
		/// later adds and removes show through it.
		/// </summary>
		private ReadOnlyCollection<IConnection> _connectionsCollection;
		private readonly Collection<INode> _nodes = new Collection<INode>();
		private ReadOnlyCollection<INode> _nodesCollection;

		public ReadOnlyCollection<IConnection> Connections
		{
			get
			{
				if (_connectionsCollection == null)
				{
					_connectionsCollection = new ReadOnlyCollection<IConnection>(_connections);
				}

				return _connectionsCollection;
			}
		}

		public ReadOnlyCollection<INode> Nodes
		{
			get
			{
				if (_nodesCollection == null)
				{
					_nodesCollection = new ReadOnlyCollection<INode>(_nodes);
				}

				return _nodesCollection;
			}
		}

		private Panel _host;

		/// <summary>
		/// Looked up with GetItemsHost on first access and cached; a null result is not cached, so
		/// the lookup is retried on the next read.
		/// </summary>
		public Panel Host
		{
			get
			{
				if (_host == null)
				{
					_host = this.GetItemsHost();
				}

				return _host;
			}
		}

		private ReadOnlyCollection<IShape> _shapes;

		public ReadOnlyCollection<IShape> Shapes
		{
			get
			{
				if (_shapes == null)
				{
					// Wraps the base item collection, so it always reflects the current items,
					// composites included.
					_shapes = new ReadOnlyCollection<IShape>(base.ItemsCollection);
				}

				return _shapes;
			}
		}

		private ReadOnlyCollection<IShape> _selectedShapes;

		public ReadOnlyCollection<IShape> SelectedShapes
		{
			get
			{
				if (_selectedShapes == null)
				{
					_selectedShapes = new ReadOnlyCollection<IShape>(base.SelectedItemsCollection);
				}

				return _selectedShapes;
			}
		}

		private IStateTracker _stateTracker;

		/// <summary>
		/// Defaults on first read to a StateTracker built over this diagram; the setter rejects
		/// null, so the getter never returns null.
		/// </summary>
		public virtual IStateTracker StateTracker
		{
			get
			{
				if (_stateTracker == null)
				{
					_stateTracker = new StateTracker(this);
				}

				return _stateTracker;
			}
			set
			{
				Contract.Requires<ArgumentNullException>(value != null, "State tracker cannot be null.");
				_stateTracker = value;
			}
		}

		public double TransformationStep
		{
			[ContractVerification(false)]
			get { return (double)GetValue(TransformationStepProperty); }
			set { SetValue(TransformationStepProperty, value); }
		}

		#endregion Constituents

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="Diagram"/> class.
		/// </summary>
		public Diagram()
		{
			// Makes default style lookup use the Diagram type, so derived classes pick up this
			// style unless they set their own key.
			DefaultStyleKey = typeof(Diagram);
		}

		#endregion Construction

		#region Overrides

		/// <summary>
		/// Called when [reset].
		/// </summary>
		protected override void OnReset()
		{
			base.OnReset();
		}

		/// <summary>
		/// Called when [item added].
		/// </summary>
		/// <param name="item">The item.</param>
		protected override void OnItemAdded(IShape item)
		{
			Contract.Requires<ArgumentNullException>(item != null, "Item cannot be null.");
			base.OnItemAdded(item);
			// The new item gets the current item count as its order, putting it last, and
			// UpdateOrders then renumbers all non-composite items 1..n by order; OrderBy is
			// stable, so equal orders keep their collection order.
			item.OrderIndex = base.ItemsCollection.Count;
			UpdateOrders(base.ItemsCollection, 1);
			// The Diagram link is set before handlers are attached and before the item is sorted
			// into the node and connection lists.
			item.Diagram = this;
			RegisterEvents(item);
			// A shape implementing both INode and IConnection goes into both lists; one
			// implementing neither only gets the shape-level handlers.
			InvokeWhenCastable<INode>(item, x => OnNodeAdded(x));
			InvokeWhenCastable<IConnection>(item, x => OnConnectionAdded(x));
			if (!_isGrouping)
			{
				OnShapeAdded(new ShapeEventArgs(item));
			}
		}

		/// <summary>
		/// Must stay the mirror of UnregisterEvents, or a removed shape would keep forwarding its
		/// events to this diagram.
		/// </summary>
		private void RegisterEvents(IShape addedShape)
		{
			addedShape.AppearanceChanged += this.shape_AppearanceChanged;
			addedShape.Reordered += this.shape_Reordered;
			addedShape.TextChanged += this.shape_TextChanged;
			addedShape.VisibilityChanged += this.shape_VisibilityChanged;
		}

		/// <summary>
		/// Called when [item removed].
		/// </summary>
		/// <param name="item">The item.</param>
		protected override void OnItemRemoved(IShape item)
		{
			Contract.Requires<ArgumentNullException>(item != null, "Item cannot be null.");
			base.OnItemRemoved(item);
			item.Diagram = null;
			UnregisterEvents(item);
			InvokeWhenCastable<INode>(item, x => OnNodeRemoved(x));
			InvokeWhenCastable<IConnection>(item, x => OnConnectionRemoved(x));
			// Closes the gap left by the removed item: orders 1, 3 after removing order 2 become
			// 1, 2.
			UpdateOrders(base.ItemsCollection, 1);
			if (!_isGrouping)
			{
				OnShapeRemoved(new ShapeEventArgs(item));
			}
		}

		private void UnregisterEvents(IShape removedShape)
		{
			removedShape.AppearanceChanged -= this.shape_AppearanceChanged;
			removedShape.Reordered -= this.shape_Reordered;
			removedShape.TextChanged -= this.shape_TextChanged;
			removedShape.VisibilityChanged -= this.shape_VisibilityChanged;
		}

		/// <summary>
		/// Adds the node to _nodes, which Nodes exposes, and subscribes to its Transformed event so
		/// it is re-raised as NodeTransformed.
		/// </summary>
		private void OnNodeAdded(INode node)
		{
			Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

			_nodes.Add(node);
			node.Transformed += this.node_Transformed;
		}

		private void OnNodeRemoved(INode node)
		{
			Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");
			_nodes.Remove(node);
			node.Transformed -= this.node_Transformed;
		}

		private void OnConnectionAdded(IConnection connection)
		{
			Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");
			_connections.Add(connection);
			connection.Relinked += this.connection_ConnectionRelinked;
			connection.StateChanged += this.connection_StateChanged;
		}

		private void OnConnectionRemoved(IConnection connection)
		{
			Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");
			_connections.Remove(connection);
			connection.Relinked -= this.connection_ConnectionRelinked;
			connection.StateChanged -= this.connection_StateChanged;
		}

		/// <summary>
		/// Uses an as-cast, so the action runs only when the shape implements T and nothing happens
		/// otherwise.
		/// </summary>
		private static void InvokeWhenCastable<T>(IShape shape, Action<T> actionToInvoke) where T : class
		{
			var castableShape = shape as T;
			if (castableShape != null)
			{
				actionToInvoke(castableShape);
			}
		}

		#endregion Overrides

		#region Event Handlers

		/// <summary>
		/// Each handler in this region passes the shape's event args on unchanged through the
		/// matching On method, so listeners receive the diagram as sender.
		/// </summary>
		private void compositeNode_IsCollapsedChanged(object sender, ValueChangedEventArgs<ICompositeNode, bool> e)
		{
			OnCompositeNodeIsCollapsedChanged(e);
		}

		private void connection_StateChanged(object sender, ValueChangedEventArgs<IConnection, ConnectionState> e)
		{
			OnConnectionStateChanged(e);
		}

		private void connection_ConnectionRelinked(object sender, ValueChangedEventArgs<IConnectionPoint, ConnectionPointState> e)
		{
			OnConnectionRelinked(e);
		}

		private void node_Transformed(object sender, ValueChangedEventArgs<INode, Transformation> e)
		{
			OnNodeTransformed(e);
		}

		private void shape_AppearanceChanged(object sender, ValueChangedEventArgs<IShape, Appearance> e)
		{
			OnShapeAppearanceChanged(e);
		}

		private void shape_VisibilityChanged(object sender, ValueChangedEventArgs<IShape, Visibility> e)
		{
			OnShapeVisibilityChanged(e);
		}

		private void shape_TextChanged(object sender, ValueChangedEventArgs<IShape, string> e)
		{
			OnShapeTextChanged(e);
		}

		/// <summary>
		/// Clamps the moved shape's new order, then renumbers the others around it; equal old and
		/// new orders change nothing and raise no event.
		/// </summary>
		private void shape_Reordered(object sender, ValueChangedEventArgs<IShape, int> e)
		{
			if (_isHandlingOrderingEvent)
			{
				_isHandlingOrderingEvent = false;
				TrimIndices(e);
				var shapeToUpdate = e.Target;

				// Moved down, e.g. orders A1 B2 C3 D4 with D set to 2: below is A, above is B and
				// C; above is renumbered from 3, giving B3 C4, and below from 1, giving A1, so the
				// result is A1 D2 B3 C4.
				if (shapeToUpdate.OrderIndex < e.OldValue)
				{
					// Both queries are lazy, so each one is evaluated only when UpdateOrders
					// enumerates it, after any earlier renumbering.
					var shapesBelow = base.ItemsCollection.Where(x => x != shapeToUpdate && x.OrderIndex < shapeToUpdate.OrderIndex);
					var shapesAbove = base.ItemsCollection.Where(x => x != shapeToUpdate && x.OrderIndex >= shapeToUpdate.OrderIndex);
					UpdateOrders(shapesAbove, shapeToUpdate.OrderIndex + 1);
					UpdateOrders(shapesBelow, 1);
					if (!_isGrouping) OnShapesReordered(e);
				}
				else if (shapeToUpdate.OrderIndex > e.OldValue)
				{
					// Moved up, e.g. A1 B2 C3 D4 with A set to 3: below is B and C, renumbered to
					// B1 C2; above, evaluated after that, is D, renumbered from 4; the result is
					// B1 C2 A3 D4.
					var shapesBelow = base.ItemsCollection.Where(x => x != shapeToUpdate && x.OrderIndex <= shapeToUpdate.OrderIndex);
					var shapesAbove = base.ItemsCollection.Where(x => x != shapeToUpdate && x.OrderIndex > shapeToUpdate.OrderIndex);
					UpdateOrders(shapesBelow, 1);
					UpdateOrders(shapesAbove, shapeToUpdate.OrderIndex + 1);
					if (!_isGrouping) OnShapesReordered(e);
				}
				_isHandlingOrderingEvent = true;
			}
		}

		/// <summary>
		/// Limits the target's order to the range 1 to item count: with 4 items, 7 becomes 4 and 0
		/// becomes 1. The order is assigned even when it is unchanged.
		/// </summary>
		private void TrimIndices(ValueChangedEventArgs<IShape, int> e)
		{
			var minIndex = 1;
			var maxIndex = base.ItemsCollection.Count;
			var newOrderIndex = e.Target.OrderIndex;

			if (e.Target.OrderIndex < minIndex)
			{
				newOrderIndex = minIndex;
			}

			if (e.Target.OrderIndex > maxIndex)
			{
				newOrderIndex = maxIndex;
			}

			e.Target.OrderIndex = newOrderIndex;
		}

		/// <summary>
		/// Skips composite nodes, sorts the rest by their current order and gives them consecutive
		/// orders starting at startIndex, so relative order is kept and gaps are closed.
		/// </summary>
		private static void UpdateOrders(IEnumerable<IShape> shapes, int startIndex)
		{
			var shapesCollection = shapes.Where(x => !(x is ICompositeNode))
										.OrderBy(x => x.OrderIndex);
			foreach (var shape in shapesCollection)
			{
				if (shape != null)
				{
					shape.OrderIndex = startIndex;
					startIndex++;
				}
			}
		}

		#endregion Event Handlers

		#region Methods

		/// <summary>
		/// Groups only when more than one shape is selected and returns null otherwise. The
		/// selection is copied first because grouping clears each child's IsSelected.
		/// </summary>
		public ICompositeNode GroupSelectedShapes<T>() where T : ICompositeNode, new()
		{
			ICompositeNode compositeNode = null;
			if (base.SelectedItems != null && base.SelectedItems.Count > 1)
			{
				var shapesToGroup = new List<IShape>(base.SelectedItems);
				compositeNode = GroupShapes(shapesToGroup, typeof(T));
			}

			return compositeNode;
		}

		public ICompositeNode GroupShapes<T>(IEnumerable<IShape> shapes) where T : ICompositeNode, new()
		{
			Contract.Requires<ArgumentNullException>(shapes != null, "Shape cannot be null.");
			return GroupShapes(shapes, typeof(T));
		}

		public ICompositeNode GroupShapes(IEnumerable<IShape> shapes, Type compositeType)
		{
			Contract.Requires<ArgumentNullException>(shapes != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(compositeType != null, "Composite type cannot be null.");
			// Any type that does not list ICompositeNode among its interfaces is rejected with
			// ArgumentException; Activator.CreateInstance also needs a public parameterless
			// constructor.
			var interfaces = compositeType.GetInterfaces();
			if (interfaces == null || !interfaces.Contains(typeof(ICompositeNode)))
			{
				throw new ArgumentException("Composite type does not implement ICompositeNode interface.", "compositeType");
			}

			ICompositeNode compositeInstance = (ICompositeNode)Activator.CreateInstance(compositeType);
			// Fill runs before AddComposite so that the composite's Shapes are already populated
			// when AddComposite disables them.
			compositeInstance.Fill(shapes);

			// Grouped is raised here and not in AddComposite, so adding a composite directly
			// raises neither Grouped nor ShapeAdded.
			AddComposite(compositeInstance);
			OnGrouped(new ShapesGroupingEventArgs(compositeInstance));
			return compositeInstance;
		}

		/// <summary>
		/// Adds the composite as an item with ShapeAdded held back, then makes each child disabled,
		/// unselectable and unselected, and finally selects the composite.
		/// </summary>
		public void AddComposite(ICompositeNode compositeNode)
		{
			Contract.Requires<ArgumentNullException>(compositeNode != null, "Composite node cannot be null.");
			_isGrouping = true;
			AddShape(compositeNode);
			foreach (var node in compositeNode.Shapes)
			{
				if (node != null)
				{
					node.IsEnabled = false;
					node.IsSelectable = false;
					node.IsSelected = false;
				}
			}
			compositeNode.IsSelected = true;
			_isGrouping = false;
		}

		public void AddShape(IShape shape)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			CollectionHelper.Add(this, shape);
		}

		public IEnumerable<IShape> UngroupSelectedShapes()
		{
			// Passes the live selection; UngroupShapes copies the composites out with ToList
			// before changing anything, because ungrouping alters the selection.
			return UngroupShapes(base.SelectedItemsCollection);
		}

		public IEnumerable<IShape> UngroupShape(ICompositeNode composition)
		{
			Contract.Requires<ArgumentNullException>(composition != null, "Composition cannot be null.");
			var selection = new IShape[] { composition };
			return UngroupShapes(selection);
		}

		private IEnumerable<IShape> UngroupShapes(IEnumerable<IShape> shapes)
		{
			var compositeNodes = shapes.OfType<ICompositeNode>().ToList();
			foreach (var composition in compositeNodes)
			{
				if (composition != null)
				{
					RemoveComposite(composition);
					OnUngrouped(new ShapesGroupingEventArgs(composition));
				}
			}

			// Lazy: the children are gathered only when the caller enumerates the result.
			return compositeNodes.SelectMany(x => x.Shapes);
		}

		/// <summary>
		/// Removes the composite with ShapeRemoved held back, then re-enables, makes selectable and
		/// selects each child, with the base's IsMultiSelecting flag raised for that span; this
		/// reverses what AddComposite set.
		/// </summary>
		public void RemoveComposite(ICompositeNode compositeNode)
		{
			Contract.Requires<ArgumentNullException>(compositeNode != null, "Composite node cannot be null.");
			_isGrouping = true;
			RemoveShape(compositeNode);
			base.IsMultiSelecting = true;
			foreach (var node in compositeNode.Shapes)
			{
				if (node != null)
				{
					node.IsEnabled = true;
					node.IsSelectable = true;
					node.IsSelected = true;
				}
			}
			base.IsMultiSelecting = false;
			compositeNode.IsSelected = false;
			_isGrouping = false;
		}

		public void RemoveShape(IShape shape)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			CollectionHelper.Remove(this, shape);
		}

		/// <summary>
		/// These explicit interface members forward directly to the base selector.
		/// </summary>
		void IDiagram.SelectAll()
		{
			base.SelectAll();
		}

		void IDiagram.UnselectAll()
		{
			base.UnselectAll();
		}

		event EventHandler IDiagram.SelectionChanged
		{
			add { base.SelectionChanged += value; }
			remove { base.SelectionChanged -= value; }
		}
		#endregion Methods
	}
}

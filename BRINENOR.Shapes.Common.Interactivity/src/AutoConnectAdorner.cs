/*
 * Shows up to four template buttons around a selected node, and lets a click create a connected
 * neighbour on the matching side. A button is visible only when the node's centre connector for
 * its direction exists and has no connections. The direction comes from the button's base angle
 * plus the node's rotation, and on click it is also adjusted for flips. A click looks for the
 * nearest existing node on that side and connects to it if that node has the facing connector.
 * Otherwise it asks CreatingConnectedNodeEvent handlers for a new node, falls back to cloning this
 * node, and places the new node at an offset. The connection, and any new node, are added inside
 * one state-tracker transaction, and the buttons are then refreshed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Utils;
using BRINENOR.Utils.Mathematics;
using BRINENOR.Utils.Windows;
using BRINENOR.Shapes.Common.Events;
using BRINENOR.Shapes.Common;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common.Interactivity
{
	/// <summary>
	/// Adorner around a node shape with an autoconnect functionnality.
	/// </summary>
	[TemplatePart(Name = CreateNodeButtonLeftPart, Type = typeof(Button))]
	[TemplatePart(Name = CreateNodeButtonTopPart, Type = typeof(Button))]
	[TemplatePart(Name = CreateNodeButtonRightPart, Type = typeof(Button))]
	[TemplatePart(Name = CreateNodeButtonBottomPart, Type = typeof(Button))]
	public class AutoConnectAdorner : NodeBaseAdorner<NodeBase>
	{
		#region Constants and fields

		/// <summary>
		/// Template part names; the template must use these exact names. A missing or non-Button
		/// part leaves its field null, and that side then shows no button and creates nothing.
		/// </summary>
		public const string CreateNodeButtonLeftPart = "CreateNodeButtonLeft";
		public const string CreateNodeButtonTopPart = "CreateNodeButtonTop";
		public const string CreateNodeButtonRightPart = "CreateNodeButtonRight";
		public const string CreateNodeButtonBottomPart = "CreateNodeButtonBottom";

		/// <summary>
		/// Optional factory for the created connection; if it is unset or returns null, a plain
		/// Connection is used instead.
		/// </summary>
		public static readonly DependencyProperty ConnectionFactoryProperty = DependencyProperty.Register("ConnectionFactory", typeof(Func<Connection>), typeof(AutoConnectAdorner), new PropertyMetadata(null));
		/// <summary>
		/// Extra space added to the node's width or height when placing a new node; the default NaN
		/// makes the offset twice the node's size instead.
		/// </summary>
		public static readonly DependencyProperty NodeSpaceProperty = DependencyProperty.Register("NodeSpace", typeof(double), typeof(AutoConnectAdorner), new PropertyMetadata(double.NaN));

		/// <summary>
		/// Fetched once in the constructor and published each time a new node is needed, so
		/// handlers can supply that node.
		/// </summary>
		private readonly CreatingConnectedNodeEvent _creatingConnectedEvent;
		/// <summary>
		/// Button fields are null until OnApplyTemplate runs and stay null for absent parts; every
		/// use checks for null first.
		/// </summary>
		private Button _createNodeButtonLeft;
		private Button _createNodeButtonTop;
		private Button _createNodeButtonRight;
		private Button _createNodeButtonBottom;
		
		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="AutoConnectAdorner"/> class.
		/// </summary>
		public AutoConnectAdorner()
		{
			// Makes the control look up its own default style and template, which supplies the
			// four button parts.
			DefaultStyleKey = typeof(AutoConnectAdorner);

			// Makes the base class show the adorner only while the node is selected, enabled and
			// editable, and collapse it otherwise.
			ActivateDefaultBehavior();
			_creatingConnectedEvent = ShapeEvents.GetEvent<CreatingConnectedNodeEvent>();
		}

		#endregion

		#region Attached properties

		/// <summary>
		/// Gets or sets the connection factory.
		/// </summary>
		/// <value>The connection factory.</value>
		public Func<Connection> ConnectionFactory
		{
			get { return (Func<Connection>)GetValue(ConnectionFactoryProperty); }
			set { SetValue(ConnectionFactoryProperty, value); }
		}

		/// <summary>
		/// Gets or sets the shape space.
		/// </summary>
		/// <value>The shape space.</value>
		public double NodeSpace
		{
			[ContractVerification(false)]
			get { return (double)GetValue(NodeSpaceProperty); }
			set { SetValue(NodeSpaceProperty, value); }
		}

		#endregion

		#region Control events

		/// <summary>
		/// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// Parts must be bound before visibility is computed, because UpdateButtonsVisibility
			// skips any button that is still null.
			BindXamlElements();
			UpdateButtonsVisibility();
			base.OnApplyTemplate();
		}

		#endregion

		#region Binding

		/// <summary>
		/// Finds references to the named elements created in the markup of a control template and calls to bind event handlers to these elements. 
		/// </summary>
		/// <remarks>
		/// This method helps you gain access to composite controls created with a control template to attach handler logic.
		/// </remarks>
		private void BindXamlElements()
		{
			_createNodeButtonTop = GetTemplateChild(CreateNodeButtonTopPart) as Button;
			_createNodeButtonLeft = GetTemplateChild(CreateNodeButtonLeftPart) as Button;
			_createNodeButtonRight = GetTemplateChild(CreateNodeButtonRightPart) as Button;
			_createNodeButtonBottom = GetTemplateChild(CreateNodeButtonBottomPart) as Button;

			if (_createNodeButtonLeft != null)
				_createNodeButtonLeft.Click += createNodeButtonLeft_Click;
			if (_createNodeButtonTop != null)
				_createNodeButtonTop.Click += createNodeButtonTop_Click;
			if (_createNodeButtonRight != null)
				_createNodeButtonRight.Click += createNodeButtonRight_Click;
			if (_createNodeButtonBottom != null)
				_createNodeButtonBottom.Click += createNodeButtonBottom_Click;
		}

		#endregion

		#region Inherited methods

		/// <summary>
		/// Called when this behavior is attached to an AssociatedObject.
		/// </summary>
		protected override void OnAttached()
		{
			// Connectors may not exist yet when the adorner attaches; until they load,
			// GetButtonConnector can return null and buttons stay collapsed, so visibility is
			// recomputed here.
			AssociatedObject.ConnectorsLoaded += AssociatedObject_ConnectorsLoaded;
			base.OnAttached();
		}

		/// <summary>
		/// Called when the behavior is getting detached from its AssociatedObject, but before it has actually occurred.
		/// </summary>
		protected override void OnDetaching()
		{
			AssociatedObject.ConnectorsLoaded -= AssociatedObject_ConnectorsLoaded;
			base.OnDetaching();
		}

		#endregion

		#region Graphs events

		private void AssociatedObject_ConnectorsLoaded(object sender, EventArgs e)
		{
			UpdateButtonsVisibility();
		}

		#endregion

		#region Visible

		/// <summary>
		/// Connections may have changed while the adorner was hidden, so button visibility is
		/// refreshed each time it becomes visible.
		/// </summary>
		protected override void OnVisible()
		{
			UpdateButtonsVisibility();
		    base.OnVisible();
		}

		private void UpdateButtonsVisibility()
		{
			if (_createNodeButtonLeft != null)
			{
				// Base angles are 0 top, 90 right, 180 bottom and 270 left; the node's rotation is
				// added inside GetButtonConnector. Flips are not taken into account here.
				var connector = GetButtonConnector(270);
				ChangeButtonVisibility(_createNodeButtonLeft, connector);
			}
			if (_createNodeButtonTop != null)
			{
				var connector = GetButtonConnector(0);
				ChangeButtonVisibility(_createNodeButtonTop, connector);
			}
			if (_createNodeButtonRight != null)
			{
				var connector = GetButtonConnector(90);
				ChangeButtonVisibility(_createNodeButtonRight, connector);
			}
			if (_createNodeButtonBottom != null)
			{
				var connector = GetButtonConnector(180);
				ChangeButtonVisibility(_createNodeButtonBottom, connector);
			}
		}

		/// <summary>
		/// Maps an angle to a centre connector in 90-degree sectors centred on 0, 90, 180 and 270.
		/// For example, base 270 with a node rotation of 90 gives 360 % 360 = 0, which selects the
		/// top connector. Returns null when the node has no such connector.
		/// </summary>
		private IConnector GetButtonConnector(int startRotation)
		{
			IConnector connector = null;

			double rotation = startRotation + GetRotation();
			rotation %= 360;

			if (rotation >= 315 || rotation < 45)
				connector = AssociatedObject.GetConnectorCenterTop();
			else if (rotation >= 45 && rotation < 135)
				connector = AssociatedObject.GetConnectorCenterRight();
			else if (rotation >= 135 && rotation < 225)
				connector = AssociatedObject.GetConnectorCenterBottom();
			else if (rotation >= 225 && rotation < 315)
				connector = AssociatedObject.GetConnectorCenterLeft();

			return connector;
		}

		private static void ChangeButtonVisibility(Button button, IConnector connector)
		{
			if (button != null)
			{
				// A button is hidden when its side has no connector or that connector is already
				// connected, so each free side offers at most one auto-connection.
				if (connector == null || connector.Connections.Count > 0)
					button.Visibility = Visibility.Collapsed;
				else
					button.Visibility = Visibility.Visible;
			}
		}
		#endregion

		#region Button events

		private void createNodeButtonLeft_Click(object sender, RoutedEventArgs e)
		{
			// A flip at the Y axis swaps the left and right directions, so the left button then
			// acts as the right one (base 90) before rotation is applied.
			if (AssociatedObject.IsFlippedAtYAxis)
				CreateConnectedNodeDependingOnRotation(90);
			else
				CreateConnectedNodeDependingOnRotation(270);
		}

		private void createNodeButtonTop_Click(object sender, RoutedEventArgs e)
		{
			// A flip at the X axis swaps top and bottom in the same way.
			if (AssociatedObject.IsFlippedAtXAxis)
				CreateConnectedNodeDependingOnRotation(180);
			else
				CreateConnectedNodeDependingOnRotation(0);
		}

		private void createNodeButtonRight_Click(object sender, RoutedEventArgs e)
		{
			if (AssociatedObject.IsFlippedAtYAxis)
				CreateConnectedNodeDependingOnRotation(270);
			else
				CreateConnectedNodeDependingOnRotation(90);
		}

		private void createNodeButtonBottom_Click(object sender, RoutedEventArgs e)
		{
			if (AssociatedObject.IsFlippedAtXAxis)
				CreateConnectedNodeDependingOnRotation(0);
			else
				CreateConnectedNodeDependingOnRotation(180);
		}

		/// <summary>
		/// Uses the same sector rule as GetButtonConnector to choose which side to build on. For
		/// example, 180 + 60 = 240 falls in 225..315 and selects the left side.
		/// </summary>
		private void CreateConnectedNodeDependingOnRotation(double startRotation)
		{
			double rotation = startRotation + GetRotation();
			rotation %= 360;

			if (rotation >= 315 || rotation < 45)
				CreateConnectedNodeAtTopSide();
			else if (rotation >= 45 && rotation < 135)
				CreateConnectedNodeAtRightSide();
			else if (rotation >= 135 && rotation < 225)
				CreateConnectedNodeAtBottomSide();
			else if (rotation >= 225 && rotation < 315)
				CreateConnectedNodeAtLeftSide();
		}

		#endregion

		#region CreateConnectedNode

		private void CreateConnectedNodeAtLeftSide()
		{
			// Nearest node to the left whose vertical span overlaps this node's span, or null if
			// there is none.
			INode targetNode = GetNodeLeftOf();

			IConnector targetConnector = null;
			var srcConnector = AssociatedObject.GetConnectorCenterLeft();

			if (targetNode != null)
				targetConnector = targetNode.GetConnectorCenterRight(); // Can be null

			// With no usable neighbour, this node's own facing connector is passed only so
			// CreateConnectedClone can read its index. That index is then used on the new node.
			if (targetConnector == null)
			{
				targetNode = null;
				targetConnector = AssociatedObject.GetConnectorCenterRight();
			}

			// Negative X places the new node to the left. For example, a width of 100 with
			// NodeSpace 20 gives an offset of -120.
			var offset = new Point(-GetSpaceHorizontal(), 0);

			CreateConnectedClone(offset, srcConnector, targetConnector, targetNode);
			// Refreshed right away because the source connector now holds a connection, so this
			// side's button collapses.
			UpdateButtonsVisibility();
		}

		private void CreateConnectedNodeAtTopSide()
		{
			INode targetNode = GetNodeTopOf();

			IConnector targetConnector = null;
			IConnector srcConnector = AssociatedObject.GetConnectorCenterTop();

			if (targetNode != null)
				targetConnector = targetNode.GetConnectorCenterBottom();

			if (targetConnector == null)
			{
				targetNode = null;
				targetConnector = AssociatedObject.GetConnectorCenterBottom();
			}

			var offset = new Point(0, -GetSpaceVertical());

			CreateConnectedClone(offset, srcConnector, targetConnector, targetNode);
			UpdateButtonsVisibility();
		}

		private void CreateConnectedNodeAtRightSide()
		{
			INode targetNode = GetNodeRightOf();

			IConnector targetConnector = null;
			var srcConnector = AssociatedObject.GetConnectorCenterRight();

			if (targetNode != null)
				targetConnector = targetNode.GetConnectorCenterLeft(); // Can be null

			if (targetConnector == null)
			{
				targetNode = null;
				targetConnector = AssociatedObject.GetConnectorCenterLeft();
			}

			var offset = new Point(GetSpaceHorizontal(), 0);

			CreateConnectedClone(offset, srcConnector, targetConnector, targetNode);
			UpdateButtonsVisibility();
		}

		private void CreateConnectedNodeAtBottomSide()
		{
			INode targetNode = GetNodeBottomOf();

			IConnector targetConnector = null;
			IConnector srcConnector = AssociatedObject.GetConnectorCenterBottom();

			if (targetNode != null)
				targetConnector = targetNode.GetConnectorCenterTop();

			if (targetConnector == null)
			{
				targetNode = null;
				targetConnector = AssociatedObject.GetConnectorCenterTop();
			}

			var offset = new Point(0, GetSpaceVertical());

			CreateConnectedClone(offset, srcConnector, targetConnector, targetNode);
			UpdateButtonsVisibility();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Raises negative angles into the non-negative range, e.g. -90 becomes 270. Values of 360
		/// or more are returned unchanged; callers apply % 360 after adding the base angle.
		/// </summary>
		private double GetRotation()
		{
			double rotation = AssociatedObject.Rotation;

			while (rotation < 0)
				rotation += 360;

			return rotation;
		}

		/// <summary>
		/// Offset is the node's width plus NodeSpace, e.g. 100 + 20 = 120. When NodeSpace fails
		/// IsNumber (the NaN default), the offset is 100 + 100 = 200.
		/// </summary>
		private double GetSpaceHorizontal()
		{
			double space = AssociatedObject.ActualWidth;

			if (NodeSpace.IsNumber())
				space += NodeSpace;
			else
				space += AssociatedObject.ActualWidth;
			
			return space;
		}

		private double GetSpaceVertical()
		{
			double space = AssociatedObject.ActualHeight;

			if (NodeSpace.IsNumber())
				space += NodeSpace;
			else
				space += AssociatedObject.ActualHeight;

			return space;
		}

		private INode GetNodeLeftOf()
		{
			var sourceBB = AssociatedObject.Bounds;
			// Candidates lie wholly left of this node (strict) and overlap it vertically (edges
			// touching count). The strict test also keeps this node itself out of the candidates.
			var successors = Diagram.Nodes
								 .Select(x => new { Node = x, BoundingBox = x.Bounds })
								 .Where(x => x.BoundingBox.Right < sourceBB.Left &&
											 x.BoundingBox.Bottom >= sourceBB.Top &&
											 x.BoundingBox.Top <= sourceBB.Bottom
								 );

			// Picks the nearest candidate, the one with the greatest Right. The other three lookups
			// follow the same pattern with their own ordering.
			var closestSuccessors = successors.OrderByDescending(x => x.BoundingBox.Right)
											.Select(x => x.Node);

			return closestSuccessors.FirstOrDefault();
		}

		private INode GetNodeTopOf()
		{
			var sourceBB = AssociatedObject.Bounds;
			// Candidates lie wholly above this node and overlap it horizontally. The one with the
			// greatest Top is chosen.
			var successors = Diagram.Nodes
								 .Select(x => new { Node = x, BoundingBox = x.Bounds })
								 .Where(x => x.BoundingBox.Bottom < sourceBB.Top &&
											 x.BoundingBox.Right >= sourceBB.Left &&
											 x.BoundingBox.Left <= sourceBB.Right
								 );

			var closestSuccessors = successors.OrderByDescending(x => x.BoundingBox.Top)
											.Select(x => x.Node);

			return closestSuccessors.FirstOrDefault();
		}

		private INode GetNodeRightOf()
		{
			var sourceBB = AssociatedObject.Bounds;
			// Candidates lie wholly to the right; the one with the smallest Left, the nearest
			// edge, is chosen.
			var successors = Diagram.Nodes
								 .Select(x => new { Node = x, BoundingBox = x.Bounds })
								 .Where(x => x.BoundingBox.Left > sourceBB.Right &&
											 x.BoundingBox.Bottom >= sourceBB.Top &&
											 x.BoundingBox.Top <= sourceBB.Bottom
								 );

			var closestSuccessors = successors.OrderBy(x => x.BoundingBox.Left)
											.Select(x => x.Node);

			return closestSuccessors.FirstOrDefault();
		}

		private INode GetNodeBottomOf()
		{
			var sourceBB = AssociatedObject.Bounds;
			// Candidates lie wholly below; the one with the smallest Top is chosen.
			var successors = Diagram.Nodes
								 .Select(x => new { Node = x, BoundingBox = x.Bounds })
								 .Where(x => x.BoundingBox.Top > sourceBB.Bottom &&
											 x.BoundingBox.Right >= sourceBB.Left &&
											 x.BoundingBox.Left <= sourceBB.Right
								 );

			var closestSuccessors = successors.OrderBy(x => x.BoundingBox.Top)
											.Select(x => x.Node);

			return closestSuccessors.FirstOrDefault();
		}

		#endregion

		#region CreateConnectedClone

		/// <summary>
		/// Does nothing if the source connector is missing or already connected. Also does nothing
		/// unless both connectors are found in their nodes' connector lists.
		/// </summary>
		private void CreateConnectedClone(Point offset, IConnector srcConnector, IConnector snkConnector, INode target)
		{
			if (srcConnector == null || srcConnector.Connections.Count > 0)
				return;

			var source = AssociatedObject;
			var adjacentNode = target ?? AssociatedObject;
			// When target is null, the sink index is read from this node's own connectors and
			// later applied to the new node.
			var sinkIndex = adjacentNode.Connectors.IndexOf(snkConnector); 

			var sourceIndex = source.Connectors.IndexOf(srcConnector);

			if (sinkIndex >= 0 && sourceIndex >= 0)
			{
				INode sink = target;

				if (sink == null)
				{
					// Handlers may set NewNode to supply the node to create. If none does, this
					// node is cloned, and a clone that is not an INode aborts the operation.
					CreatingConnectedNodeEventArgs eventArgs = new CreatingConnectedNodeEventArgs();
					_creatingConnectedEvent.Publish(eventArgs);

					if (eventArgs.NewNode != null)
						sink = eventArgs.NewNode;
					else
						sink = AssociatedObject.Clone() as INode;

					// Only newly created nodes are positioned; an existing target node keeps its
					// place.
					if (sink != null)
						sink.Position = AssociatedObject.Position.Add(offset);
				}

				if (sink != null)
				{
					Connection connection = null;

					if (ConnectionFactory != null)
						connection = ConnectionFactory();

					if (connection == null)
						connection = new Connection();

					// The source is always this node and the sink is either the found neighbour or
					// the new node, with an arrow drawn at the sink end.
					connection.Source.ConnectedNode = source;
					connection.Source.ConnectorIndex = sourceIndex;
					connection.Sink.ConnectedNode = sink;
					connection.Sink.ConnectorIndex = sinkIndex;
					connection.SinkDecorator = LineEndDecoratorType.Arrow;

					connection.PathCalculator = new OrthogonalPathCalculator();
					connection.Style = AssociatedObject.ConnectionStyle;

					// Both additions happen inside one transaction, so the state tracker records
					// the connection and any new node together.
					StateTracker.StartTransaction("Connection shape created.");
					Diagram.AddShape(connection);

					// The sink is added to the diagram only when it was newly created; an existing
					// neighbour is already in it.
					if (target == null)
						Diagram.AddShape(sink);

					StateTracker.CommitTransaction();
				}
			}
		}

		#endregion
	}
}

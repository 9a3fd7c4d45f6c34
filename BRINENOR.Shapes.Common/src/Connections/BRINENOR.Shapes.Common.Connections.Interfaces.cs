using System;
using System.Windows;
using System.Windows.Media;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common.Connections
{
		#region Enums

	/// <summary>
	/// Defines the direction of a connector.
	/// </summary>
	public enum ConnectorDirection
	{
		/// <summary>
		/// The defauld undirected connector.
		/// </summary>
		Undirected,
		/// <summary>
		/// The output connector.
		/// </summary>
		Output,
		/// <summary>
		/// The input connector.
		/// </summary>
		Input
	}

	/// <summary>
	/// Defines the line end decorator type.
	/// </summary>
	public enum LineEndDecoratorType
	{
		/// <summary>
		/// Null value.
		/// </summary>
		None,
		/// <summary>
		/// Circle decorator.
		/// </summary>
		Circle,
		/// <summary>
		/// Arrow decorator.
		/// </summary>
		Arrow,
		/// <summary>
		/// Rhombus decorator.
		/// </summary>
		Rhombus,
		/// <summary>
		/// Cross decorator.
		/// </summary>
		Cross
	}

	/// <summary>
	/// Defines the type of path data.
	/// </summary>
	public enum PathDataType
	{
		/// <summary>
		/// Direct line path data.
		/// </summary>
		Direct,
		/// <summary>
		/// Orthogonal line layout path data.
		/// </summary>
		Orthogonal,
		/// <summary>
		/// Free layout path data.
		/// </summary>
		Free
	}
	#endregion

	#region IConnection
	/// <summary>
	/// Defines a common connection component.
	/// </summary>
	public interface IConnection : IShape, ICloneable<IShape>, ISelectable
	{
		#region Events
		/// <summary>
		/// Occurs when the source or the sink has been relinked.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> Relinked;


		/// <summary>
		/// Occurs when path has changed.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<IConnection, PathData>> PathChanged;

		/// <summary>
		/// Occurs when the connection's state has changed.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<IConnection, ConnectionState>> StateChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the path renderer.
		/// </summary>
		/// <value>The path renderer.</value>
		IPathRenderer PathRenderer { get; set;}

		/// <summary>
		/// Gets or sets the path calculator.
		/// </summary>
		/// <value>The path calculator.</value>
		IPathCalculator PathCalculator { get; set; }


		/// <summary>
		/// Gets the collection of connection points.
		/// </summary>
		/// <value>The connection points.</value>
		ConnectionPointCollection Points{ get;}

		/// <summary>
		/// Gets or sets the source of the connection.
		/// </summary>
		/// <value>The source.</value>
		IConnectionPoint Source { get;set;}


		/// <summary>
		/// Gets or sets the type of source decorator.
		/// </summary>
		/// <value>The type of the decorator.</value>
		LineEndDecoratorType SourceDecorator { get;set;}


		/// <summary>
		/// Gets or sets the sink of the connection.
		/// </summary>
		/// <value>The sink.</value>
		IConnectionPoint Sink{ get;set;}


		/// <summary>
		/// Gets or sets the type of the sink decorator.
		/// </summary>
		/// <value>The type of the decorator.</value>
		LineEndDecoratorType SinkDecorator { get;set;}
		/// <summary>
		/// Gets or sets the path data.
		/// </summary>
		/// <value>The path data.</value>
		PathData Path { get;set;}

		/// <summary>
		/// Gets or sets the dash array.
		/// </summary>
		/// <value>The dash array.</value>
		DoubleCollection DashArray { get; set; }

		/// <summary>
		/// Gets or sets the thickness.
		/// </summary>
		/// <value>The thickness.</value>
		double Thickness { get; set;}

		/// <summary>
		/// Gets or sets a value indicating whether the connection will try to avoid node collisions.
		/// </summary>
		bool IsAvoidingCollisions{ get; set;}
		#endregion

		#region Methods

		/// <summary>
		/// Locks this instance.
		/// </summary>
		void Lock();

		/// <summary>
		/// Invalidates the path.
		/// </summary>
		void InvalidatePath();

		/// <summary>
		/// Renders the path.
		/// </summary>
		/// <param name="updateLabels">if set to <c>true</c> [update labels].</param>
		void RenderPath(bool updateLabels);
		#endregion
	}
	#endregion


	#region IConnectionPoint
	/// <summary>
	/// Denfines how a connection is connected to a given node.
	/// </summary>
	public interface IConnectionPoint
	{
		#region Events

		/// <summary>
		/// Occurs when render position has changed.
		/// </summary>
		event EventHandler RenderPositionChanged;

		/// <summary>
		/// Occurs when relinked.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<IConnectionPoint,ConnectionPointState>> Relinked;
		#endregion

		#region Properties

		/// <summary>
		/// Gets the parent connection.
		/// </summary>
		/// <value>The parent connection.</value>
		IConnection Connection { get;}

		/// <summary>
		/// Gets or sets the node connected to this connection endpoint.
		/// </summary>
		/// <value>The node connected to this connection endpoint.</value>
		INode ConnectedNode { get; set;}
		
		/// <summary>
		/// Gets or sets the index of the connector to which this connecion point is linked.
		/// </summary>
		/// <value>The index of the connector to which this connecion point is linked.</value>
		int ConnectorIndex { get; set;}

		/// <summary>
		/// Gets or sets the connection point position.
		/// </summary>
		/// <value>The connection point position.</value>
		Point Position { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is ready.
		/// </summary>
		/// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
		bool IsReady { get;}

		/// <summary>
		/// Gets the render position.
		/// </summary>
		/// <value>The render position.</value>
		Point RenderPosition { get;}

		/// <summary>
		/// Gets the connector.
		/// </summary>
		/// <value>The connector.</value>
		IConnector Connector { get; }
		#endregion

		#region Methods

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		/// <param name="connection">The connection.</param>
		void Initialize(IConnection connection);

		/// <summary>
		/// Releases this instance.
		/// </summary>
		void Release();

		/// <summary>
		/// Invalidates this instance.
		/// </summary>
		/// <param name="force">if set to <c>true</c> [force].</param>
		void Invalidate(bool force);

		/// <summary>
		/// Connects the to node only if a node is under the connection point.
		/// </summary>
		/// <param name="container">The container.</param>
		/// <param name="rect">The rect.</param>
		/// <returns><c>true</c> if connected; otherwise, <c>false</c>.</returns>
		bool ConnectByVisualIntersection(UIElement container, Rect rect);
		#endregion
	}
	#endregion
	#region IConnector
	/// <summary>
	/// Represents a connector in a node.
	/// </summary>
	public interface IConnector
	{
		#region Properties
		/// <summary>
		/// Gets or sets the direction.
		/// </summary>
		/// <value>The direction.</value>
		ConnectorDirection Direction { get; set;}
		/// <summary>
		/// Gets the connections connected to this connector.
		/// </summary>
		/// <value>The connections.</value>
		ConnectionCollection Connections { get; }

		/// <summary>
		/// Gets the node.
		/// </summary>
		/// <value>The node.</value>
		INode Node { get; }

		/// <summary>
		/// Gets the connector's center.
		/// </summary>
		/// <value>The center.</value>
		Point Center { get;}

		/// <summary>
		/// Gets or sets the visibility.
		/// </summary>
		/// <value>The visibility.</value>
		Visibility Visibility { get;set;}
	
		#endregion

		#region Methods

		/// <summary>
		/// Calculates the position.
		/// </summary>
		/// <param name="connectionPoint">The connection point.</param>
		/// <returns>The calculated position.</returns>
		Point CalculatePosition(IConnectionPoint connectionPoint);

		/// <summary>
		/// Initializes the specified node.
		/// </summary>
		/// <param name="node">The node.</param>
		void Initialize(INode node);
		#endregion
	}
	#endregion


	#region IPathCalculator
	/// <summary>
	/// Defines a path calculator.
	/// </summary>
	public interface IPathCalculator
	{
		/// <summary>
		/// Calculates the path.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="job">The calculation job.</param>
		/// <returns>The calculated path data.</returns>
		PathData CalculatePath(IConnection connection, PathCalculationJob job);
	}
	#endregion	
	#region IPathRenderer
	/// <summary>
	/// Defines a path renderer.
	/// </summary>
	public interface IPathRenderer
	{
		/// <summary>
		/// Renders the path of a connection.
		/// </summary>
		/// <param name="connection">The connection to be rendered.</param>
		/// <param name="path">The path.</param>
		/// <param name="sourceDecoratorSize">Size of the source decorator.</param>
		/// <param name="sinkDecoratorSize">Size of the sink decorator.</param>
		/// <returns>The rendered path visual.</returns>
		PathVisual RenderPath(IConnection connection, PathData path, double sourceDecoratorSize, double sinkDecoratorSize);
	}
	#endregion
}

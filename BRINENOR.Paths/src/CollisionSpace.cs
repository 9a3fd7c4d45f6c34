using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;

namespace BRINENOR.Paths
{
	/// <summary>
	/// Allows the calculation of the best route from A to B, taking into account different obstacles,
	/// in rectangular two-dimensional space.
	/// </summary>
	/// <seealso cref="Timeout"/>
	/// <example>
	/// <para>The following example shows how to use the <see cref="CollisionSpace"/>
	/// to find a path from point A to B, avoiding obstacles:</para>
	/// <code>
	/// CollisionSpace cs = new CollisionSpace();
	/// var path = cs.FindBestPath(
	///     new Point(0.0, 90.0), new Point(0.0, 90.0),
	///     new Point(200.0, 60.0), new Point(200.0, 60.0),
	///     new[] { 
	///     new Rect(40.0, 100.0, 40.0, 40.0),
	///     new Rect(100.0, 100.0, 30.0, 30.0),
	///     new Rect(40.0, 80.0, 30.0, 20.0) });
	///
	/// // ignoring the error handling...
	/// MessageBox.Show("Result: " + String.Join(", ", path.Select(x => "(" + x.X + ", " + x.Y + ")").ToArray()));
	/// </code>
	/// </example>
	public sealed class CollisionSpace
	{
		/// <summary>
		/// Represents a node within the graph.
		/// </summary>
		private sealed class CollisionNode : GraphNode
		{
			/// <summary>Gets or sets the position of the node.</summary>
			/// <value>The position of the node.</value>
			public Point Position { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether this <see cref="CollisionNode"/>
			/// is the source or sink node.
			/// </summary>
			/// <value>
			/// <see langword="true"/> if this <see cref="CollisionNode"/> is the source or sink node;
			/// otherwise, <see langword="false"/>.
			/// </value>
			public bool IsSourceOrSink { get; set; }
		}

		/// <summary>
		/// A graph pathfinder adapted to this collision space.
		/// </summary>
		private sealed class CollisionGraphPathfinder : GraphPathfinder
		{
			/// <summary>
			/// Additional costs for change the direction.
			/// </summary>
			private const double AdditionalCostsForChangeDirection = 10000;

			/// <summary>
			/// The related collision space.
			/// </summary>
			private readonly CollisionSpace _collisionSpace;

			/// <summary>
			/// The start time of the pathfinding.
			/// </summary>
			private DateTime _startTime;

			/// <summary>Gets or sets the sink position.</summary>
			/// <value>The sink position.</value>
			public Point SinkPosition { get; set; }

			/// <summary>
			/// The position of the last handled node.
			/// </summary>
			private Point _lastPosition = new Point(Double.NaN, Double.NaN);

			/// <summary>
			/// The position of the last handled nodes predecessor.
			/// </summary>
			private Point _lastPredecessorPosition = new Point(Double.NaN, Double.NaN);

			/// <summary>
			/// Initializes a new instance of the <see cref="CollisionGraphPathfinder" /> class.
			/// </summary>
			/// <param name="collisionSpace">The collision space.</param>
			public CollisionGraphPathfinder(CollisionSpace collisionSpace)
			{
				_collisionSpace = collisionSpace;
			}

			/// <summary>
			/// Estimates the costs for a node to the sink node.
			/// </summary>
			/// <param name="node">The node to estimate the costs to the sink.</param>
			/// <returns>The estimated costs for the node to the sink.</returns>
			protected override double EstimateCosts(GraphNode node)
			{
				Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

				var collisionNode = (CollisionNode)node;

				// Distance to the sink is weighted by two, so the estimate can exceed the real
				// remaining length and the search favours nodes nearer the sink over strictly
				// shortest routes.
				double horizontalCosts = 2 * Math.Abs(collisionNode.Position.X - SinkPosition.X);
				double verticalCosts = 2 * Math.Abs(collisionNode.Position.Y - SinkPosition.Y);
				return horizontalCosts + verticalCosts;
			}

			/// <summary>
			/// Calculates the pathfinding costs for the edge between the current node and the target node.
			/// </summary>
			/// <param name="edge">The edge between the current and the target node.</param>
			/// <param name="node">The target node.</param>
			/// <returns>The costs of the pathfinding step.</returns>
			protected override double CalculatePathEdgeCosts(GraphEdge edge, GraphNode node)
			{
				Contract.Requires<ArgumentNullException>(edge != null, "Edge cannot be null.");
				Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

				var collisionNode = (CollisionNode)node;
				var node1 = (CollisionNode)edge.Node1;
				var node2 = (CollisionNode)edge.Node2;

				// do not use "Double.PositiveInfinity" as this could blow up the calculation
				double costs = 10000000;
				// Edges touching the source or sink node cost nothing, whatever the actual
				// distance from the real endpoint to its grid entry point.
				if (node1.IsSourceOrSink || node2.IsSourceOrSink)
				{
					// Note: These are valid nodes, so they do not consume anything
					costs = 0;
				}
				else
				{
					var position1 = node1.Position;
					var position2 = node2.Position;

					// Padding nodes sit at infinity, so edges to them fail this test and keep the
					// large fixed cost instead of being usable.
					bool isValidPath = position1.X.IsNumber()
					                   && position2.X.IsNumber()
					                   && position1.Y.IsNumber()
					                   && position2.Y.IsNumber()
					                   && !CollisionDetector.IsColliding(position1, position2, _collisionSpace.Objects);
					if (isValidPath)
					{
						// A step counts as straight only if the target node shares X (or Y) with
						// both the last handled node and its predecessor; anything else adds the
						// turn penalty, which dwarfs typical lengths so fewer bends win over
						// shorter routes.
						bool changesDirection = !(collisionNode.Position.X == _lastPosition.X
						                          && collisionNode.Position.X == _lastPredecessorPosition.X)
						                        && !(collisionNode.Position.Y == _lastPosition.Y
						                             && collisionNode.Position.Y == _lastPredecessorPosition.Y);
						costs = Extensions.GetLength(position1, position2);

						if (changesDirection)
						{
							costs += AdditionalCostsForChangeDirection;
						}
					}
				}
				return costs;
			}

			protected override void OnPathCalculating()
			{
				// Timeout is measured from this moment, once per search.
				_startTime = DateTime.Now;
				base.OnPathCalculating();
			}

			protected override void OnNodeHandling(GraphNode node, GraphNode predecessor)
			{
				Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

				var predecessorNode = (CollisionNode)predecessor;
				var currentNode = (CollisionNode)node;
				// These positions feed the turn test in CalculatePathEdgeCosts for the edges
				// evaluated next.
				_lastPosition = currentNode.Position;
				if (predecessorNode != null)
					_lastPredecessorPosition = predecessorNode.Position;

				if (_collisionSpace.Timeout != null)
				{
					// Checked on every node handling, so an overrun search throws TimeoutException
					// out of FindBestPath, whose FinishPathFinding still detaches the source and
					// sink edges.
					if (_collisionSpace.Timeout.Value < DateTime.Now - _startTime)
					{
						throw new TimeoutException();
					}
				}
				base.OnNodeHandling(node, predecessor);
			}
		}

		/// <summary>The number of objects the collision space is able to contain.</summary>
		private int _objectsCapacity;

		/// <summary>
		/// The collision graph.
		/// </summary>
		private readonly Graph _graph;

		/// <summary>
		/// The collision nodes.
		/// </summary>
		private readonly List<CollisionNode> _nodes;

		/// <summary>
		/// The collision nodes as two-dimensional array.
		/// </summary>
		private CollisionNode[,] _nodesArray;

		/// <summary>
		/// The objects.
		/// </summary>
		private IList<Rect> _objects;

		/// <summary>
		/// The edge towards the source node.
		/// </summary>
		private readonly GraphEdge _sourceEdge;

		/// <summary>
		/// The source node.
		/// </summary>
		private readonly CollisionNode _sourceNode;

		/// <summary>
		/// The edge towards the sink node.
		/// </summary>
		private readonly GraphEdge _sinkEdge;

		/// <summary>
		/// The sink node.
		/// </summary>
		private readonly CollisionNode _sinkNode;

		/// <summary>
		/// The pathfinder.
		/// </summary>
		private readonly CollisionGraphPathfinder _pathfinder;

		#region Properties

		/// <summary>Gets or sets the timeout.</summary>
		/// <value>The timeout.</value>
		public TimeSpan? Timeout { get; set; }

		/// <summary>
		/// Gets the objects.
		/// </summary>
		/// <value>The objects.</value>
		public IEnumerable<Rect> Objects
		{
			get { return _objects; }
		}

		/// <summary>
		/// Gets the objects count.
		/// </summary>
		/// <value>The objects count.</value>
		public int ObjectsCount
		{
			get { return _objects.Count; }
		}

		/// <summary>
		/// Gets the total objects capacity.
		/// </summary>
		/// <value>The objects capacity.</value>
		public int ObjectsCapacity
		{
			get { return _objectsCapacity; }
		}

		#endregion

		#region Constructors & Private Setups

		/// <summary>
		/// Initializes a new instance of the <see cref="CollisionSpace" /> class.
		/// </summary>
		public CollisionSpace()
			: this(2)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CollisionSpace"/> class.
		/// </summary>
		/// <param name="objectsCapacity">The capacity of objects to calculated, and for usage memory.</param>
		public CollisionSpace(int objectsCapacity)
		{
			// At least two so the grid always has room for the source and sink coordinates
			// alongside box edges.
			Contract.Requires<ArgumentException>(objectsCapacity > 1, "Capacity must be greater than one.");

			_graph = new Graph();
			_nodes = new List<CollisionNode>();
			_objects = new List<Rect>();

			_sourceEdge = new GraphEdge();
			_sourceNode = new CollisionNode { IsSourceOrSink = true };

			_sinkEdge = new GraphEdge();
			_sinkNode = new CollisionNode { IsSourceOrSink = true };

			_objectsCapacity = objectsCapacity;

			_pathfinder = new CollisionGraphPathfinder(this);

			CreateGraph();
		}

		/// <summary>
		/// Creates the graph and the graph nodes.
		/// </summary>
		private void CreateGraph()
		{
			// Each box contributes two coordinates per axis and source and sink one each, so
			// capacity 2 gives a 6 by 6 grid of 36 nodes.
			int graphDimension = (_objectsCapacity * 2) + 2;
			_graph.Nodes.Clear();
			_nodesArray = new CollisionNode[graphDimension, graphDimension];
			_nodes.Clear();
			CreateGraphNodes(graphDimension);
			CreateGraphEdges(graphDimension);

			// Source and sink join the graph last and are wired to grid nodes per search, not
			// here.
			_graph.Nodes.Add(_sourceNode);
			_graph.Nodes.Add(_sinkNode);
		}

		/// <summary>
		/// Creates the graph nodes.
		/// </summary>
		private void CreateGraphNodes(int graphDimension)
		{
			for (int nodesY = 0; nodesY < graphDimension; nodesY++)
			{
				for (int nodesX = 0; nodesX < graphDimension; nodesX++)
				{
					// Note: Generate in arrays by X-Y order for nicer code further down the list
					var node = new CollisionNode();
					// Stored as [column X, row Y] so neighbouring indices below match neighbours
					// in the plane.
					_nodesArray[nodesX, nodesY] = node;
					_nodes.Add(node);
					_graph.Nodes.Add(node);
				}
			}
		}

		/// <summary>
		/// Creates the logical graph edges to link each node with its right and its bottom neighbour.
		/// </summary>
		/// <param name="graphDimension">The graph dimension, normlaly two times the capacity plus two.</param>
		private void CreateGraphEdges(int graphDimension)
		{
			// The last row and column link only along themselves, so every grid neighbour pair is
			// linked exactly once.
			for (int nodesY = 0; nodesY < graphDimension; nodesY++)
			{
				for (int nodesX = 0; nodesX < graphDimension; nodesX++)
				{
					var node1 = _nodesArray[nodesX, nodesY];

					// connect right
					if (nodesX + 1 < graphDimension)
						GraphEdge.ConnectNodes(node1, _nodesArray[nodesX + 1, nodesY]);
					// connect bottom
					if (nodesY + 1 < graphDimension)
						GraphEdge.ConnectNodes(node1, _nodesArray[nodesX, nodesY + 1]);
				}
			}
		}

		#endregion

		#region Path Finding & Helper Methods

		/// <summary>
		/// Calculates the best path from <paramref name="source"/> to <paramref name="sink"/>.
		/// The result is a list of points that travel accross the source, all bends and the sink on the way.
		/// </summary>
		/// <param name="source">The source point.</param>
		/// <param name="outerSource">The outer source point.</param>
		/// <param name="sink">The sink point.</param>
		/// <param name="outerSink">The outer sink point.</param>
		/// <param name="objects"> An array which contains all boxes where no line shall pass.</param>
		/// <returns>A list of points which describe the path.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="objects" /> is <see langword="null" />.
		/// </exception>
		public IList<Point> FindBestPath(Point source, Point outerSource, Point sink, Point outerSink,
		                                         IList<Rect> objects)
		{
			Contract.Requires<ArgumentNullException>(objects != null, "Objects cannot be null.");

			// Must run before the search: it places grid nodes and attaches the real source and
			// sink.
			PreparePathFinding(objects, source, sink, outerSource, outerSink);

			IList<Point> result = null;
			try
			{
				IList<GraphNode> foundPath = _pathfinder.FindShortestPath(_graph, _sourceNode, _sinkNode);
				if (foundPath != null)
				{
					result = foundPath.OfType<CollisionNode>().Select(x => x.Position).ToList();
				}
			}
			finally
			{
				// Detaches the source and sink so the next call can reconnect them, also after a
				// timeout; without it stale edges would pile up on grid nodes.
				FinishPathFinding();
			}

			return result;
		}

		/// <summary>
		/// Prepares the path finding and the graph space.
		/// </summary>
		private void PreparePathFinding(IList<Rect> objects, Point source, Point sink,
		                                Point outerSource, Point outerSink)
		{
			_objects = objects;
			UpdateGraph(objects.Count);
			UpdateGraphPositions(objects, outerSource, outerSink);

			// use outer positions to find the entry and end
			var startNode = _nodes.First(x => x.Position == outerSource);
			var endNode = _nodes.First(x => x.Position == outerSink);

			// set the sink node to the final sink position, but ensure that it is connected to the critical edge
			_sinkNode.Position = sink;
			// The sink node holds the real end point, but the search only reaches it through the
			// grid node at the outer sink.
			_sinkEdge.Connect(_sinkNode, endNode);

			// set the source node position to source (the real source) and connect to critical point
			_sourceNode.Position = source;
			_sourceEdge.Connect(_sourceNode, startNode);

			// a path finder and the heuristic for the shortest path algorithm are coordinated with the connectors
			_pathfinder.SinkPosition = sink;
		}

		/// <summary>
		/// Resets any changes done by preparing the path finding.
		/// </summary>
		private void FinishPathFinding()
		{
			// reset edges to nodes (remove modifications done to render a path)
			_sourceEdge.Reset();
			_sinkEdge.Reset();
		}

		/// <summary>
		/// Updates the graph capacity if required.
		/// </summary>
		/// <param name="targetCount">The target number of objects.</param>
		private void UpdateGraph(int targetCount)
		{
			// Capacity doubles until it fits, then the whole grid is rebuilt; it never shrinks.
			// Example: capacity 2 with 5 boxes becomes 8.
			if (_objectsCapacity < targetCount)
			{
				// regrow until the target capacity is met
				while (_objectsCapacity < targetCount)
				{
					_objectsCapacity *= 2;
				}
				CreateGraph();
			}
		}

		/// <summary>
		/// Updates the graph nodes positions.
		/// </summary>
		private void UpdateGraphPositions(IEnumerable<Rect> objects, Point source, Point sink)
		{
			double[] sortedYValues = GetSortedYValues(objects, source, sink);
			double[] sortedXValues = GetSortedXValues(objects, source, sink);
			int graphDimension = (_objectsCapacity * 2) + 2;
			for (int nodesYIndex = 0; nodesYIndex < graphDimension; nodesYIndex++)
			{
				for (int nodesXIndex = 0; nodesXIndex < graphDimension; nodesXIndex++)
				{
					// NOTE: It's possible that nodes are null due to the fact that the grapz has too far
					// many nodes for the current purpose, so it's intentonally left empty!
					var node = _nodesArray[nodesXIndex, nodesYIndex];
					if (node != null)
					{
						// Duplicate coordinates are removed, so fewer values than grid slots
						// remain; surplus nodes are parked at infinity.
						if (nodesXIndex < sortedXValues.Length
						    && nodesYIndex < sortedYValues.Length)
						{
							node.Position = new Point(
								sortedXValues[nodesXIndex],
								sortedYValues[nodesYIndex]);
						}
						else
						{
							// INFO: "Double.PositiveInfinity" ensures that no path goes this node, but there is a connection
							node.Position = new Point(Double.PositiveInfinity, Double.PositiveInfinity);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets an array of all Y Values of the given objects, sorted ascending.
		/// </summary>
		private static double[] GetSortedYValues(IEnumerable<Rect> objects, Point source, Point sink)
		{
			List<double> values = new List<double>();

			values.Add(source.Y);
			values.Add(sink.Y);

			foreach (var r in objects)
			{
				values.Add(r.Top);
				values.Add(r.Bottom);
			}

			// Sorting before Distinct keeps neighbouring grid columns in ascending spatial order.
			return values.OrderBy(x => x).Distinct().ToArray();
		}

		/// <summary>
		/// Gets an array of all X Values of the given objects, sorted ascending.
		/// </summary>
		private static double[] GetSortedXValues(IEnumerable<Rect> objects, Point source, Point sink)
		{
			List<double> values = new List<double>();

			values.Add(source.X);
			values.Add(sink.X);

			foreach (var r in objects)
			{
				values.Add(r.Left);
				values.Add(r.Right);
			}

			return values.OrderBy(x => x).Distinct().ToArray();
		}
		#endregion

	}
}

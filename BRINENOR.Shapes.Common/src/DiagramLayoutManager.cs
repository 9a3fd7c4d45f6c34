using System.Diagnostics.Contracts;
using System.Threading;
using BRINENOR.Shapes.Common.Connections;

namespace BRINENOR.Shapes.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Layout;
    using Utils;

    /// <summary>
    /// Represents a manager that arranges the layout of a diagram.
    /// </summary>
    public sealed class DiagramLayoutManager
    {
        #region Private Fields

        /// <summary>
        /// Maps diagram nodes to their layout-graph nodes. It is filled only by PrepareNodes and
        /// cleared on each ApplyLayout.
        /// </summary>
        private readonly Dictionary<INode, GraphNode> _relatedNodes;
        /// <summary>
        /// Maps connections to their layout edges so port orientations can be read back after
        /// arranging.
        /// </summary>
        private readonly Dictionary<IConnection, GraphEdge> _relatedEdges;
        private ILayout _layout;
        private IDiagram _diagram;

        #endregion

        #region Public Properties

        public ILayout Layout
        {
            get { return _layout; }
            private set { _layout = value; }
        }

        public IDiagram Diagram
        {
            get { return _diagram; }
            private set { _diagram = value; }
        }

        /// <summary>
        /// Added to every arranged node position after the layout is shifted so that its top-left
        /// corner lies at the origin.
        /// </summary>
        public Point PositionOffset { get; set; }

        #endregion

        #region Constructors and Destructors

        public DiagramLayoutManager(IDiagram diagram, ILayout layout)
        {
            Contract.Requires<ArgumentNullException>(diagram != null, "Diagram cannot be null.");
            Contract.Requires<ArgumentNullException>(layout != null, "Layout cannot be null.");
            _relatedNodes = new Dictionary<INode, GraphNode>();
            _relatedEdges = new Dictionary<IConnection, GraphEdge>();
            Layout = layout;
            Diagram = diagram;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Runs a full layout pass and returns the bounding size of the arranged interactive nodes,
        /// or Size.Empty if there are none. Connections are locked during the pass and their paths
        /// are invalidated afterwards, so routes get rebuilt for the new positions.
        /// </summary>
        public Size ApplyLayout()
        {
            var layoutSize = Size.Empty;
            // Locks on the instance so that concurrent calls cannot interleave the clearing and
            // refilling of the shared maps.
            lock (this)
            {
                _relatedNodes.Clear();
                _relatedEdges.Clear();
                Diagram.Connections.Foreach(x => x.Lock());
                layoutSize = ApplyLayoutInternal();
                Diagram.Connections.Foreach(x => x.InvalidatePath());
            }
            return layoutSize;
        }

        #endregion

        #region Methods

        private Size ApplyLayoutInternal()
        {
            // Shapes that belong to composite nodes are left out of the graph, so only top-level
            // nodes and connections get arranged.
            var compositionedShapes =
                Diagram.Nodes.OfType<ICompositeNode>().SelectMany(x => x.Shapes).ToList();
            var graph = new Graph();
            PrepareNodes(graph, compositionedShapes);
            PrepareConnections(graph, compositionedShapes);
            // The order matters: nodes must be in the graph before edges look them up, and edges
            // are read back only after Arrange sets their port orientations.
            Layout.Arrange(graph);
            ArrangeConnections();
            return ArrangeNodeAndCalculateSize();
        }

        /// <summary>
        /// Computes the bounding box of the arranged nodes, then shifts the nodes so the box's
        /// top-left lands on PositionOffset. For example, nodes at X = 50 and X = 120 (width 30)
        /// with offset X = 10 give width 100 and positions 10 and 80.
        /// </summary>
        private Size ArrangeNodeAndCalculateSize()
        {
            var arrangedSize = Size.Empty;
            // Without this check an empty map would leave min and max at their extremes and
            // produce a meaningless size.
            if (_relatedNodes.Count() > 0)
            {
                var minX = Double.MaxValue;
                var maxX = Double.MinValue;
                var minY = Double.MaxValue;
                var maxY = Double.MinValue;
                foreach (var relation in _relatedNodes)
                {
                    var graphNode = relation.Value;
                    minX = Math.Min(minX, graphNode.X);
                    minY = Math.Min(minY, graphNode.Y);
                    maxX = Math.Max(maxX, graphNode.X + graphNode.Width);
                    maxY = Math.Max(maxY, graphNode.Y + graphNode.Height);
                }
                arrangedSize = new Size(maxX - minX, maxY - minY);
                var offsetX = -minX + PositionOffset.X;
                var offsetY = -minY + PositionOffset.Y;
                foreach (var relation in _relatedNodes)
                {
                    var graphNode = relation.Value;
                    if (graphNode != null && relation.Key != null)
                    {
                        relation.Key.Position = new Point(graphNode.X + offsetX, graphNode.Y + offsetY);
                    }
                }
            }
            return arrangedSize;
        }

        private void ArrangeConnections()
        {
            foreach (var relation in _relatedEdges)
            {
                var graphEdge = relation.Value;
                if (graphEdge != null)
                {
                    var connection = relation.Key;
                    if (connection != null)
                    {
                        // Sink and source connector indices are each moved to the centre connector
                        // on the side the layout picked.
                        ArrangeConnectionPoint(graphEdge.SinkPortOrientation, connection.Sink);
                        ArrangeConnectionPoint(graphEdge.SourcePortOrientation, connection.Source);
                    }
                }
            }
        }

        /// <summary>
        /// Tries to change the index of the given connection point, so that it
        /// is connected to the appropriate connector of its connected node.
        /// It uses the port orientation to keep the flow of connections in
        /// the correct order.
        /// i.e. It must be avoided that the order of connections is e.g.:
        ///  left -> right and right -> left
        ///  top -> top and bottom -> bottom
        ///  the result can be that an edge from left to right lies behind
        ///  the node, because of the already existing edge from right to left.
        /// </summary>
        /// <param name="portOrientation">The node's port orientation.</param>
        /// <param name="connectionPoint">The connection point that is going to be changed.</param>
        private static void ArrangeConnectionPoint(GraphNodePortOrientation portOrientation,
          IConnectionPoint connectionPoint)
        {
            if (connectionPoint.ConnectedNode != null)
            {
                int newIndex = GetConnectorIndex(connectionPoint.ConnectedNode, portOrientation);
                // A node without a centre connector on that side keeps its current connector
                // index.
                if (newIndex >= 0)
                {
                    connectionPoint.ConnectorIndex = newIndex;
                }
            }
        }

        private void PrepareNodes(Graph graph, IEnumerable<IShape> compositionedShapes)
        {
            foreach (var node in Diagram.Nodes)
            {
                if (node != null && !compositionedShapes.Contains(node))
                {
                    // Added as interactive nodes (false). Their mapping lets the final positions
                    // be written back.
                    var graphNode = graph.AddNode(node.Bounds, false);
                    _relatedNodes.Add(node, graphNode);
                }
            }
        }

        private void PrepareConnections(Graph graph, IEnumerable<IShape> compositionedShapes)
        {
            foreach (var connection in Diagram.Connections)
            {
                // Connections with an unconnected end are skipped and get no edge.
                if (connection != null
                          && !compositionedShapes.Contains(connection)
                          && connection.Source.ConnectedNode != null
                          && connection.Sink.ConnectedNode != null)
                {
                    var sourceGraphNode = GetRelatedGraphNode(graph, connection.Source.ConnectedNode);
                    var sinkGraphNode = GetRelatedGraphNode(graph, connection.Sink.ConnectedNode);
                    _relatedEdges.Add(connection, graph.AddEdge(sourceGraphNode, sinkGraphNode));
                }
            }
        }

        /// <summary>
        /// Endpoints that are not in the map, such as composite parts, get a new non-interactive
        /// graph node each time. These nodes are not recorded, so they are never repositioned.
        /// </summary>
        private GraphNode GetRelatedGraphNode(Graph graph, INode node)
        {
            GraphNode relatedNode = null;
            _relatedNodes.TryGetValue(node, out relatedNode);
            // Create noninteractive node if it doesnt exist.
            if (relatedNode == null)
            {
                relatedNode = graph.AddNode(node.Bounds, true);
            }
            return relatedNode;
        }

        /// <summary>
        /// Find the index of the connector according to the port orientation.
        /// </summary>
        /// <param name="node">The node whose connector is needed.</param>
        /// <param name="orientation">The node's port orientation.</param>
        /// <returns>-1 if no connector is found, >= 0 otherwise.</returns>
        private static int GetConnectorIndex(INode node, GraphNodePortOrientation orientation)
        {
            int connectorIndex = -1;
            var connector = GetConnector(node, orientation);
            if (connector != null)
            {
                connectorIndex = node.Connectors.IndexOf(connector);
            }
            return connectorIndex;
        }

        /// <summary>
        /// Finds the connector of a node according to the port orientation.
        /// </summary>
        /// <param name="node">The node whose connector is needed.</param>
        /// <param name="orientation">The node's port orientation.</param>
        private static IConnector GetConnector(INode node, GraphNodePortOrientation orientation)
        {
            IConnector connector = null;
            // Orientations other than the four sides yield null, which becomes index -1.
            switch (orientation)
            {
                case GraphNodePortOrientation.Bottom:
                    connector = node.GetConnectorCenterBottom();
                    break;
                case GraphNodePortOrientation.Left:
                    connector = node.GetConnectorCenterLeft();
                    break;
                case GraphNodePortOrientation.Right:
                    connector = node.GetConnectorCenterRight();
                    break;
                case GraphNodePortOrientation.Top:
                    connector = node.GetConnectorCenterTop();
                    break;
            }
            return connector;
        }

        #endregion
    }
}

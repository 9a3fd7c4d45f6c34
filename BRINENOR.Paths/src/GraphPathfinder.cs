using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace BRINENOR.Paths
{
    /// <summary>
    /// The main class to calculate pathes inside a graph.
    /// This pathfinder works with the A* algorithm to calculate points between two points which may be connected with multiple edges.
    /// </summary>
    public class GraphPathfinder
    {
        /// <summary>
        /// Represents one step (node) within the pathfinding.
        /// </summary>
        private sealed class NodeItem : IComparable<NodeItem>
        {
            /// <summary>Gets or sets the predecessor.</summary>
            /// <value>The predecessor.</value>
            public NodeItem Predecessor
            {
                get;
                set;
            }

            /// <summary>Gets or sets the F-costs.</summary>
            /// <value>The F-costs.</value>
            public double FCosts
            {
                get;
                set;
            }

            /// <summary>Gets or sets the G-costs.</summary>
            /// <value>The G-costs.</value>
            public double GCosts
            {
                get;
                set;
            }

            /// <summary>Gets or sets the H-costs.</summary>
            /// <value>The H-costs.</value>
            public double HCosts
            {
                get;
                set;
            }

            /// <summary>Gets or sets a value indicating whether this <see cref="NodeItem"/> is visited.</summary>
            /// <value><see langword="true"/> if visited; otherwise, <see langword="false"/>.</value>
            public bool IsVisited
            {
                get;
                set;
            }

            /// <summary>
            /// Gets the node.
            /// </summary>
            /// <value>The node.</value>
            public GraphNode Node
            {
                get;
                private set;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="NodeItem" /> class.
            /// </summary>
            /// <param name="node">The node.</param>
            public NodeItem(GraphNode node)
            {
                Node = node;
                // The node's Tag is how the search maps graph nodes back to their bookkeeping
                // items; anything else stored in Tag is overwritten during a search.
                Node.Tag = this;
                // Unscored items start at a large finite value so they sort behind scored ones but
                // are not taken for the infinite no-path marker.
                FCosts = Int32.MaxValue;
            }

            /// <summary>
            /// Gets the node item for a given graph node.
            /// </summary>
            /// <param name="node">The node.</param>
            /// <returns>The node item.</returns>
            [ContractVerification(false)]
            public static NodeItem GetNodeItem(GraphNode node)
            {
                return (NodeItem)node.Tag;
            }

            /// <summary>Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.</summary>
            /// <returns>A signed number indicating the relative values of this instance and the <paramref name="other" /> parameter.Number Description Less than zeroThis instance precedes <paramref name="other" /> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other" />. Greater than zeroThis instance follows <paramref name="other" /> in the sort order. </returns>
            /// <param name="other">An object to compare with this instance.</param>
            public int CompareTo(NodeItem other)
            {
                if (other == null)
                {
                    // A null is treated as equal rather than ordered first or last.
                    return 0;
                }

                return FCosts.CompareTo(other.FCosts);
            }
        }

        /// <summary>
        /// Tries to calculate the path from a start node to a target node and gets the shortest path.
        /// </summary>
        /// <param name="graph">
        /// The graph to find a path in. The start node and the end node must be present in the list of nodes of this graph.
        /// </param>
        /// <param name="startNode">The start node.</param>
        /// <param name="targetNode">The target node.</param>
        /// <returns>The nodes to path to calculate to the shortest path and <see langword="null" />, if no path is found.</returns>
        public IList<GraphNode> FindShortestPath(Graph graph, GraphNode startNode, GraphNode targetNode)
        {
            Contract.Requires<ArgumentNullException>(graph != null, "Graph cannot be null.");
            Contract.Requires<ArgumentNullException>(startNode != null, "Start node cannot be null.");
            Contract.Requires<ArgumentNullException>(targetNode != null, "Target node cannot be null.");
            if (!graph.Nodes.Contains(startNode))
            {
                throw new ArgumentException("Start Node not in node collection.");
            }
            if (!graph.Nodes.Contains(targetNode))
            {
                throw new ArgumentException("Target Node not in node collection.");
            }

            OnPathCalculating();

            // initialize algorithm
            NodeItem resultNode = null;

            foreach (var node in graph.Nodes)
            {
                if (node != null)
                {
                    // Clears bookkeeping from a previous search; a null Tag marks a node as not
                    // yet seen.
                    node.Tag = null;
                }
            }
            bool foundPath = false;

            // List<T> is faster than ICollection<T>!
            var openList = new List<NodeItem>(new[] { new NodeItem(startNode) });

            // first case: open list is empty -> no path available
            while (openList.Count > 0)
            {
                // second case: start == target
                var currentNode = openList.GetAndRemoveFirstItem();

                // No further nodes available? Then, no path possible.
                if (currentNode == null || Double.IsPositiveInfinity(currentNode.FCosts))
                {
                    break;
                }

                if (currentNode.Node == targetNode)
                {
                    foundPath = true;
                    resultNode = currentNode;
                    break;
                }

                Traverse(openList, currentNode);
            }

            IList<GraphNode> path = null;
            if (foundPath)
            {
                path = CalculatePath(resultNode);
                OnPathCalculated(path);
            }

            return path;
        }

        /// <summary>
        /// Calculates the path based on the given node.
        /// </summary>
        /// <param name="currentNode">The current node.</param>
        /// <returns>A collection containing all nodes from the target node up to the start node.</returns>
        private static IList<GraphNode> CalculatePath(NodeItem currentNode)
        {
            var path = new List<GraphNode>();
            while (currentNode != null)
            {
                path.Insert(0, currentNode.Node);
                currentNode = currentNode.Predecessor;
            }
            return path;
        }

        /// <summary>
        /// This method gets executed when a edge should be handled.
        /// </summary>
        /// <param name="openList">The open list.</param>
        /// <param name="currentNode">The current node.</param>
        private void Traverse(List<NodeItem> openList, NodeItem currentNode)
        {
            var srcNode = currentNode.Node;
            // Called before neighbours are scored, so overrides see this node as the last handled
            // node while edge costs are computed; OnNodeHandled follows once it is visited.
            OnNodeHandling(srcNode, currentNode.Predecessor != null ? currentNode.Predecessor.Node : null);

            foreach (var edge in srcNode.Edges)
            {
                // get the second node from the connection, except the search node itself
                if (edge == null) continue;
                var nextNode = edge.Node1 != currentNode.Node ? edge.Node1 : edge.Node2;

                if (nextNode != null)
                {
                    // calculate the G-cost as the cost of its predecessor node plus the cost of the current connection
                    bool wasSeen = true;
                    // Here wasSeen is false for a node first seen now, so its costs are always
                    // set; a node already open is updated only if the new cost is not higher.
                    if (nextNode.Tag == null)
                    {
                        openList.Add(new NodeItem(nextNode));
                        wasSeen = false;
                    }

                    var nextItem = NodeItem.GetNodeItem(nextNode);
                    if (!nextItem.IsVisited)
                    {
                        // Cost is measured up to nextNode through this edge, added to the path cost
                        // so far.
                        var gCosts = CalculatePathEdgeCosts(edge, nextNode) + currentNode.GCosts;
                        if (!wasSeen || !(gCosts > nextItem.GCosts))
                        {
                            nextItem.HCosts = EstimateCosts(nextNode);
                            nextItem.GCosts = gCosts;
                            nextItem.FCosts = gCosts + nextItem.HCosts;
                            nextItem.Predecessor = currentNode;
                        }
                    }
                }
            }

            currentNode.IsVisited = true;
            OnNodeHandled(currentNode.Node, currentNode.Predecessor != null ? currentNode.Predecessor.Node : null);
        }

        /// <summary>
        /// Calculates the costs of the given edge towards the given node.
        /// </summary>
        /// <param name="edge">The edge to the node.</param>
        /// <param name="node">The target node.</param>
        /// <returns>The costs of the edge.</returns>
        protected virtual double CalculatePathEdgeCosts(GraphEdge edge, GraphNode node)
        {
            Contract.Requires<ArgumentNullException>(edge != null, "Edge cannot be null.");
            Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

            return edge.Costs;
        }

        /// <summary>
        /// Estimates the costs of the given node.
        /// </summary>
        /// <param name="node">The node to estimate the costs of.</param>
        /// <returns>The estimated costs.</returns>
        protected virtual double EstimateCosts(GraphNode node)
        {
            Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

            return 0;
        }

        /// <summary>
        /// Called when a node should be handled.
        /// </summary>
        /// <param name="node">The node to be handled.</param>
        /// <param name="predecessor">The predecessor node or <see langword="null" />, if there is no predecessor.</param>
        protected virtual void OnNodeHandling(GraphNode node, GraphNode predecessor)
        {
            Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");
        }

        /// <summary>
        /// Called when a node is handled.
        /// </summary>
        /// <param name="node">The node to be handled.</param>
        /// <param name="predecessor">The predecessor node or <see langword="null" />, if there is no predecessor.</param>
        protected virtual void OnNodeHandled(GraphNode node, GraphNode predecessor)
        {
            Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");
        }

        /// <summary>
        /// Handles pre-pathfinding logic.
        /// </summary>
        protected virtual void OnPathCalculating()
        {
        }

        /// <summary>
        /// called when a path has been successfully calculated.
        /// </summary>
        /// <param name="path">The path which has been calculated.</param>
        protected virtual void OnPathCalculated(IList<GraphNode> path)
        {
            Contract.Requires<ArgumentNullException>(path != null, "Path cannot be null.");
        }
    }
}

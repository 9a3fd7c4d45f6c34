#region Using directives

using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;

#endregion

namespace BRINENOR.Layout
{
    /// <summary>
    /// Represents a graph node.
    /// </summary>
    public class GraphNode
    {
        #region Private fields (4)

        /// <summary>
        /// The dictionary is created once and exposed as is, so algorithms share one mutable store
        /// per node.
        /// </summary>
        private readonly Dictionary<string, object> _meta = new Dictionary<string, object>();
        /// <summary>
        /// These lists are filled only through NotifyEdgeAssigned. The public properties wrap them
        /// read-only, so callers see later additions without being able to make them.
        /// </summary>
        private readonly List<GraphEdge> _edgesCollection = new List<GraphEdge>();
        private readonly List<GraphEdge> _outgoingEdgesCollection = new List<GraphEdge>();
        private readonly List<GraphEdge> _incomingEdgesCollection = new List<GraphEdge>();

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphNode"/> class.
        /// </summary>
        internal GraphNode()
        {
        }

        #endregion Constructors

        #region Public properties (7)

        /// <summary>
        /// Gets or sets whether this node is to be ignored in layouting.
        /// </summary>
        public bool Ignore { get; set; }

        /// <summary>
        /// The current X coordinate of the left bound of the node. Alter this value to move the node.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// The current Y coordinate of the upper bound of the node. Alter this value to move the node.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// The current height of the node. Alter this value to resize the node.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// The current width of the node. Alter this value to resize the node.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// A string used by layout algorithms to group nodes.
        /// </summary>
        public string GroupKey { get; set; }

        /// <summary>
        /// Meta data for the node. Layout algorithms may use this meta data to store information about the node.
        /// </summary>
        public Dictionary<string, object> Meta
        {
            get { return _meta; }
        }

        /// <summary>
        /// Gets all the edges of the node.
        /// </summary>
        public GraphEdgeCollection Edges
        {
            get
            {
                // Created lazily and cached. The wrapper reflects the live list, so one instance
                // stays valid as edges are added.
                if (_edges == null)
                {
                    _edges = new GraphEdgeCollection(_edgesCollection);
                }
                return _edges;
            }
        }
        private GraphEdgeCollection _edges;

        /// <summary>
        /// Gets the outgoing edges of the node.
        /// </summary>
        public GraphEdgeCollection OutgoingEdges
        {
            get
            {
                // Cached on first use like Edges, and it tracks later outgoing additions.
                if (_outgoingEdges == null)
                {
                    _outgoingEdges = new GraphEdgeCollection(_outgoingEdgesCollection);
                }
                return _outgoingEdges;
            }
        }
        private GraphEdgeCollection _outgoingEdges;

        /// <summary>
        /// Gets the incoming edges of the node.
        /// </summary>
        public GraphEdgeCollection IncomingEdges
        {
            get
            {
                // Cached on first use like Edges, and it tracks later incoming additions.
                if (_incomingEdges == null)
                {
                    _incomingEdges = new GraphEdgeCollection(_incomingEdgesCollection);
                }
                return _incomingEdges;
            }
        }
        private GraphEdgeCollection _incomingEdges;

        /// <summary>
        /// Gets or sets an arbitrary tag object.
        /// </summary>
        public object Tag { get; set; }

        #endregion Public properties

        #region Public methods (1)

        /// <summary>
        /// Resizes the node
        /// </summary>
        /// <param name="bounds">
        /// The new node bounds
        /// </param>
        public void Resize(Rect bounds)
        {
            // Rect keeps Width and Height non-negative, so a node resized this way never has
            // negative size. Setting the properties directly has no such check.
            X = bounds.X;
            Y = bounds.Y;
            Width = bounds.Width;
            Height = bounds.Height;
        }

        #endregion Public methods

        #region Internal methods (1)

        /// <summary>
        /// Called by the GraphEdge constructor with Source already set. Every call adds to Edges,
        /// so a self-loop is listed there twice.
        /// </summary>
        internal void NotifyEdgeAssigned(GraphEdge edge)
        {
            _edgesCollection.Add(edge);
            // These are two separate checks, not else-if, so a self-loop edge lands in both the
            // outgoing and the incoming list. Its second notify, with Sink set, files it as incoming only.
            if (edge.Source == this && edge.Sink != this)
            {
                _outgoingEdgesCollection.Add(edge);
            }
            if (edge.Sink == this)
            {
                _incomingEdgesCollection.Add(edge);
            }
        }

        #endregion Internal methods
    }
}

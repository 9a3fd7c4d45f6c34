/*
 * Static helpers for diagram connections, covering path bounds, segments, total length and
 * midpoint, connections found through a node's connectors by direction, the connections and
 * boundary endpoints tied to a set of shapes, switching collision avoidance on or off, and which
 * side of a node a connector faces. The methods hold no state. GetCenter builds on GetLength. The
 * collision-avoidance helpers build on GetRelatedConnections, and the INode overload passes
 * straight to the IShape one. Most collection results come from LINQ queries, so they are
 * evaluated lazily each time they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Utils;
using BRINENOR.Utils.Mathematics;

namespace BRINENOR.Shapes.Common.Connections
{
	/// <summary> Common connection's extensions.
	/// </summary>
	public static class ConnectionExtensions
	{
#region Methods: Path related

		/// <summary> Gets bounds of the connection path.
		/// </summary>
		/// <param name="connection"> Connection. </param>
		/// <remarks> Returns <see cref="Rect.Empty"/> if contains no points. </remarks>
		public static Rect GetPathBounds(this IConnection connection)
		{
			Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");

			var bounds = Rect.Empty;

			// Stays false when every point fails IsNumber, so a path holding only invalid
			// coordinates also returns Rect.Empty.
			bool isAnyElement = false;
			if (connection.Points.Count > 0)
			{
				// The min and max start at the opposite extremes, so the first valid point
				// replaces all four. For example, points (0,0), (4,2) and (1,5) give
				// Rect(0,0,4,5).
				double minX = double.MaxValue;
				double minY = double.MaxValue;
				double maxX = double.MinValue;
				double maxY = double.MinValue;

				// The count check reads connection.Points, while the loop walks
				// connection.Path.Points.
				foreach (var point in connection.Path.Points)
				{
					if (point.X.IsNumber() && point.Y.IsNumber())
					{
						isAnyElement = true;

						minX = Math.Min(point.X, minX);
						minY = Math.Min(point.Y, minY);
						maxX = Math.Max(point.X, maxX);
						maxY = Math.Max(point.Y, maxY);
					}
				}

				if (isAnyElement)
				{
					var width = Math.Abs(maxX - minX);
					var height = Math.Abs(maxY - minY);
					return new Rect(minX, minY, width, height);
				}
			}

			return bounds;
		}

		/// <summary> Gets path lines enumeration.
		/// </summary>
		/// <param name="connection"> Connection. </param>
		public static IEnumerable<Line> GetPathLines(this IConnection connection)
		{
			Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");

			// Each adjacent pair of points becomes one Line, so n points yield n-1 lines and a
			// path with fewer than two points yields nothing.
			for (int i = 0; i < connection.Path.Points.Count - 1; ++i)
				yield return new Line(connection.Path.Points[i], connection.Path.Points[(i + 1)]);
		}

		/// <summary> Invalidates connection's paths when bounds intersects with connection's bounds.
		/// </summary>
		/// <param name="diagram"> Diagram. </param>
		/// <param name="bounds"> Bounds (usually node bounds). </param>
		public static void InvalidateConnectionsThatCollideWith(this IDiagram diagram, Rect bounds)
		{
			Contract.Requires<ArgumentNullException>(diagram != null, "Diagram cannot be null.");

			foreach (var connection in diagram.Connections)
			{
				if (connection != null)
				{
					// Only orthogonal paths are invalidated here, and null entries in the
					// diagram are skipped.
					if (connection.Path.PathType == PathDataType.Orthogonal)
					{
						// Only connections whose Bounds overlap the given rectangle have their
						// routes recomputed, so unrelated orthogonal paths keep their current
						// routing.
						if (CollisionHelper.IsIntersecting(connection.Bounds, bounds))
						{
							connection.InvalidatePath();
						}
					}
				}
			}
		}

		/// <summary>
		/// Sums the straight-line distance of each consecutive segment. For example, (0,0), (3,4),
		/// (3,10) gives 5 + 6 = 11. An empty or single-point path gives 0.
		/// </summary>
		public static double GetLength(this PathData path)
		{
			Contract.Requires<ArgumentNullException>(path != null, "Path cannot be null.");

			double length = 0;

			for (int i = 0; i < path.Points.Count - 1; ++i)
			{
				length += MathExtensions.Length(path.Points[i], path.Points[i + 1]);
			}

			return length;
		}

		/// <summary>
		/// Walks the segments, subtracting each length from half the total, until the remaining
		/// distance falls inside a segment, then interpolates along that segment.
		/// </summary>
		public static Point GetCenter(this PathData path)
		{
			Contract.Requires<ArgumentNullException>(path != null, "Path cannot be null.");

			// Returned unchanged as (0,0) when no segment is reached, such as for an empty path or
			// one made only of zero-length segments.
			var center = new Point();

			var points = path.Points;
			var fullLength = path.GetLength();
			var targetLength = fullLength * 0.5;
			for (int i = 0; i < points.Count - 1; ++i)
			{
				var p1 = points[i];
				var p2 = points[i + 1];

				var length = MathExtensions.Length(p1, p2);
				// A remainder that lands exactly on a segment's end moves on to the next segment,
				// where a target of 0 yields its start point. Zero-length segments are skipped so
				// that dividing by length is never zero.
				if (targetLength - length < 0 && !(length == 0))
				{
					// The offset is the unit direction of the segment scaled by the remaining
					// distance. In the GetLength example, half of 11 is 5.5, leaving 0.5 after the
					// first segment, so the offset is (0, 0.5) and the center is (3, 4.5).
					var p = new Point(targetLength * (p2.X - p1.X) / length, targetLength * (p2.Y - p1.Y) / length);
					center = p1.Add(p);

					break;
				}

				targetLength -= length;
			}

			return center;
		}

#endregion

#region Methods: Related connections

		public static IEnumerable<IConnection> GetIncomingConnections(this INode node)
		{
			Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

			// Collects every connection on every connector of the node and keeps those whose Sink
			// is attached to this node.
			return node.Connectors.SelectMany(c => c.Connections).Where(p => p.Sink.ConnectedNode == node);
		}

		public static IEnumerable<IConnection> GetIncomingConnections(this INode node, int connectorIndex)
		{
			Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");
			Contract.Requires<ArgumentException>(connectorIndex >= 0, "Connector index must be greater or equals than zero.");

			IEnumerable<IConnection> collection = new List<IConnection>();
			// An index past the end, or a null connector slot, yields an empty list instead of
			// throwing.
			if (connectorIndex < node.Connectors.Count)
			{
				var connector = node.Connectors[connectorIndex];
				if (connector != null)
					collection = connector.Connections.Where(p => p.Sink.ConnectedNode == node);
			}

			return collection;
		}

		public static IEnumerable<IConnection> GetOutgoingConnections(this INode node)
		{
			Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

			// Mirrors GetIncomingConnections, but keeps connections whose Source is attached to
			// this node.
			return node.Connectors.SelectMany(c => c.Connections).Where(p => p.Source.ConnectedNode == node);
		}

		public static IEnumerable<IConnection> GetOutgoingConnections(this INode node, int connectorIndex)
		{
			Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");
			Contract.Requires<ArgumentException>(connectorIndex >= 0, "Connector index must be greater or equals than zero.");

			IEnumerable<IConnection> collection = new List<IConnection>();
			if (connectorIndex < node.Connectors.Count)
			{
				var connector = node.Connectors[connectorIndex];
				if (connector != null)
					collection = connector.Connections.Where(p => p.Source.ConnectedNode == node);
			}

			return collection;
		}

		public static IEnumerable<IConnection> GetRelatedConnections(this IEnumerable<IShape> shapes)
		{
			Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

			// The shapes are flattened together with their children, so connections held by nested
			// nodes are included too.
			var shapeWithChilds = shapes.ToFlatListWithChilds();

			var connectorCollection = shapeWithChilds.OfType<INode>().SelectMany(x => x.Connectors);
			var connectionsFromConnectorCollection = connectorCollection.SelectMany(x => x.Connections);
			// Connections that are themselves in the set are merged with those reached through
			// node connectors. Union drops duplicates using default equality.
			return shapeWithChilds.OfType<IConnection>().Union(connectionsFromConnectorCollection);
		}

		/// <summary>
		/// Returns, for each connection that crosses the boundary of the shape set, the endpoint
		/// that lies inside the set. Connections with both ends inside or both outside contribute
		/// nothing.
		/// </summary>
		public static IEnumerable<IConnectionPoint> GetRelatedConnectionPoints(this IEnumerable<IShape> shapes, IDiagram diagram)
		{
			Contract.Requires<ArgumentNullException>(diagram != null, "Diagram cannot be null.");
			Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

			var result = new List<IConnectionPoint>();

			var shapeWithChilds = shapes.ToFlatListWithChilds();
			var connectorCollection = shapeWithChilds.OfType<INode>().SelectMany(x => x.Connectors);
			var connectionsFromConnectorCollection = connectorCollection.SelectMany(x => x.Connections);
			foreach (var connection in connectionsFromConnectorCollection)
			{
				if (connection != null)
				{
					bool isSourceInside = false;
					bool isSinkInside = false;

					// An endpoint with no attached node counts as outside, so a connection from an
					// inside node to nothing yields that node's Source point.
					if (connection.Source.ConnectedNode != null)
						isSourceInside = shapeWithChilds.Contains(connection.Source.ConnectedNode);
					if (connection.Sink.ConnectedNode != null)
						isSinkInside = shapeWithChilds.Contains(connection.Sink.ConnectedNode);

					// When the source is inside and the sink is outside, only the Source point is
					// added. The continue skips the sink test.
					if (isSourceInside && !isSinkInside)
					{
						result.Add(connection.Source);
						continue;
					}

					if (!isSourceInside && isSinkInside)
					{
						result.Add(connection.Sink);
					}
				}
			}

			return result;
		}

		public static void SetAvoidCollisionsForAllRelatedConnections(this IEnumerable<INode> shapes, bool isAvoidingCollisions)
		{
			Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

			shapes.OfType<IShape>().SetAvoidCollisionsForAllRelatedConnections(isAvoidingCollisions);
		}

		public static void SetAvoidCollisionsForAllRelatedConnections(this IEnumerable<IShape> shapes, bool isAvoidingCollisions)
		{
			Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

			var collection = shapes.GetRelatedConnections();
			// Enabling the flag also invalidates each path so that it is rerouted around
			// obstacles. Disabling only clears the flag and leaves existing routes as they are.
			if (isAvoidingCollisions)
			{
				foreach (var connection in collection)
				{
					if (connection != null)
					{
						connection.IsAvoidingCollisions = true;
						connection.InvalidatePath();
					}
				}
			}
			else
			{
				collection.Foreach(x => x.IsAvoidingCollisions = false);
			}
		}

#endregion

#region Methods: Helper

		/// <summary>
		/// Classifies a connector by the angle between (0,1) and the vector from the connector to
		/// the node's center, taken modulo 360.
		/// </summary>
		public static ShapeSide GetOrientation(this Point connectorPosition, Rect nodeBounds)
		{
			var orientation = ShapeSide.Undefined;
			var nodeCenter = new Point(nodeBounds.X + nodeBounds.Width * 0.5, nodeBounds.Y + nodeBounds.Height * 0.5);
			double angle = 0;
			// If the bounds' X or Y fails IsNumber, the angle stays 0 and the result is Top.
			if (nodeBounds.X.IsNumber() && nodeBounds.Y.IsNumber())
			{
				var vector = nodeCenter.Subtract(connectorPosition);
				angle = new Point(0, 1).GetAngleBetween(vector) % 360;
			}

			// The Right range (45, 135) and the Left range (225, 315) are open, while the Bottom
			// range [135, 225] is closed. Angles of exactly 45 or 315, and anything below 45 or
			// above 315, fall through to Top.
			if (angle > 45 && angle < 135)
				orientation = ShapeSide.Right;
			else if (angle >= 135 && angle <= 225)
				orientation = ShapeSide.Bottom;
			else if (angle > 225 && angle < 315)
				orientation = ShapeSide.Left;
			else
				orientation = ShapeSide.Top;

			return orientation;
		}

#endregion
	}
}

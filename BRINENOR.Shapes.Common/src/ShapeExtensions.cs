/*
 * Static helpers for diagram shapes: finding which side of a rotated rectangle a connection path
 * crosses, computing the axis-aligned box around a rotated rectangle, moving a set of shapes while
 * leaving out children of composites in the same set, picking the extreme connector of a node in
 * one direction, collecting connection points, flattening composite hierarchies, and applying
 * rotate or flip steps under optional state-tracker transactions. MoveBy locks every connection in
 * the set before any shape moves and invalidates their paths only after all moves are done.
 * ToFlatList and ToFlatListWithChilds share the recursive AddShape, which places children before
 * their composite.
 */
namespace BRINENOR.Shapes.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using Connections;
    using IO;
    using Utils;
    using Utils.Mathematics;
    using Utils.Windows;

    /// <summary>
    /// Provides a set of static shape extensions.
    /// </summary>
    public static class ShapeExtensions
    {
        /// <summary>
        /// Calculates the side of the given bounds that the connection collides with.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="parent">The parent element.</param>
        /// <returns>The colliding side.</returns>
        public static ShapeSide CalculateCollisionSide(this IConnection connection, RotatedRect bounds, UIElement parent)
        {
            Contract.Requires<ArgumentNullException>(bounds != null, "Bounds cannot be null.");
            Contract.Requires<ArgumentNullException>(parent != null, "Parent cannot be null.");
            Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");

            // Stays Undefined when the connection is not a FrameworkElement, when no transform to
            // the parent is returned, or when no path segment crosses any side.
            var side = ShapeSide.Undefined;

            var frameworkElement = connection as FrameworkElement;
            if (frameworkElement != null)
            {
                // The path points are in the connection's own coordinates, and this transform maps
                // them into the parent's space, which is where the bounds corners are compared.
                var transform = frameworkElement.TransformToVisual(parent);
                if (transform != null)
                {
                    // Sides are tested in the dictionary's enumeration order. When the path
                    // crosses two sides, the first side enumerated is the one returned.
                    var lines = new Dictionary<ShapeSide, Line>();

                    lines.Add(ShapeSide.Top, new Line(bounds.TopLeft, bounds.TopRight));
                    lines.Add(ShapeSide.Left, new Line(bounds.BottomLeft, bounds.TopLeft));
                    lines.Add(ShapeSide.Right, new Line(bounds.TopRight, bounds.BottomRight));
                    lines.Add(ShapeSide.Bottom, new Line(bounds.BottomRight, bounds.BottomLeft));

                    var points = connection.Path.Points.Select(x => transform.Transform(x)).ToList();

                    var collides = false;
					foreach (
						var connectionShapeSide in lines)
                    {
                        // Consecutive points form the segments, so three points give the segments
                        // 0-1 and 1-2. A path with fewer than two points has no segments and can
                        // never collide.
                        for (int i = 0; i < points.Count - 1; i++)
                        {
                            var connectionLine = new Line(points[i], points[i + 1]);

                            if (connectionLine.Intersects(connectionShapeSide.Value) != null)
                            {
                                collides = true;
                                // This break leaves only the segment loop. The collides flag
                                // carries the hit out to the side loop, which then stops on the
                                // current side.
                                break;
                            }
                        }

                        if (collides)
                        {
                            side = connectionShapeSide.Key;
                            break;
                        }
                    }
                }
            }

            return side;
        }

        /// <summary>
        /// Rotates the bounding box by the given angle and returns the enclosing box.
        /// </summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <param name="angle">The angle in degrees.</param>
        /// <returns>The rotated bounding box.</returns>
        public static Rect RotateBoundingBox(this Rect boundingBox, double angle)
        {
            if (!Equals(angle, 0))
            {
                // The corners are turned about the rectangle's center, so the result stays
                // centered where the input was.
                var center = new Point(boundingBox.X + (boundingBox.Width * 0.5), boundingBox.Y + (boundingBox.Height * 0.5));
                var rad = angle.ToRad();

                // All four corners are needed because after rotation any of them can be the
                // extreme in x or y.
                var topLeft = new Point(boundingBox.Left, boundingBox.Top).Rotate(center, rad);
                var bottomLeft = new Point(boundingBox.Left, boundingBox.Bottom).Rotate(center, rad);
                var topRight = new Point(boundingBox.Right, boundingBox.Top).Rotate(center, rad);
                var bottomRight = new Point(boundingBox.Right, boundingBox.Bottom).Rotate(center, rad);

                var xValues = new[] { topLeft.X, bottomLeft.X, topRight.X, bottomRight.X };
                var yValues = new[] { topLeft.Y, bottomLeft.Y, topRight.Y, bottomRight.Y };

                var minX = xValues.Min();
                var maxX = xValues.Max();
                var minY = yValues.Min();
                var maxY = yValues.Max();

                // A Rect cannot have a negative size, so both sizes are clamped at zero. For
                // example, if Rotate turns points about the center, a 100x50 box at (0,0) turned
                // 90 degrees about (50,25) spans x 25..75 and y -25..75, which gives Rect(25, -25,
                // 50, 100).
                boundingBox = new Rect(minX, minY, Math.Max(0, maxX - minX), Math.Max(0, maxY - minY));
            }

            return boundingBox;
        }

        /// <summary>
        /// Moves all shapes by the given offset.
        /// </summary>
        /// <param name="shapes">The shapes.</param>
        /// <param name="offset">The offset.</param>
        public static void MoveBy(this IList<IShape> shapes, Point offset)
        {
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

            // This overload passes true, so every shape it moves that is selectable also becomes
            // selected.
            shapes.MoveBy(offset, true);
        }

        /// <summary>
        /// Moves all shapes by the given offset.
        /// </summary>
        /// <param name="shapes">The shapes.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="selectUngrouped">if set to <c>true</c> [select ungrouped].</param>
        public static void MoveBy(this IList<IShape> shapes, Point offset, bool selectUngrouped)
        {
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

            shapes.OfType<IConnection>().Foreach(x => x.Lock());

            // This query is lazy and is evaluated again for every shape in the loop below, so each
            // shape is checked against all composites in the list.
            var compositeNodes = shapes.OfType<ICompositeNode>();

			foreach (
				var shape in shapes)
            {
                if (shape != null)
                {
                    // A shape contained in a composite from the same list is neither moved nor
                    // selected. For a list {G, A, B}, where G contains A, only G and B receive the
                    // offset.
                    bool isInComposition = false;
                    foreach (var compositeNode in compositeNodes)
                    {
                        if (compositeNode != null && compositeNode.Shapes.Contains(shape))
                        {
                            isInComposition = true;
                            break;
                        }
                    }

                    if (!isInComposition)
                    {
                        shape.MoveBy(offset);

                        // Shapes that are already selected stay selected, and no selection is ever
                        // cleared here.
                        if (selectUngrouped && shape.IsSelectable)
                        {
                            shape.IsSelected = true;
                        }
                    }
                }
            }

            shapes.OfType<IConnection>().Foreach(x => x.InvalidatePath());
        }

        /// <summary>
        /// Gets the connector that is located at left center of the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Desired connector.</returns>
        public static IConnector GetConnectorCenterLeft(this INode node)
        {
            Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

            // The smallest X wins, and ties go to the smallest Y. For connectors at (0,10), (0,30)
            // and (50,0) the result is (0,10). The result is null when the node has no non-null
            // connectors.
            return node.Connectors.Where(c => c != null)
                .OrderBy(c => c.Center.X).ThenBy(c => c.Center.Y)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets the connector that is located at right center of the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Desired connector.</returns>
        public static IConnector GetConnectorCenterRight(this INode node)
        {
            Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

            // The largest X wins, and ties go to the smallest Y. The result is null when no
            // connector exists.
            return node.Connectors.Where(c => c != null)
                .OrderByDescending(c => c.Center.X).ThenBy(c => c.Center.Y)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets the connector that is located at top center of the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Desired connector.</returns>
        public static IConnector GetConnectorCenterTop(this INode node)
        {
            Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

            // The smallest Y wins, and ties go to the smallest X.
            return node.Connectors.Where(c => c != null)
                .OrderBy(c => c.Center.Y).ThenBy(c => c.Center.X)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets the connector that is located at bottom center of the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Desired connector.</returns>
		public static IConnector GetConnectorCenterBottom(this INode node)
		{
			Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

			// The largest Y wins, and ties go to the smallest X.
			return node.Connectors.Where(c => c != null)
				.OrderByDescending(c => c.Center.Y).ThenBy(c => c.Center.X)
				.FirstOrDefault();
		}

		/// <summary>
		/// For a node, returns the points on its connectors' connections that report this node as
		/// their connected node. For a connection, returns its own points. A shape of any other
		/// kind, or null, gets an empty list. A shape that is both a node and a connection gets the
		/// connection's points.
		/// </summary>
		public static IEnumerable<IConnectionPoint> GetConnectionPoints(this IShape shape)
		{
			IEnumerable<IConnectionPoint> result = new List<IConnectionPoint>();

			var node = shape as INode;
			if (node != null)
			{
				// The query runs lazily on each enumeration. A connection reached through two of
				// the node's connectors contributes its points twice.
				result = node.Connectors.SelectMany(x => x.Connections)
					.SelectMany(x => x.Points)
					.Where(x => x.ConnectedNode == node);
			}
			
			var connection = shape as IConnection;
			if (connection != null)
			{
				result = connection.Points;
			}
			return result;
		}

		/// <summary>
		/// Flattens the composites first, then appends the IShape child objects of every node
		/// found. An item can therefore appear twice if it is already in the flattened list.
		/// </summary>
		public static IList<IShape> ToFlatListWithChilds(this IEnumerable<IShape> shapes)
		{
			Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

			var parentShapes = ToFlatList(shapes);
			var result = new List<IShape>(parentShapes);

			foreach (var node in parentShapes.OfType<INode>())
			{
				var element = node as UIElement;
				if (element != null)
				{
					var targetCollection = element.GetChildObjects<IShape>();
					foreach (var item in targetCollection)
					{
						result.Add(item);
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Only INode items are transformed, and a node without a Diagram is skipped entirely,
        /// whether or not a transaction is used.
        /// </summary>
        public static void TransformMany(this IEnumerable<IShape> shapes, SimpleTransformation transformation, bool useTransaction)
        {
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

            // The enum value's name serves as the transaction description.
            var transactionDescription = transformation.ToString();
            foreach (var node in shapes.OfType<INode>())
            {
                if (node != null && node.Diagram != null)
                {
                    // With useTransaction set, each node gets its own start and commit pair rather
                    // than one transaction for the whole set.
                    if(useTransaction)
                        node.Diagram.StateTracker.StartTransaction(transactionDescription);

                    switch (transformation)
                    {
                        case SimpleTransformation.RotateLeft:
                            // The new rotation is snapped to a multiple of 90, so an off-grid
                            // angle lands on the grid. A rotation of 0 becomes -90, and the value
                            // is not wrapped into any range here.
                            node.Rotation = DoubleUtil.RoundToMultipleOf(node.Rotation - 90, 90);
                            break;
                        case SimpleTransformation.RotateRight:
                            node.Rotation = DoubleUtil.RoundToMultipleOf(node.Rotation + 90, 90);
                            break;
                        case SimpleTransformation.FlipX:
                            // A node whose CanFlip is false is left unchanged, but its transaction
                            // is still started and committed.
                            if(node.CanFlip)
                                node.IsFlippedAtXAxis = !node.IsFlippedAtXAxis;
                            break;
                        case SimpleTransformation.FlipY:
                            if (node.CanFlip)
                                node.IsFlippedAtYAxis = !node.IsFlippedAtYAxis;
                            break;
                    }

					// Commits only when a transaction was started for this node, matching the same
					// flag.
					if (useTransaction)
						node.Diagram.StateTracker.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Hacky way of flatting shapes into a list
        /// </summary>
        public static IList<IShape> ToFlatList(this IEnumerable<IShape> shapes)
        {
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

			var result = new List<IShape>();
			foreach (var shape in shapes)
            {
				// Each top-level shape is expanded through AddShape, so nested composites flatten
				// to any depth.
				AddShape(shape, result);
            }

            return result;
        }

		/// <summary>
		/// Walks the shapes depth first, adding the children before their composite and skipping
		/// nulls. A composite C holding A and B yields [A, B, C], and a nested composite is
		/// expanded the same way in place.
		/// </summary>
		private static void AddShape(IShape shape, List<IShape> shapes)
		{
			if (shape != null)
			{
				var composition = shape as ICompositeNode;

                if (composition != null)
					foreach (var child in composition.Shapes)
					{
						AddShape(child, shapes);
					}

				shapes.Add(shape);
			}
		}
    }
}

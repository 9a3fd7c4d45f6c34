using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Media;

namespace BRINENOR.Paths
{
	/// <summary>
	/// Provides collision detection methods.
	/// </summary>
	/// <seealso cref="IsColliding(PointCollection,Rect)"/>
	/// <seealso cref="IsColliding(Point,Point,Rect)"/>
	/// <seealso cref="IsColliding(Point,Point,IEnumerable{Rect})"/>
	public static class CollisionDetector
	{
		/// <summary>
		/// Checks if any point lies within the specified bounding box.
		/// </summary>
		/// <param name="path">The points to check. The points must all be in a horizontal or vertial line.</param>
		/// <param name="boundingBox">The bounding box to test.</param>
		/// <returns>If the path is colliding to the box, it returns <see langword="true" />,
		/// otherwise <see langword="false" />.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="path"/> is <see langword="null" />.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="path"/> does not containx at least two points.
		/// A single point is not considered as a valid path, so it's not collideable.
		/// </exception>
		/// <seealso cref="IsColliding(PointCollection,Rect)"/>
		/// <seealso cref="IsColliding(Point,Point,Rect)"/>
		public static bool IsColliding(PointCollection path, Rect boundingBox)
		{
			// A path of two points is one segment; each consecutive pair is tested as its own
			// segment, so every segment must be horizontal or vertical or the per-segment check
			// throws.
			Contract.Requires<ArgumentNullException>(path != null, "Path cannot be null.");
			Contract.Requires<ArgumentException>(path.Count >= 2, "Path must have at least two elements.");

			bool hadCollision = false;
			for (int currentCoordinateIndex = 0; currentCoordinateIndex < path.Count - 1; currentCoordinateIndex++)
			{
				Point point1 = path[currentCoordinateIndex];
				Point point2 = path[currentCoordinateIndex + 1];
				// The assignment inside the condition keeps the result of the first colliding
				// segment; later segments are not tested once one hits.
				if (hadCollision = IsColliding(point1, point2, boundingBox))
				{
					break;
				}
			}

			return hadCollision;
		}

		/// <summary>
		/// Checks if any points between <paramref name="point1"/> and <paramref name="point2"/>
		/// lies within the specified bounding box.
		/// </summary>
		/// <param name="point1">The start of the line to check.</param>
		/// <param name="point2">The end of the line to check.</param>
		/// <param name="boundingBox">The bounding box to test.</param>
		/// <returns>If the path between <paramref name="point1"/> and <paramref name="point2"/>
		/// is colliding to the box, it returns <see langword="true" />,
		/// otherwise <see langword="false" />.</returns>
		/// <seealso cref="IsColliding(PointCollection,Rect)"/>
		/// <seealso cref="IsColliding(Point,Point,Rect)"/>
		public static bool IsColliding(Point point1, Point point2, Rect boundingBox)
		{
			bool hadCollision = false;

			// HACK: Note that this algorithm uses the fact that a path is horizontal or vertical!
			if (point1.X == point2.X)
			{
				// Strict comparisons mean a line lying exactly on the box's left or right edge
				// does not collide, so routes may run along box borders. Example: box Left 40,
				// Right 80, X 40 gives no collision.
				hadCollision = point1.X > boundingBox.Left && point1.X < boundingBox.Right
				               && !(point1.Y <= boundingBox.Top && point2.Y <= boundingBox.Top)
				               && !(point1.Y >= boundingBox.Bottom && point2.Y >= boundingBox.Bottom);
			}
			else if (point1.Y == point2.Y)
			{
				// Same rule for a horizontal line: running exactly along the top or bottom edge is
				// not a collision; only a line strictly inside the box's vertical span can hit it.
				hadCollision = point1.Y > boundingBox.Top && point1.Y < boundingBox.Bottom
				               && !(point1.X <= boundingBox.Left && point2.X <= boundingBox.Left)
				               && !(point1.X >= boundingBox.Right && point2.X >= boundingBox.Right);
			}
			else
			{
				// Two equal points take the first branch, so a zero-length segment never reaches
				// this throw; only diagonal segments do.
				throw new ArgumentException("Points are not horizontal or vertical");
			}
			return hadCollision;
		}

		/// <summary>
		/// Checks if and collision between a straight path and a set of bounding boxes happens.
		/// </summary>
		/// <param name="point1">The start of the line to check.</param>
		/// <param name="point2">The end of the line to check.</param>
		/// <param name="boundingBoxes">The bounding boxes to check.</param>
		/// <returns>If the path between <paramref name="point1"/> and <paramref name="point2"/>
		/// is colliding one of the specified <paramref name="boundingBoxes"/>, it returns <see langword="true" />,
		/// otherwise <see langword="false" />.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="boundingBoxes" /> is <see langword="null" />.
		/// </exception>
		/// <seealso cref="IsColliding(PointCollection,Rect)"/>
		/// <seealso cref="IsColliding(Point,Point,Rect)"/>
		public static bool IsColliding(Point point1, Point point2, IEnumerable<Rect> boundingBoxes)
		{
			Contract.Requires<ArgumentNullException>(boundingBoxes != null, "Bounding boxes cannot be null.");

			bool hadCollision = false;

			// HACK: Note that this algorithm uses the fact that a path is horizontal or vertical!
			foreach (var boundingBox in boundingBoxes)
			{
				// Stops at the first colliding box; an empty sequence yields false.
				if (hadCollision = IsColliding(point1, point2, boundingBox))
					break;
			}
			return hadCollision;
		}
	}
}

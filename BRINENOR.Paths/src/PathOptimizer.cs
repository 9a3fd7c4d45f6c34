using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Paths
{
	/// <summary>
	/// Provides methods to optimize a path.
	/// </summary>
	public static class PathOptimizer
	{
		/// <summary>
		/// Optimizes the specified points.
		/// </summary>
		/// <param name="points">The points to optimize.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="points" /> is <see langword="null" />.
		/// </exception>
		public static void Optimize(IList<Point> points)
		{
			Contract.Requires<ArgumentNullException>(points != null, "Points cannot be null.");

			// Duplicates go first; otherwise a repeated point would pass the collinear test and be
			// removed in a less predictable order.
			RemoveDuplicatePoints(points);
			RemovePointsOnLine(points);
		}

		/// <summary>
		/// Removes duplicate points in a row.
		/// </summary>
		/// <param name="points">The points.</param>
		private static void RemoveDuplicatePoints(IList<Point> points)
		{
			int i = 0;
			while (i < points.Count - 1)
			{
				if (points[i] == points[i + 1])
				{
					// The index stays put, so a run of equal points shrinks to one.
					points.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// Removes points on a line.
		/// </summary>
		/// <param name="points">The points.</param>
		private static void RemovePointsOnLine(IList<Point> points)
		{
			int i = 0;
			while (i < points.Count - 2)
			{
				Point p0 = points[i];
				Point p1 = points[i + 1];
				Point p2 = points[i + 2];

				var vertical = p0.X == p1.X && p0.X == p2.X;
				var horizontal = p0.Y == p1.Y && p0.Y == p2.Y;

				if (vertical || horizontal)
				{
					// The index stays put after a removal, so a long straight run collapses to its
					// two end points.
					points.RemoveAt(i + 1);
				}
				else
				{
					i++;
				}
			}
		}
	}
}

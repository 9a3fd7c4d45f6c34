/*
 * Turns a two-point direct connection path into a cubic bezier curve plus decorator placement.
 * RenderPath checks the path, sets decorator positions and angles from the raw endpoints, then
 * takes the horizontal midpoint and builds the geometry. The curve's ends are pulled inward by
 * half of each decorator size. Both control points sit on the midpoint column, so the curve leaves
 * and enters horizontally.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Media;
using BRINENOR.Paths;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common.Connections
{
	/// <summary>
	/// Calculates connection visual information for a bezier path.
	/// </summary>
	[ContractVerification(false)]
	public sealed class BezierPathRenderer : IPathRenderer
	{
		/// <summary>
		/// Calculates connection visual information.
		/// </summary>
		/// <param name="connection">The connection to caluclate visual information for.</param>
		/// <param name="path">The connection path infromation.</param>
		/// <param name="sourceDecoratorSize">Source decorators size.</param>
		/// <param name="sinkDecoratorSize">Sink decorator size.</param>
		/// <returns>Connection visual data.</returns>
		/// <exception cref="ArgumentNullException">Thrown if connection or path argument is not set.</exception>
		/// <exception cref="InvalidOperationException">Thrown when the path information in the connection is not a direct path.</exception>
		public PathVisual RenderPath(IConnection connection, PathData path, double sourceDecoratorSize, double sinkDecoratorSize)
		{
			Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");
			Contract.Requires<ArgumentNullException>(path != null, "Path cannot be null.");

			if (path.PathType != PathDataType.Direct)
			{
				throw new InvalidOperationException("Visual information can only be calculated for direct path.");
			}

			// Only the first two points are read below, so any other count, including an empty
			// list, is rejected.
			if (path.Points.Count != 2)
			{
				throw new InvalidOperationException("Visual information can only be calculated for direct path.");
			}

			var sourcePosition = path.Points[0];
			var sinkPosition = path.Points[1];

			var pathVisual = new PathVisual();
			// Decorators get the unadjusted endpoints, while CreateGeometry shortens the curve
			// itself.
			CalculateDecoratorData(pathVisual, sourcePosition, sinkPosition);

			// This is the mean of the two X values: source X 10 and sink X 50 give 10 + 40 / 2 =
			// 30.
			var centerX = Math.Min(sinkPosition.X, sourcePosition.X) + (Math.Abs(sinkPosition.X - sourcePosition.X) / 2);
			CreateGeometry(pathVisual, sourcePosition, sourceDecoratorSize, sinkPosition, sinkDecoratorSize, centerX);

			return pathVisual;
		}

		private static void CreateGeometry(PathVisual data, Point sourcePosition, double sourceDecoratorSize, Point sinkPosition, double sinkDecoratorSize, double centerX)
		{
			// The sign is +1 when the sink lies to the right, or has the same X and a larger Y;
			// otherwise it is -1.
			var dirSign = sinkPosition.X > sourcePosition.X || (sinkPosition.X == sourcePosition.X && sinkPosition.Y > sourcePosition.Y) ? 1.0 : -1.0;
			double size;
			if (sourceDecoratorSize > 0.0)
			{
				size = sourceDecoratorSize / 2.0;
				// Point is a value type, so this shifts only the local copy. For example, a size
				// of 10 with sign +1 moves the source 5 to the right, and zero or negative sizes
				// leave it unchanged.
				sourcePosition.X += size * dirSign;
			}

			if (sinkDecoratorSize > 0.0)
			{
				size = sinkDecoratorSize / 2.0;
				sinkPosition.X -= size * dirSign;
			}

			var bezierSegment = new BezierSegment();
			bezierSegment.Point1 = new Point(centerX, sourcePosition.Y);
			bezierSegment.Point2 = new Point(centerX, sinkPosition.Y);
			bezierSegment.Point3 = sinkPosition;

			data.Geometry = sourcePosition.CreatePathGeometryForSingleSegment(bezierSegment);

			var bezierSegment2 = new BezierSegment();
			bezierSegment2.Point1 = new Point(centerX, sourcePosition.Y);
			bezierSegment2.Point2 = new Point(centerX, sinkPosition.Y);
			bezierSegment2.Point3 = sinkPosition;

			data.CollisionGeometry = sourcePosition.CreatePathGeometryForSingleSegment(bezierSegment2);
		}

		private static void CalculateDecoratorData(PathVisual data, Point sourcePosition, Point sinkPosition)
		{
			var dirSign = sinkPosition.X > sourcePosition.X || (sinkPosition.X == sourcePosition.X && sinkPosition.Y > sourcePosition.Y);

			data.SourceDecoratorPosition = sourcePosition;
			// Angles are 0 at the source and 180 at the sink for a positive direction, and swapped
			// otherwise.
			data.SourceDecoratorAngle = dirSign ? 0 : 180;
			data.SinkDecoratorPosition = sinkPosition;
			data.SinkDecoratorAngle = dirSign ? 180 : 0;
		}
	}
}

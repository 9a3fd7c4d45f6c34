using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Shapes.Common.Connections
{
  /// <summary>
  /// Represents methods for <see cref="PathData"/> calculation using direct lines.
  /// </summary>
  public sealed class DirectPathCalculator : IPathCalculator
  {
    /// <summary>
    /// Calculates a <see cref="PathData"/> element for the specified arguments.
    /// </summary>
    public PathData CalculatePath(IConnection connection, PathCalculationJob job)
    {
      Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");
      Contract.Requires<ArgumentNullException>(job != null, "Job cannot be null.");

      var pointList = new List<Point>();
      // The path is just the two end positions, so it never has more than two points.
      pointList.Add(job.Source.Position);
      pointList.Add(job.Sink.Position);
      // PathDataType.Direct marks the path as not orthogonal, so AdjustPath in the orthogonal
      // calculator will not try to reuse it.
      return new PathData(PathDataType.Direct, pointList);
    }
  }
}

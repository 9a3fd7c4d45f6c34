using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;
using BRINENOR.Paths;
using BRINENOR.Utils.Mathematics;

namespace BRINENOR.Shapes.Common.Connections
{
  /// <summary>
  /// Represents methods for <see cref="PathData"/> calculation using orthogonal lines.
  /// </summary>
  public class OrthogonalPathCalculator : IPathCalculator
  {
    /// <summary>
    /// The minimum distance between nodes.
    /// </summary>
    public const double MinimumMargin = 8.0;

    /// <summary>
    /// Shared by all instances; it is copied into the collision space at the start of every
    /// calculation, and null is passed on unchanged.
    /// </summary>
    public static TimeSpan? Timeout
    {
      get { return _timeout; }
      set { _timeout = value; }
    }

    /// <summary>
    /// Calculates the layout path for the specified connection.
    /// </summary>
    /// <param name="connection">
    /// Connection for which a new path shall be calculated.
    /// </param>
    /// <returns>Path data for the specified connection.</returns>
    public PathData CalculatePath(IConnection connection, PathCalculationJob job)
    {
      Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");
      Contract.Requires<ArgumentNullException>(job != null, "Job cannot be null.");

      PathData pathData = null;
      _collisionSpace.Timeout = Timeout;

      try
      {
        IDiagram diagram = connection.Diagram;
        if (diagram != null)
        {
          // The margin grows with the larger decorator so line ends have room: decorators of 4 and
          // 10 give max(8, 15) = 15.
          double margin = Math.Max(MinimumMargin, Math.Max(job.Source.DecoratorSize, job.Sink.DecoratorSize) * 1.5);
          Rect srcBoundingBox = GetOuterBoundingBox(diagram, margin, job.Source);
          Rect snkBoundingBox = GetOuterBoundingBox(diagram, margin, job.Sink);

          // Get the position of the connection end point outside of the connection points
          // node bounding box.
          Point srcPosition = GetOuterPoint(srcBoundingBox, job.Source);
          Point snkPosition = GetOuterPoint(snkBoundingBox, job.Sink);

          // Try to adjust the existing path without recalculation.
          pathData = AdjustPath(job, srcBoundingBox, snkBoundingBox, srcPosition, snkPosition);

          // Calculate a complete new path if adjustment is not possible.
          if (pathData == null)
          {
            List<Rect> objects = new List<Rect>() { srcBoundingBox, snkBoundingBox };
            IList<Point> pathPoints = null;

            try
            {
              // A copy is used so the fallback searches below still have only the two end boxes.
              var testObjects = new List<Rect>(objects);
              if (connection.IsAvoidingCollisions == true)
              {
                InsertBoundingBoxes(diagram, testObjects, job, margin);
              }
              
              pathPoints = _collisionSpace.FindBestPath(
                job.Source.Position, srcPosition, job.Sink.Position, snkPosition, testObjects);
            }
            catch (ArgumentException)
            {
              // If the search with the extra obstacles fails or times out, it is retried with only
              // the end boxes, which gives a path that may cross other nodes.
              pathPoints = _collisionSpace.FindBestPath(
                job.Source.Position, srcPosition, job.Sink.Position, snkPosition, objects);
            }
            catch (TimeoutException)
            {
              pathPoints = _collisionSpace.FindBestPath(
                job.Source.Position, srcPosition, job.Sink.Position, snkPosition, objects);
            }

            if (pathPoints != null)
            {
              PathOptimizer.Optimize(pathPoints);
              // Returns early; the direct fallback below is only reached when no orthogonal path
              // was found.
              return new PathData(PathDataType.Orthogonal, pathPoints);
            }
          }
        }
      }
      catch (ArgumentException)
      {}

      if (pathData == null)
      {
        // The straight line is the last resort, so this method returns a non-null path whenever
        // the direct calculator does.
        pathData = _directPathCalculator.CalculatePath(connection, job);
      }

      return pathData;
    }

    /// <summary>
    /// Inserts bounding boxes of all nodes in connection source and sink nodes into the specified 
    /// collection unless nodes already exist in that collection.
    /// </summary>
    /// <param name="diagram">Diagram that compares node positions against.</param>
    /// <param name="objects">Collection of rectangles to be extended.</param>
    /// <param name="job">Path calculation arugments.</param>
    static void InsertBoundingBoxes(
      IDiagram diagram, List<Rect> objects, PathCalculationJob job, double margin)
    {
      // The diagram should normally be a visual element.
      var visual = diagram as UIElement;
      // Without a visual diagram no obstacles are added and the search sees only the end boxes.
      if (visual != null)
      {
        var ignoredNodes = new HashSet<INode>();

        // Ignore all connection nodes
        AddIgnoredNodes(ignoredNodes, job.Source);
        AddIgnoredNodes(ignoredNodes, job.Sink);

        var boxes = new List<Rect>();

        foreach (INode node in diagram.Nodes)
        {
          // Composite nodes are skipped, and so are the end nodes and their ancestors, because a
          // path must be able to leave and enter them.
          if (node != null && node.Visibility == Visibility.Visible
            && ignoredNodes.Contains(node) == false && (node is ICompositeNode) == false)
          {
            var element = node as UIElement;
            if (element != null)
            {
              // This transformed rectangle is not used; the box added below comes from
              // node.Bounds.
              Rect r = new Rect(node.Position, element.RenderSize);
              var t = element.TransformToVisual(visual);
              if (t != null)
              {
                r = t.TransformBounds(r);
              }

              // Zero or more boxes might already exist in the container.
              boxes.Add(node.Bounds.Inflate(margin));
            }
          }
        }

        // Merge all overlapping boxes.
        // The listobjects collection passed to this method still contains the original 
        // bounding boxes.
        MathExtensions.UnionAll(boxes);
        
        objects.AddRange(boxes);
      }
    }

    /// <summary>
    /// Adds the node of the specified connection end and all of its parent nodes to the set of
    /// ignored nodes.
    /// </summary>
    /// <param name="ignoredNodes">Set of nodes to be extended.</param>
    /// <param name="pathEnd">A connection end.</param>
    static void AddIgnoredNodes(HashSet<INode> ignoredNodes, PathEnd pathEnd)
    {
      INode node = null;
      if (pathEnd.Connector != null)
      {
        node = pathEnd.Connector.Node;
      }

      // Ancestors are walked so that a path starting inside a container does not treat that
      // container as an obstacle.
      while (node != null)
      {
        if (ignoredNodes.Contains(node) == false)
        {
          ignoredNodes.Add(node);
        }

        node = node.ParentNode;
      }
    }

    /// <summary>
    /// Attempts to adjust the existing path using adjustment techniques and returns the adjusted
    /// path data if it succeeds.
    /// </summary>
    [ContractVerification(false)]
    static PathData AdjustPath(
      PathCalculationJob job, Rect srcBoundingBox, Rect snkBoundingBox,
      Point srcPosition, Point snkPosition)
    {
      PathData pathData = null;
      PathData existingData = job.ExistingPath;
      // Only orthogonal paths the user has modified are adjusted; any other path is recalculated
      // from scratch.
      if (existingData.IsValid == true && existingData.IsModified == true
        && existingData.PathType == PathDataType.Orthogonal)
      {
        // Working on a clone keeps the job's existing path unchanged when the adjustment is
        // rejected.
        pathData = job.ExistingPath.Clone();

        // Attempt to adjust the existing path rather than calculating a completely new path.
        if (OrthogonalPathAdjustmentHelper.AdjustPath(
          pathData, job.Source.Position, job.Sink.Position) == true)
        {
          int index0 = 0;
          int index1 = pathData.Points.Count - 1;

          // Set the positions of all connection sibling ends.
          pathData.Points[index0] = srcPosition;
          pathData.Points[index1] = snkPosition;

          try
          {
            // Check if there is a collision.
            if (CollisionDetector.IsColliding(pathData.Points, srcBoundingBox) == true
              || CollisionDetector.IsColliding(pathData.Points, snkBoundingBox) == true)
            {
              pathData = null;
            }
            else
            {
              // Restore the original position of the connection points so that they will be 
              // possible to detect later.
              pathData.Points[index0] = job.Source.Position;
              pathData.Points[index1] = job.Sink.Position;
              pathData.IsModified = true;
            }
          }
          catch (ArgumentException)
          {
            pathData = null;
          }
        }
        else
        {
          pathData = null;
        }
      }

      return pathData;
    }

    /// <summary>
    /// Gets the position of the connection end point outside of the node bounding box of 
    /// the corresponding connection node (the node that contains the <see cref="Connector"/>
    /// element).
    /// </summary>
    /// <param name="boundingBox">
    /// Corresponding node bounding box, either the end point node or an inflated version of it.
    /// </param>
    /// <param name="end">A connection end.</param>
    /// <returns>
    /// A new position that is more relevant to use than the orginal position for all path 
    /// calculation methods.
    /// </returns>
    static Point GetOuterPoint(Rect boundingBox, PathEnd end)
    {
      Point point = end.Position;
      if (end.Connector != null && end.Connector.Node != null)
      {
        // The end is moved straight out to the nearest box edge on its side, keeping the other
        // coordinate; any other orientation keeps the original position.
        ShapeSide s = end.Position.GetOrientation(boundingBox);
        switch (s)
        {
          case ShapeSide.Top:
            point = new Point(end.Position.X, boundingBox.Top);
            break;

          case ShapeSide.Bottom:
            point = new Point(end.Position.X, boundingBox.Bottom);
            break;

          case ShapeSide.Right:
            point = new Point(boundingBox.Right, end.Position.Y);
            break;

          case ShapeSide.Left:
            point = new Point(boundingBox.Left, end.Position.Y);
            break;
        }
      }

      return point;
    }

    /// <summary>
    /// Gets an inflated version of the bounding box for the specified node.
    /// </summary>
    /// <param name="diagram">Diagram for coordinate translation.</param>
    /// <param name="margin">The amount to inflate the bounding box with.</param>
    /// <param name="end">Defines the element to calculate the box for.</param>
    static Rect GetOuterBoundingBox(IDiagram diagram, double margin, PathEnd end)
    {
      // Without a node, the box is an empty rectangle at the end position and it is not inflated.
      Rect boundingBox = new Rect(end.Position, new Size());

      if (end.Connector != null && end.Connector.Node != null)
      {
        var element = end.Connector.Node as UIElement;
        if (element != null)
        {
          var gt = element.TransformToVisual((UIElement)diagram);
          if (gt != null)
          {
            // The box starts at the origin of the element itself and is then mapped into diagram
            // space.
            boundingBox = new Rect(MathExtensions.ZeroPoint, element.RenderSize);
            boundingBox = gt.TransformBounds(boundingBox);
          }
        }
        else
        {
          // Non-visual nodes fall back to their reported bounds, which are taken to be in diagram
          // coordinates already.
          boundingBox = end.Connector.Node.Bounds;
        }

        boundingBox = boundingBox.Inflate(margin);
      }

      return boundingBox;
    }

    readonly DirectPathCalculator _directPathCalculator = new DirectPathCalculator();
    readonly CollisionSpace _collisionSpace = new CollisionSpace();
    private static TimeSpan? _timeout = TimeSpan.FromSeconds(1);
  }
}

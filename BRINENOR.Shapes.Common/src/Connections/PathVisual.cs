/*
 * Mutable result holder for a drawn path: the geometry to render, a separate collision geometry,
 * and the position and angle of each end decorator.
 */
using System.Windows;
using System.Windows.Media;

namespace BRINENOR.Shapes.Common.Connections
{
    public sealed class PathVisual
    {
        #region Public properties

        public PathGeometry Geometry { get; set; }
        public PathGeometry CollisionGeometry { get; set; }
        public Point SourceDecoratorPosition { get; set; }
        public double SourceDecoratorAngle { get; set; }
        public Point SinkDecoratorPosition { get; set; }
        public double SinkDecoratorAngle { get; set; }

        #endregion

        #region Constructors

        public PathVisual()
        {
        }

        #endregion
    }
}

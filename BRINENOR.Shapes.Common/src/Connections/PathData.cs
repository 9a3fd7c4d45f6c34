/*
 * Ordered list of points forming a connection route, tagged with a path type and a modified flag.
 * Clone builds an independent copy. Equality and hashing both cover the points, the flag and the
 * type, so two paths with identical content compare equal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using BRINENOR.Utils;

namespace BRINENOR.Shapes.Common.Connections
{
    public sealed class PathData : ICloneable<PathData>, IEquatable<PathData>
    {
        #region Public properties

        public PointCollection Points
        {
            get { return _points; }
        }

        /// <summary>
        /// A route needs a start and an end, so an empty or single-point path is invalid.
        /// </summary>
        public Boolean IsValid
        {
            get { return Points.Count >= 2; }
        }

        public Boolean IsModified { get; set; }

        public PathDataType PathType { get; private set; }

        #endregion

        #region Private fields

        /// <summary>
        /// The collection object is never replaced; callers change the route by editing Points in
        /// place.
        /// </summary>
        private readonly PointCollection _points = new PointCollection();

        #endregion

        #region Constructors

        public PathData(PathDataType type)
        {
            PathType = type;
        }

        /// <summary>
        /// A null sequence leaves the path empty instead of throwing.
        /// </summary>
        public PathData(PathDataType type, IEnumerable<Point> points)
        {
            PathType = type;
            if (points != null)
            {
                foreach (Point point in points)
                {
                    Points.Add(point);
                }
            }
        }

        #endregion

        public PathData Clone()
        {
            var result = new PathData(PathType);
            // Point is a struct, so copying each entry gives the clone its own values.
            foreach (Point point in Points)
            {
                result.Points.Add(point);
            }

            result.IsModified = IsModified;
            
            return result;
        }

        #region IEquatable<PathData> overrides

        public override Boolean Equals(Object obj)
        {
            Boolean result = false;
            var convertedObj = obj as PathData;
            if (convertedObj != null)
            {
                result = Equals(convertedObj);
            }

            return result;
        }

        public Boolean Equals(PathData other)
        {
            Boolean result = false;
            if (other != null)
            {
                result = AdvancedObjectComparer.AreEquals(Points, other.Points);

                if (result)
                {
                    result = IsModified == other.IsModified;
                }

                if (result)
                {
                    result = PathType == other.PathType;
                }
            }

            return result;
        }

        /// <summary>
        /// Combines the point collection hash with the flag and type by XOR, matching the three
        /// values Equals checks.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return Points.CreateHashCode() ^ IsModified.GetHashCode() ^
                   PathType.GetHashCode();
        }

        #endregion
    }
}

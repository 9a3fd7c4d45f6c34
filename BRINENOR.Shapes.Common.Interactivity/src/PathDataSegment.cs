/*
 * A single segment of a polyline that reads and writes its endpoints either from its own fields
 * or, once added to a PathDataSegmentCollection, from that collection's shared point list. Because
 * neighbouring segments share a point, moving the end of one attached segment moves the start of
 * the next. On removal the collection has the segment copy its current endpoints locally, so it
 * keeps them after detaching.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;

namespace BRINENOR.Shapes.Common.Interactivity
{
    /// <summary>
    ///   Represents a segment of path data.
    /// </summary>
    public sealed class PathDataSegment
    {
        #region Fields

        /// <summary>
        /// The owning collection, or null while detached; set and cleared only by the Notify
        /// methods.
        /// </summary>
        PathDataSegmentCollection _collection;

        #endregion

        #region Properties

        public Point Start
        {
            get
            {
                // While attached, the local field is not read and may be stale.
                return _collection == null ? _start : _collection.GetSegmentStart(this);
            }
            set
            {
                if (_collection != null)
                {
                    _collection.SetSegmentStart(this, value);
                }

                // The local copy is also updated when attached, but reads still come from the
                // collection.
                _start = value;
            }
        }

        /// <summary>
        /// A segment that was never attached or assigned reports NaN coordinates.
        /// </summary>
        Point _start = new Point(double.NaN, double.NaN);


        public Point End
        {
            get
            {
                return _collection == null ? _end : _collection.GetSegmentEnd(this);
            }
            set
            {
                if (_collection != null)
                {
                    _collection.SetSegmentEnd(this, value);
                }

                _end = value;
            }
        }

        Point _end = new Point(double.NaN, double.NaN);


        public Point Center
        {
            get
            {
                return new Point
                       {
                           X = 0.5 * (Start.X + End.X),
                           Y = 0.5 * (Start.Y + End.Y)
                       };
            }
        }


        public bool IsLast
        {
            get
            {
                // Compares by reference against the collection's ends; a detached segment is
                // neither first nor last.
                return _collection == null ? false : _collection.Last() == this;
            }
        }

        public bool IsFirst
        {
            get
            {
                return _collection == null ? false : _collection.First() == this;
            }
        }


        internal void NotifyAdded(PathDataSegmentCollection collection)
        {
            _collection = collection;
        }

        /// <summary>
        /// Called while the segment is still in its collection, before the point list changes, so
        /// its coordinates are kept locally once it is removed.
        /// </summary>
        internal void NotifyRemoving()
        {
            _start = Start;
            _end = End;
        }

        internal void NotifyRemoved()
        {
            _collection = null;
        }


        #endregion

        #region Methods

        public double Length()
        {
            // Euclidean distance; for (0,0) to (3,4) this gives 5.
            Point d = new Point(End.X - Start.X, End.Y - Start.Y);

            return Math.Sqrt(d.X * d.X + d.Y * d.Y);
        }


        /// <summary>
        /// For an attached segment this also shifts the end of the previous segment and the start
        /// of the next, since the points are shared.
        /// </summary>
        public void MoveBy(Point offset)
        {
            Start = new Point(Start.X + offset.X, Start.Y + offset.Y);
            End = new Point(End.X + offset.X, End.Y + offset.Y);
        }

        #endregion
    }
}

/*
 * Presents a PointCollection of N points as an observable list of N − 1 segments, where segment i
 * runs from point i to point i + 1. The points are the single store. Segments ask the collection
 * for their coordinates by their own index. The overridden insert, remove, replace and clear
 * operations edit the point list to keep the two in step, and ToPoints returns that same live
 * point collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Media;

namespace BRINENOR.Shapes.Common.Interactivity
{
    public class PathDataSegmentCollection : ObservableCollection<PathDataSegment>
    {
        #region Fields

        /// <summary>
        /// Shared with the caller and edited in place; never replaced.
        /// </summary>
        readonly PointCollection _points;
        /// <summary>
        /// False while the constructor builds segments for existing points, so those inserts leave
        /// the point list alone.
        /// </summary>
        bool _isInitialized;

        #endregion

        #region Constructor

        public PathDataSegmentCollection(PointCollection points)
        {
            Contract.Requires<ArgumentNullException>(points != null, "Points cannot be null.");

            _points = points;

            CreateSegments();
        }

        void CreateSegments()
        {
            // Fewer than two points give no segments.
            for (int i = 1; i < _points.Count; i++)
            {
                // base.Add still goes through the overridden InsertItem, which attaches each
                // segment while _isInitialized is false.
                base.Add(new PathDataSegment());
            }

            _isInitialized = true;
        }

        #endregion

        #region Methods


        #region Overrides of ObservableCollection<PathDataSegment>

        protected override void InsertItem(int index, PathDataSegment item)
        {
            // Rejected because the point index used below is index + 1, which would overflow.
            if (index == Int32.MaxValue)
            {
                throw new ArgumentException("Index must be less than Int32.MaxValue", "index");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (_isInitialized)
            {
                // A new segment adds only its end point; its start is the end of the segment
                // before it. In an empty list it brings its start point too.
                if (_points.Count == 0)
                {
                    _points.Add(item.Start);
                }
                // Example: points A,B,C with an insert at 1 of a segment ending at X gives
                // A,B,X,C; the new segment runs B to X and the old second segment now starts at X.
                // The item's own Start is used only in an empty list.
                _points.Insert(index + 1, item.End);
            }

            base.InsertItem(index, item);
            OnItemAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            if (index == Int32.MaxValue)
            {
                throw new ArgumentException("Index must be less than Int32.MaxValue", "index");
            }

            var segment = this[index];
            // The segment snapshots its endpoints here, while its index still resolves to points.
            segment.NotifyRemoving();

            if (_isInitialized)
            {
                if (Count == 1)
                {
                    // The only segment owns both remaining points, so both go.
                    _points.Clear();
                }
                else
                {
                    // Removing segment 1 from points A,B,C,D drops C and gives A,B,D, so the
                    // following segment now starts at B; removing segment 0 drops B and keeps the
                    // path's first point.
                    _points.RemoveAt(index + 1);
                }
            }

            base.RemoveItem(index);
            OnItemRemoved(segment);
        }

        protected override void SetItem(int index, PathDataSegment item)
        {
            PathDataSegment segmentToRemove = this[index];
            segmentToRemove.NotifyRemoving();

            // Replacing leaves the points untouched: the new segment takes over the old one's
            // coordinates instead of its own, while the old one keeps its snapshot.
            base.SetItem(index, item);
            OnItemAdded(item);
            OnItemRemoved(segmentToRemove);
        }

        protected override void ClearItems()
        {
            foreach (var segment in this)
            {
                segment.NotifyRemoving();
            }

            if (_isInitialized)
            {
                _points.Clear();
            }

            // Copied before clearing so the removed segments can still be detached afterward.
            var removedSegments = new List<PathDataSegment>(this);

            base.ClearItems();

            foreach (var segment in removedSegments)
            {
                OnItemRemoved(segment);
            }
        }

        protected virtual void OnItemAdded(PathDataSegment item)
        {
            if (item != null)
            {
                item.NotifyAdded(this);
            }
        }

        protected virtual void OnItemRemoved(PathDataSegment item)
        {
            if (item != null)
            {
                item.NotifyRemoved();
            }
        }

        #endregion


        #region Position methods

        public Point GetSegmentStart(PathDataSegment segment)
        {
            Contract.Requires<ArgumentNullException>(segment != null, "Segment cannot be null.");

            // Every coordinate access does a linear IndexOf search.
            int index = VerifyIndex(segment);

            return _points[index];
        }

        public Point GetSegmentEnd(PathDataSegment segment)
        {
            Contract.Requires<ArgumentNullException>(segment != null, "Segment cannot be null.");

            int index = VerifyIndex(segment);
            return _points[index + 1];
        }


        public void SetSegmentStart(PathDataSegment segment, Point point)
        {
            Contract.Requires<ArgumentNullException>(segment != null, "Segment cannot be null.");

            int index = VerifyIndex(segment);

            _points[index] = point;
        }

        public void SetSegmentEnd(PathDataSegment segment, Point point)
        {
            Contract.Requires<ArgumentNullException>(segment != null, "Segment cannot be null.");

            int index = VerifyIndex(segment);

            _points[index + 1] = point;
        }

        [ContractVerification(false)]
        int VerifyIndex(PathDataSegment segment)
        {
            // A segment not in this collection gives an ArgumentException.
            int index = IndexOf(segment);

            if (index < 0)
            {
                throw new ArgumentException("Path segment is not a part of the collection.", "segment");
            }

            return index;
        }

        #endregion


        #region ToPath methods

        public PointCollection ToPoints()
        {
            // The live collection, not a copy; adding or removing points through it does not
            // change the segment count.
            return _points;
        }

        #endregion

        #endregion
    }
}

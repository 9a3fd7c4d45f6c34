/*
 * Simplifies a segment path by removing small jogs. When segments i and i + 2 are both exactly
 * horizontal or both exactly vertical and lie within 10 units of each other, segment i is
 * stretched to the far end of segment i + 2. The two segments after it are then removed. Segment
 * coordinates are shared points, so stretching one segment also reshapes its neighbours, and the
 * removals splice the path back together.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Shapes.Common.Interactivity
{
    [ContractVerification(false)]
    public static class PathDataSegmentCollectionOptimizer
    {
        /// <summary>
        /// Maximum distance between two parallel segments' lines for them to be merged.
        /// </summary>
        const double PositionTolerance = 10;

        public static void Optimize(PathDataSegmentCollection pathDataSegmentCollection)
        {
            // Count is re-read each pass, so the bound shrinks as segments are removed.
            for (int i = 0; i < pathDataSegmentCollection.Count - 2; i++)
            {
                PathDataSegment segment1 = pathDataSegmentCollection[i];
                PathDataSegment segment2 = pathDataSegmentCollection[i + 2];

                bool isSegment1First = i == 0;
                bool isSegment2Last = i == (pathDataSegmentCollection.Count - 3);

                // cannot change unique segments
                if (isSegment1First && isSegment2Last)
                {
                    // With exactly three segments both path endpoints would have to stay fixed, so
                    // the triple is left as is.
                    continue;
                }

                bool segmentsUnion = false;

                if (CanUnionHorizontal(segment1, segment2))
                {
                    UnionHorizontal(segment1, segment2, isSegment2Last);
                    segmentsUnion = true;
                }

                if (CanUnionVertical(segment1, segment2))
                {
                    UnionVertical(segment1, segment2, isSegment2Last);
                    segmentsUnion = true;
                }

                if (segmentsUnion)
                {
                    // Trace with points P0 to P5: extending segment 0 moves P1, and the two
                    // removals delete P2 then P3, leaving P0, P1, P4, P5, so segment 0 now joins
                    // the segment that followed the old segment 2.
                    pathDataSegmentCollection.RemoveAt(i + 1);
                    pathDataSegmentCollection.RemoveAt(i + 1);
                }
            }
        }

        static void UnionVertical(PathDataSegment segment1, PathDataSegment segment2, bool isSegment2Last)
        {
            // The last segment's end is the fixed end of the path, so its x is kept and segment1's
            // start is moved onto it too; otherwise segment1's own x is kept.
            double x = isSegment2Last ? segment2.End.X : segment1.End.X;

            if (isSegment2Last)
            {
                // Moving segment1's start also shifts the end of the segment before it.
                segment1.Start = new Point(x, segment1.Start.Y);
            }

            segment1.End = new Point(x, segment2.End.Y);
        }


        static void UnionHorizontal(PathDataSegment segment1, PathDataSegment segment2, bool isSegment2Last)
        {
            double y = isSegment2Last ? segment2.End.Y : segment1.End.Y;

            if (isSegment2Last)
            {
                segment1.Start = new Point(segment1.Start.X, y);
            }

            segment1.End = new Point(segment2.End.X, y);
        }

        static bool CanUnionVertical(PathDataSegment segment1, PathDataSegment segment2)
        {
            // First segment is vertical
            if (segment1.Start.X == segment1.End.X)
            {
                // Second segment is vertical
                if (segment2.Start.X == segment2.End.X)
                {
                    // Segments are alligned with a small tolerance
                    double sep = Math.Abs(segment1.Start.X - segment2.Start.X);

                    return sep < PositionTolerance;
                }
            }

            return false;
        }


        static bool CanUnionHorizontal(PathDataSegment segment1, PathDataSegment segment2)
        {
            // First segment is horizontal
            if (segment1.Start.Y == segment1.End.Y)
            {
                // Second segment is horizontal
                if (segment2.Start.Y == segment2.End.Y)
                {
                    // Segments are alligned with a small tolerance
                    double sep = Math.Abs(segment1.Start.Y - segment2.Start.Y);

                    // Example: horizontal segments at y 100 and 106 are 6 apart and merge, at y
                    // 100 unless the second is last; at 110 they would stay apart.
                    return sep < PositionTolerance;
                }
            }

            return false;
        }
    }
}

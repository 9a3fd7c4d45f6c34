using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.Interactivity.Utils;

namespace BRINENOR.Shapes.Common.Interactivity {
	/// <summary>
	/// Provides a connection segment transformer for transforming a connection path.
	/// </summary>
	public sealed class ConnectionSegmentTransformer : Control {


		#region Information

		/// <summary>
		/// The transformer is placed at the segment center through this transform rather than by
		/// layout; drag deltas are added to it directly.
		/// </summary>
		private readonly TranslateTransform _transform;
		private bool _isHorizontal;
		private readonly PathDataSegmentCollection _segmentCollection;
		private readonly PathDataSegment _segment;

		/// <summary>
		/// Gets the line segment that is being transformed.
		/// </summary>
		public PathDataSegment Segment {
			get { return this._segment; }
		}

		#endregion


		#region Events

		/// <summary>
		/// Occurs when a segment transformed is started.
		/// </summary>
		public event EventHandler SegmentTransformedStarting;

		/// <summary>
		/// Raises the <see cref="SegmentTransformedStarting"/> event.
		/// </summary>
		private void OnSegmentTransformedStarting(EventArgs e) {
			EventHandler handler = SegmentTransformedStarting;
			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs when a segment transformed is completed.
		/// </summary>
		public event EventHandler SegmentTransformingCompleted;

		/// <summary>
		/// Raises the <see cref="SegmentTransformingCompleted"/> event.
		/// </summary>
		private void OnSegmentTransformingCompleted(EventArgs e) {
			EventHandler handler = SegmentTransformingCompleted;
			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs when a segment is resized.
		/// </summary>
		public event EventHandler SegmentTransformed;

		/// <summary>
		/// Raises the <see cref="SegmentTransformed"/> event.
		/// </summary>
		private void OnSegmentTransformed(EventArgs e) {
			EventHandler handler = this.SegmentTransformed;
			if (handler != null) {
				handler(this, e);
			}
		}

		#endregion


		#region Initialization and Updating

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionSegmentTransformer"/> class.
		/// </summary>
		/// <param name="connection"> The shape for which the transformer is created. </param>
		/// <param name="segment"> The line segment transformed by this </param>
		/// <param name="segmentCollection"> The collection containing <paramref name="segment"/>. </param>
		public ConnectionSegmentTransformer(Connection connection, PathDataSegmentCollection segmentCollection, PathDataSegment segment) {
			// PRECONDITIONS
			Contract.Requires(connection != null, "Connection cannot be null.");
			Contract.Requires(segmentCollection != null, "Segment cannot be null.");
			Contract.Requires(segment != null, "Segment collection cannot be null.");

			this._transform = new TranslateTransform();

			this.DefaultStyleKey = typeof(ConnectionSegmentTransformer);

			this._segment = segment;
			this._segmentCollection = segmentCollection;

			MouseThumb mouseThumb = new MouseThumb();
			mouseThumb.DragStarted += this.mouseThumb_DragStarted;
			mouseThumb.DragDelta += this.mouseThumb_DragDelta;
			mouseThumb.DragCompleted += this.mouseThumb_DragCompleted;
			// The thumb measures mouse offsets relative to the connection's diagram, so the deltas
			// are in diagram coordinates.
			mouseThumb.Bind(this, x => (FrameworkElement)connection.Diagram);

			this.RenderTransform = this._transform;

			// Positions the transformer and sets the cursor at once, so it is correct before the
			// first drag.
			this.UpdatePosition();
		}

		/// <summary>
		/// Updates the position and orientation of this transformer.
		/// </summary>
		public void UpdatePosition() {
			Point center = this._segment.Center;
			this._transform.X = center.X;
			this._transform.Y = center.Y;

			// A segment with equal start and end Y is horizontal, so it can only be dragged
			// vertically; any other segment, including a diagonal one, is treated as vertical and
			// moves only along X.
			this._isHorizontal = this._segment.Start.Y == this._segment.End.Y;
			if (this._isHorizontal) {
				this.Cursor = Cursors.SizeNS;
			}
			else {
				this.Cursor = Cursors.SizeWE;
			}
		}

		#endregion


		#region Transformation

		private void mouseThumb_DragStarted(object sender, MouseThumbEventArgs e) {
			this.OnSegmentTransformedStarting(EventArgs.Empty);

			// An end segment cannot move freely because its endpoint is pinned to a connector, so
			// the drag first inserts extra segments that keep the path attached while this one
			// shifts.
			Point center = this._segment.Center;
			if (this._segment.IsFirst) {
				// Two zero-length segments ending at the old center are inserted at the front, so
				// this segment is no longer first and the path keeps a fixed start to bend from.
				this._segmentCollection.Insert(0, new PathDataSegment { End = center });
				this._segmentCollection.Insert(0, new PathDataSegment { End = center });
			}
			else if (this._segment.IsLast) {
				// The original end is saved before it is overwritten, so the final added segment
				// still reaches the sink. For example, an end at (100, 40) with center (60, 40)
				// becomes 60,40 then 60,40 then 100,40.
				Point oldEnd = this._segment.End;
				this._segmentCollection.Add(new PathDataSegment { End = center });
				this._segmentCollection.Add(new PathDataSegment { End = oldEnd });
				this._segment.End = center;
			}
		}

		private void mouseThumb_DragDelta(object sender, MouseThumbEventArgs e) {
			// Only the axis across the segment's orientation is applied, so the transformer and
			// the segment move together and the segment keeps its orientation.
			if (this._isHorizontal) {
				this._transform.Y += e.MouseOffset.Y;
				this._segment.MoveBy(new Point(0d, e.MouseOffset.Y));
			}
			else {
				this._transform.X += e.MouseOffset.X;
				this._segment.MoveBy(new Point(e.MouseOffset.X, 0d));
			}

			this.OnSegmentTransformed(EventArgs.Empty);
		}

		private void mouseThumb_DragCompleted(object sender, MouseThumbEventArgs e) {
			this.OnSegmentTransformingCompleted(EventArgs.Empty);
		}

		#endregion


	}
}

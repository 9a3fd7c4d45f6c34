/*
 * Shows drag handles on the segments of an orthogonal connection's path while that connection is
 * the only selected shape. Visibility follows the diagram's selection. Becoming visible subscribes
 * to PathChanged and builds a PathDataSegmentCollection from the path points, with one
 * ConnectionSegmentTransformer for each segment longer than 30; collapsing releases them. The
 * handles edit the shared _segments collection, and each drag step writes it back as a new path,
 * optimizing it on the last step, all inside one "Path changed." transaction.
 * _isPathChangedByTransformer lets PathChanged tell these writes, which only move handles, from
 * outside changes, which rebuild them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Utils.Collections;

namespace BRINENOR.Shapes.Common.Interactivity {
    [TemplatePart(Name = TransformerGridPart, Type = typeof(Grid))]
    public sealed class ConnectionSegmentAdorner : ShapeBaseAdorner<Connection> {
        public const string TransformerGridPart = "TransformerGrid";

        public ConnectionSegmentAdorner() {
            DefaultStyleKey = typeof(ConnectionSegmentAdorner);
            // Starts collapsed; ChangeVisibility, run on attach and on selection changes, shows
            // it.
            Visibility = Visibility.Collapsed;
        }

        public override void OnApplyTemplate() {
            BindXamlElements();

            // The template arrives only once the adorner is visible, after OnVisible ran with no
            // grid, so the handles of the first selection are created here.
            if (Visibility == Visibility.Visible && _transformers.Count == 0) {
                CreateTransformers();
            }

            base.OnApplyTemplate();
        }

        private void BindXamlElements() {
            _transformerGrid = GetTemplateChild(TransformerGridPart) as Panel;
        }

        protected override void OnAttached() {
            // The diagram is stored so that OnDetaching unsubscribes from the same diagram, even
            // if the connection's Diagram changes later.
            _attachedDiagram = this.AssociatedObject.Diagram;
            if (_attachedDiagram != null) {
                _attachedDiagram.SelectionChanged += this.Diagram_SelectionChanged;
                ChangeVisibility();
            }

            base.OnAttached();
        }

        protected override void OnDetaching() {
            if (_attachedDiagram != null) {
                _attachedDiagram.SelectionChanged -= this.Diagram_SelectionChanged;
                _attachedDiagram = null;
            }

            base.OnDetaching();
        }

        private void Diagram_SelectionChanged(object sender, EventArgs e) {
            // While the connection is disabled or not editable, selection changes are ignored and
            // the visibility stays as it is.
            if (AssociatedObject.IsEnabled && AssociatedObject.IsEditable) {
                ChangeVisibility();
            }
        }

        private void ChangeVisibility() {
            // Example: selecting this connection together with one other shape makes the count 2,
            // so the adorner collapses.
            if (AssociatedObject.IsSelected && Diagram.SelectedShapes.Count == 1) {
                Visibility = Visibility.Visible;
            } else {
                Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnVisible() {
            AssociatedObject.PathChanged += this.AssociatedObject_PathChanged;

            CreateTransformers();

            base.OnVisible();
        }

        protected override void OnCollapsed() {
            AssociatedObject.PathChanged -= this.AssociatedObject_PathChanged;

            ReleaseTransformers();

            base.OnCollapsed();
        }

        private void AssociatedObject_PathChanged(object sender, ValueChangedEventArgs<IConnection, PathData> e) {
            // When the path stops being orthogonal, the adorner is collapsed, and OnCollapsed
            // releases the handles.
            if (AssociatedObject.Path.PathType == PathDataType.Orthogonal) {
                ChangeVisibility();

                // The flag is cleared after every orthogonal PathChanged, so the next outside
                // change rebuilds the handles.
                if (!_isPathChangedByTransformer) {
                    ReleaseTransformers();
                    CreateTransformers();
                } else {
                    // After the adorner's own write the handles keep their segments and are only
                    // repositioned.
                    foreach (ConnectionSegmentTransformer transformer in _transformers) {
                        if (transformer != null) {
                            transformer.UpdatePosition();
                        }
                    }
                }

                _isPathChangedByTransformer = false;
            } else {
                Visibility = Visibility.Collapsed;
            }
        }

        private void transformer_SegmentTransformedStarting(object sender, EventArgs e) {
            StateTracker.StartTransaction("Path changed.");
        }

        private void transformer_SegmentTransformed(object sender, EventArgs e) {
            UpdatePath(false);
        }

        private void transformer_SegmentTransformingCompleted(object sender, EventArgs e) {
            UpdatePath(true);

            StateTracker.CommitTransaction();
        }

        private void UpdatePath(bool optimize) {
            // The flag is set before Path is assigned, so a PathChanged raised by that assignment
            // is treated as this adorner's own change.
            _isPathChangedByTransformer = true;

            if (_segments != null) {
                if (optimize) {
                    // Optimization runs only on the final step; any segments it adds or removes
                    // reach segments_CollectionChanged, which creates or releases their handles.
                    PathDataSegmentCollectionOptimizer.Optimize(_segments);
                }

                AssociatedObject.Path = new PathData(PathDataType.Orthogonal, _segments.ToPoints());
                AssociatedObject.Path.IsModified = true;
            }
        }

        private void segments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            var segments = sender as PathDataSegmentCollection;
            if (segments != null) {
                if (e.NewItems != null) {
                    foreach (var newItem in e.NewItems) {
                        var item = newItem as PathDataSegment;
                        if (item != null) {
                            CreateTransformer(item, segments);
                        }
                    }
                }

                if (e.OldItems != null) {
                    foreach (var oldItem in e.OldItems) {
                        // Removed segments are matched by reference to a handle's Segment;
                        // segments too short to have a handle find none and are skipped.
                        var item = _transformers.FirstOrDefault(x => x.Segment == oldItem);
                        if (item != null) {
                            ReleaseTransformer(item, true);
                        }
                    }
                }
            }
        }

        private void CreateTransformers() {
            // A path with two points or fewer gets no handles.
            if (AssociatedObject.Path.PathType == PathDataType.Orthogonal && AssociatedObject.Path.Points.Count > 2 && _transformerGrid != null && _transformerGrid.Children != null) {
                var segments = new PathDataSegmentCollection(AssociatedObject.Path.Points);
                segments.CollectionChanged += this.segments_CollectionChanged;

                foreach (PathDataSegment segment in segments) {
                    if (segment != null) {
                        CreateTransformer(segment, segments);
                    }
                }

                // This collection is kept and written back as the path by UpdatePath.
                _segments = segments;
            }
        }

        [Pure]
        private void CreateTransformer(PathDataSegment segment, PathDataSegmentCollection segments) {
            // Example: a segment of length 25 gets no handle, while one of length 40 does.
            if (_transformerGrid != null && _transformerGrid.Children != null && segment.Length() > minimumSegmentLengthToCreateTransformer) {
                var item = new ConnectionSegmentTransformer(AssociatedObject, segments, segment);
                item.SegmentTransformed += this.transformer_SegmentTransformed;
                item.SegmentTransformedStarting += this.transformer_SegmentTransformedStarting;
                item.SegmentTransformingCompleted += this.transformer_SegmentTransformingCompleted;

                _transformers.Add(item);
                _transformerGrid.Children.Add(item);
            }
        }

        private void ReleaseTransformers() {
            if (_transformerGrid != null && _transformerGrid.Children != null) {
                foreach (ConnectionSegmentTransformer transformer in _transformers) {
                    if (transformer != null) {
                        // remove is false because removing entries from _transformers while
                        // enumerating it would throw; the list and grid are cleared afterwards
                        // instead.
                        ReleaseTransformer(transformer, false);
                    }
                }

                _transformers.Clear();
                _transformerGrid.Children.Clear();
            }

            if (_segments != null) {
                _segments.CollectionChanged -= this.segments_CollectionChanged;
                _segments = null;
            }
        }

        [Pure]
        private void ReleaseTransformer(ConnectionSegmentTransformer transformer, bool remove) {
            transformer.SegmentTransformed -= this.transformer_SegmentTransformed;
            transformer.SegmentTransformedStarting -= this.transformer_SegmentTransformedStarting;
            transformer.SegmentTransformingCompleted -= this.transformer_SegmentTransformingCompleted;

            // remove is true only for single handles dropped through collection changes.
            if (remove && _transformerGrid != null && _transformerGrid.Children != null) {
                _transformers.Remove(transformer);
                _transformerGrid.Children.Remove(transformer);
            }
        }

        private const double minimumSegmentLengthToCreateTransformer = 30d;

        private Panel _transformerGrid;
        private bool _isPathChangedByTransformer;
        private PathDataSegmentCollection _segments;
        private IDiagram _attachedDiagram;
        private readonly List<ConnectionSegmentTransformer> _transformers = new List<ConnectionSegmentTransformer>();
    }
}

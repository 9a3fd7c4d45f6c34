/*
 * Shows one draggable ConnectionPointTransformer for each ConnectionPoint of the adorned
 * connection, placed in the template's TransformerGrid panel. Handles are created when the adorner
 * becomes visible, or in OnApplyTemplate when the template arrives later, and are unbound and
 * cleared when it collapses; _transformers holds the same handles as the grid's children. A
 * handle's drag start opens a "Connection relinked." transaction and disables collision avoidance,
 * and its completion re-enables avoidance, rebuilds the path and commits, so one relink is one
 * undo step.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRINENOR.Shapes.Common.Connections;

namespace BRINENOR.Shapes.Common.Interactivity {
    [TemplatePart(Name = TransformerGridPart, Type = typeof(Grid))]
    public sealed class ConnectionPointAdorner : ShapeBaseAdorner<Connection> {
        public const string TransformerGridPart = "TransformerGrid";

        public ConnectionPointAdorner() {
            DefaultStyleKey = typeof(ConnectionPointAdorner);

            ActivateDefaultBehavior();
        }

        public override void OnApplyTemplate() {
            BindXamlElements();

            // The Count check stops OnApplyTemplate from adding a second set of handles when
            // OnVisible has already created them.
            if (Visibility == Visibility.Visible && _transformers.Count == 0) {
                CreateTransformers();
            }

            base.OnApplyTemplate();
        }

        private void BindXamlElements() {
            _transformerGrid = GetTemplateChild(TransformerGridPart) as Panel;
        }

        protected override void OnVisible() {
            Invalidate();
            CreateTransformers();

            base.OnVisible();
        }

        protected override void OnCollapsed() {
            ReleaseTransformers();

            base.OnCollapsed();
        }

        private void transformer_TransformationStarting(object sender, ConnectionPointTransformationEventArgs e) {
            StateTracker.StartTransaction("Connection relinked.");

            AssociatedObject.IsAvoidingCollisions = false;
        }

        private void transformer_TransformingCompleted(object sender, ConnectionPointTransformationEventArgs e) {
            AssociatedObject.IsAvoidingCollisions = true;
            AssociatedObject.InvalidatePath();

            StateTracker.CommitTransaction();
        }

        [Pure]
        private void CreateTransformers() {
            // Nothing is created until the template supplies the grid and the connection reports
            // IsReady.
            if (_transformerGrid != null && _transformerGrid.Children != null && AssociatedObject.IsReady) {
                // Only points of the concrete ConnectionPoint type get a handle, because the
                // transformer's constructor takes that type.
                var points = AssociatedObject.Points.OfType<BRINENOR.Shapes.Common.Connections.ConnectionPoint>();
                foreach (BRINENOR.Shapes.Common.Connections.ConnectionPoint point in points) {
                    if (point != null) {
                        var item = new ConnectionPointTransformer(point);
                        item.TransformationStarting += this.transformer_TransformationStarting;
                        item.TransformingCompleted += this.transformer_TransformingCompleted;

                        _transformers.Add(item);
                        _transformerGrid.Children.Add(item);
                    }
                }
            }
        }

        [Pure]
        private void ReleaseTransformers() {
            if (_transformerGrid != null && _transformerGrid.Children != null) {
                // Unbinding detaches each handle from its point's events, so a released handle no
                // longer follows the point.
                foreach (ConnectionPointTransformer transformer in _transformers) {
                    if (transformer != null) {
                        transformer.Unbind();
                    }
                }

                _transformers.Clear();
                _transformerGrid.Children.Clear();
            }
        }

        private Panel _transformerGrid;
        /// <summary>
        /// Holds the handles that were added to _transformerGrid, so they can be unbound before the
        /// grid is cleared.
        /// </summary>
        private readonly List<ConnectionPointTransformer> _transformers = new List<ConnectionPointTransformer>();
    }
}

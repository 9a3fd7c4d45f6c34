using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Utils.Mathematics;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common.Interactivity {
  /// <summary>
  /// Enables scaling for shapes that implement <see cref="INode"/>.
  /// </summary>
  [TemplateVisualState(GroupName = "CommonStates", Name = NormalState)]
  [TemplateVisualState(GroupName = "CommonStates", Name = ResizingState)]
  public class NodeBaseScalingAdorner : NodeBaseAdorner<NodeBase> {
    /// <summary>
    /// The minimum node width and height.
    /// </summary>
    public const double MinimumSize = 20;
    /// <summary>
    /// The normal node visual state.
    /// </summary>
    public const string NormalState = "Normal";
    /// <summary>
    /// The resizing node visual state.
    /// </summary>
    public const string ResizingState = "Resizing";
    /// <summary>
    /// Whether the visual states should change.
    /// </summary>
    public static readonly DependencyProperty IsChangingStatesProperty = DependencyProperty.Register("IsChangingStates", typeof(bool), typeof(NodeBaseScalingAdorner), new PropertyMetadata(false));
    /// <summary>
    /// The DependencyProperty for the ability to resize horizontally.
    /// </summary>
    public static readonly DependencyProperty CanResizeHorizontalProperty = DependencyProperty.Register("CanResizeHorizontal", typeof(bool), typeof(NodeBaseScalingAdorner), new PropertyMetadata(true));
    /// <summary>
    /// The DependencyProperty for the ability to resize vertically.
    /// </summary>
    public static readonly DependencyProperty CanResizeVerticalProperty = DependencyProperty.Register("CanResizeVertical", typeof(bool), typeof(NodeBaseScalingAdorner), new PropertyMetadata(true));
    /// <summary>
    /// Gets or sets whether the visual states should be changed when this adorner is resizing.
    /// </summary>
    public bool IsChangingStates {
      get {
        return (bool) GetValue(IsChangingStatesProperty);
      }
      set {
        SetValue(IsChangingStatesProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether the shape(s) can be resized horizontally.
    /// </summary>
    public bool CanResizeHorizontal {
      get {
        return (bool) GetValue(CanResizeHorizontalProperty);
      }
      set {
        SetValue(CanResizeHorizontalProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether the shape(s) can be resized vertically.
    /// </summary>
    public bool CanResizeVertical {
      get {
        return (bool) GetValue(CanResizeVerticalProperty);
      }
      set {
        SetValue(CanResizeVerticalProperty, value);
      }
    }

    private readonly List<TargetNodeContainer> _containers = new List<TargetNodeContainer>();

    /// <summary>
    /// Initializes a new instance of the <see cref="NodeBaseScalingAdorner"/> class.
    /// </summary>
    public NodeBaseScalingAdorner() {
      DefaultStyleKey = typeof (NodeBaseScalingAdorner);
      ActivateDefaultBehavior();
    }

    #region Overridden Methods
    /// <inheritdoc/>
    public override void OnApplyTemplate() {
      BindXamlElements();
      base.OnApplyTemplate();
    }

    /// <inheritdoc/>
    protected override void OnAttached() {
      // Attaching to a node that cannot resize is treated as a setup error and fails straight
      // away.
      if (!AssociatedObject.CanResize) {
        throw new InvalidOperationException("Resize adorner has been attached to a node that cannot be resized.");
      }

      base.OnAttached();
    }
    #endregion

    #region Event Handling Methods
    /// <summary>
    /// Binds Xaml elements that are defined in the ControlTemplate.
    /// </summary>
    private void BindXamlElements() {
      var scaleThumbs = this.GetChildObjects<Thumb>();
      foreach (var thumb in scaleThumbs) {
        if (thumb != null) {
          thumb.DragCompleted += scaleThumb_DragCompleted;
          thumb.DragStarted += scaleThumb_DragStarted;
          thumb.DragDelta += scaleThumb_DragDelta;
        }
      }
    }

    /// <summary>
    /// Handles the DragStarted event of the thumb control.
    /// </summary>
    private void scaleThumb_DragStarted(object sender, DragStartedEventArgs e) {
      if (CanResizeHorizontal || CanResizeVertical) {
        StateTracker.StartTransaction("Nodes resized.");
        // Only resizable nodes in the current selection are changed, whichever node's thumb is
        // being dragged.
        var selectedNodes = Diagram.SelectedShapes.OfType<INode>().Where(x => x.CanResize);
        selectedNodes.SetAvoidCollisionsForAllRelatedConnections(false);

        foreach (var node in selectedNodes) {
          if (node != null && node.CanResize) {
            var element = (FrameworkElement) node;
            // A NaN size (auto) is replaced by the rendered size, so the -= adjustments below act
            // on a real number instead of leaving NaN.
            if (double.IsNaN(node.Width)) {
              node.Width = element.ActualWidth;
            }
            if (double.IsNaN(node.Height)) {
              node.Height = element.ActualHeight;
            }

            _containers.Add(new TargetNodeContainer(node) {
              InitialX = node.Position.X,
              InitialY = node.Position.Y
            });
          }
        }

        if (IsChangingStates) {
          VisualStateManager.GoToState(this, ResizingState, true);
        }
      }
    }

    /// <summary>
    /// Handles the DragDelta event of the thumb control.
    /// </summary>
    private void scaleThumb_DragDelta(object sender, DragDeltaEventArgs e) {
      if (CanResizeHorizontal || CanResizeVertical) {
        var thumb = sender as Thumb;
        if (thumb != null) {
          foreach (var container in _containers) {
            if (container != null) {
              var node = container.Node;
              var element = container.Node as Control;
              if (element != null) {
                var theta = node.Rotation.ToRad();
                try {
                  var deltaVertical = e.VerticalChange;
                  var deltaHorizontal = e.HorizontalChange;

                  // On a flipped node the thumb on screen maps to the opposite edge in the node's
                  // own frame, so Top and Bottom (or Left and Right) are swapped before the edge
                  // is picked.
                  var verticalAlignment = thumb.VerticalAlignment;
                  if (node.IsFlippedAtXAxis) {
                    switch (verticalAlignment) {
                      case VerticalAlignment.Top:
                        verticalAlignment = VerticalAlignment.Bottom;
                        break;
                      case VerticalAlignment.Bottom:
                        verticalAlignment = VerticalAlignment.Top;
                        break;
                    }
                  }
                  var horizontalAlignment = thumb.HorizontalAlignment;
                  if (node.IsFlippedAtYAxis) {
                    switch (horizontalAlignment) {
                      case HorizontalAlignment.Left:
                        horizontalAlignment = HorizontalAlignment.Right;
                        break;
                      case HorizontalAlignment.Right:
                        horizontalAlignment = HorizontalAlignment.Left;
                        break;
                    }
                  }

                  // The delta is turned into the amount the size shrinks: a positive value makes
                  // the node smaller. Dragging the bottom edge down (positive change) therefore
                  // has to be negated.
                  if (CanResizeVertical) {
                    // vertical change
                    if (node.IsFlippedAtXAxis) {
                      deltaVertical *= -1;
                    }
                    if (verticalAlignment == VerticalAlignment.Bottom) {
                      deltaVertical *= -1;
                    }
                  } else {
                    deltaVertical = 0;
                  }

                  if (CanResizeHorizontal) {
                    // horizontal change
                    if (node.IsFlippedAtYAxis) {
                      deltaHorizontal *= -1;
                    }
                    if (horizontalAlignment == HorizontalAlignment.Right) {
                      deltaHorizontal *= -1;
                    }
                  } else {
                    deltaHorizontal = 0;
                  }

                  // x = x_0 + y sin(theta) + 1/2 x (1 - cos(theta)) - 1/2 y sin(theta)
                  // y = y_0 + y cos(theta) + 1/2 x sin(theta) - 1/2 y (1 - cos(theta))

                  var newPosition = node.Position;
                  var x = newPosition.X;
                  var y = newPosition.Y;
                  // Limits the shrink so the size never goes below the larger of MinimumSize and
                  // MinHeight. For example, height 50 with MinimumSize 20 allows a shrink of at
                  // most 30.
                  deltaVertical = Math.Min(deltaVertical, element.ActualHeight - (Math.Max(MinimumSize, element.MinHeight)));
                  // Snapping runs after the clamp, so when snapping is on the applied change can
                  // round back past the minimum.
                  deltaVertical = GetDeltaVertical(container, deltaVertical);
                  // The position moves so that the opposite edge stays put on screen while the
                  // node turns about its own centre; each term applies the formulas above to the
                  // size change for this edge.
                  switch (verticalAlignment) {
                    case VerticalAlignment.Bottom:
                      // in x: + 1/2 deltaV sin(theta) 
                      x += 0.5 * deltaVertical * (0 + Math.Sin(theta));
                      // in y: + 1/2 deltaV (1 - cos(theta))
                      y += 0.5 * deltaVertical * (1 - Math.Cos(theta));
                      break;
                    case VerticalAlignment.Top:
                      // in x: deltaV sin(theta) + 1/2 deltaV (1 - cos(theta))
                      // in y: deltaV cos(theta) - 1/2 deltaV sin(theta)
                      y += deltaVertical*Math.Cos(theta) + 0.5*deltaVertical*(1 - Math.Cos(theta));
                      x -= deltaVertical*Math.Sin(theta) - 0.5*deltaVertical*(0 + Math.Sin(theta));
                      break;
                    // A thumb that is Center or Stretch in this direction changes no size.
                    default:
                      deltaVertical = 0;
                      break;
                  }
                  node.Height -= deltaVertical;

                  // same as vertical change with only swapping of (x, y), (sin, cos)
                  deltaHorizontal = Math.Min(deltaHorizontal, element.ActualWidth - (Math.Max(MinimumSize, element.MinWidth)));
                  deltaHorizontal = GetDeltaHorizontal(container, deltaHorizontal);
                  switch (horizontalAlignment) {
                    case HorizontalAlignment.Right:
                      y -= 0.5 * deltaHorizontal * (0 + Math.Sin(theta));
                      x += 0.5 * deltaHorizontal * (1 - Math.Cos(theta));
                      break;
                    case HorizontalAlignment.Left:
                      y += deltaHorizontal * Math.Sin(theta) - 0.5 * deltaHorizontal * (0 + Math.Sin(theta));
                      x += deltaHorizontal * Math.Cos(theta) + 0.5 * deltaHorizontal * (1 - Math.Cos(theta));
                      break;
                    default:
                      deltaHorizontal = 0;
                      break;
                  }
                  node.Width -= deltaHorizontal;

                  // apply new position
                  node.Position = new Point(x, y);
                } catch {
                  // ignore exception
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Handles the DragCompleted event of the thumb control.
    /// </summary>
    private void scaleThumb_DragCompleted(object sender, DragCompletedEventArgs e) {
      if (CanResizeHorizontal || CanResizeVertical) {
        // Restores collision avoidance, closes the undo step and then reroutes connections that
        // touch the final bounds.
        _containers.Select(x => x.Node).SetAvoidCollisionsForAllRelatedConnections(true);
        _containers.Clear();
        StateTracker.CommitTransaction();

        if (IsChangingStates) {
          VisualStateManager.GoToState(this, NormalState, true);
        }

        Diagram.InvalidateConnectionsThatCollideWith(AssociatedObject.Bounds);
      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Transforms dV so that the result is a multiple of the specified <see cref="IDiagram.TransformationStep"/>.
    /// </summary>
    private double GetDeltaVertical(TargetNodeContainer target, double deltaVertical) {
      if (Diagram.TransformationStep > 0) {
        // Leftover drag is kept per node, so slow drags still add up to a full step. For example,
        // with step 10 and deltas of 4, 4 and 4 the result is 0, 10 and 0 (if RoundToMultipleOf
        // rounds to the nearest), leaving 2 in store.
        target.DeltaVertical += deltaVertical;
        deltaVertical = DoubleUtil.RoundToMultipleOf(target.DeltaVertical, Diagram.TransformationStep);
        target.DeltaVertical -= deltaVertical;
      }

      return deltaVertical;
    }

    /// <summary>
    /// Transforms dH so that the result is a multiple of the specified <see cref="IDiagram.TransformationStep"/>.
    /// </summary>
    private double GetDeltaHorizontal(TargetNodeContainer target, double deltaHorizontal) {
      if (Diagram.TransformationStep > 0) {
        target.DeltaHorizontal += deltaHorizontal;
        deltaHorizontal = DoubleUtil.RoundToMultipleOf(target.DeltaHorizontal, Diagram.TransformationStep);
        target.DeltaHorizontal -= deltaHorizontal;
      }

      return deltaHorizontal;
    }
    #endregion

    private sealed class TargetNodeContainer {
      public INode Node { get; private set; }
      public double InitialX { get; set; }
      public double InitialY { get; set; }
      public double DeltaHorizontal { get; set; }
      public double DeltaVertical { get; set; }
      public double OffsetX { get; set; }
      public double OffsetY { get; set; }

      public TargetNodeContainer(INode node) {
        Node = node;
      }
    }
  }
}

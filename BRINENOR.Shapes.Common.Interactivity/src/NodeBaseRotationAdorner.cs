using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Utils.Mathematics;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common.Interactivity {
  /// <summary>
  /// Enables rotation for shapes that implement <see cref="INode"/>.
  /// </summary>
  [TemplatePart(Name = RotateThumbPart, Type = typeof(System.Windows.Shapes.Ellipse))]
  public class NodeBaseRotationAdorner : NodeBaseAdorner<NodeBase> {
    /// <summary>
    /// The rotate thumb (optional).
    /// </summary>
    public const string RotateThumbPart = "RotateThumb";
    private Point _startPosition;
    private Point _center;
    private bool _isValidCenter;

    private readonly List<TargetNodeContainer> _containers = new List<TargetNodeContainer>();

    /// <summary>
    /// Initializes a new instance of the <see cref="NodeBaseRotationAdorner"/> class.
    /// </summary>
    public NodeBaseRotationAdorner() {
      DefaultStyleKey = typeof (NodeBaseRotationAdorner);
      ActivateDefaultBehavior();
    }

    #region Overridden Methods
    /// <inheritdoc/>
    public override void OnApplyTemplate() {
      BindXamlElements();
      base.OnApplyTemplate();
    }
    #endregion

    #region Event Handling Methods
    /// <summary>
    /// Binds Xaml elements that are defined in the ControlTemplate.
    /// </summary>
    private void BindXamlElements() {
      var rotateThumb = GetTemplateChild(RotateThumbPart) as FrameworkElement;
      if (rotateThumb != null) {
        MouseThumb.Bind(rotateThumb);
        MouseThumb.DragStarted += rotateThumb_DragStarted;
        MouseThumb.DragDelta += rotateThumb_DragDelta;
        MouseThumb.DragCompleted += rotateThumb_DragCompleted;
      }
    }

    /// <summary>
    /// Handles the DragStarted event of the rotateThumb control.
    /// </summary>
    private void rotateThumb_DragStarted(object sender, MouseThumbEventArgs e) {
      // The whole drag becomes one undoable step; the commit happens in DragCompleted.
      StateTracker.StartTransaction("Nodes rotated.");
      var selectedNodes = Diagram.SelectedShapes.OfType<INode>();
      // Collision avoidance is switched off while dragging so connections are not rerouted on
      // every delta; it is switched back on and the connections invalidated when the drag ends.
      selectedNodes.SetAvoidCollisionsForAllRelatedConnections(false);

      foreach (var node in selectedNodes) {
        if (node != null) {
          _containers.Add(new TargetNodeContainer(node) {
            InitialRotation = node.Rotation
          });
        }
      }

      var root = VisualTree.GetRoot(this);
      _isValidCenter = false;
      try {
        var transform = AssociatedObject.TransformToVisual(root);
        if (transform != null) {
          // The rotation centre is the middle of the adorned node in root coordinates, captured
          // once so all deltas measure angles about the same point.
          _center = transform.Transform(new Point(0.5 * AssociatedObject.ActualWidth, 0.5 * AssociatedObject.ActualHeight));
          _isValidCenter = true;
        }
      } catch (ArgumentException) {
        // sender or another parent is no longer connected.
      }

      _startPosition = e.GetPosition(root);
    }

    /// <summary>
    /// Handles the DragDelta event of the rotateThumb control.
    /// </summary>
    private void rotateThumb_DragDelta(object sender, MouseThumbEventArgs e) {
      // If the centre could not be found the drag does nothing; DragCompleted still commits the
      // transaction and clears the containers.
      if (_isValidCenter) {
        var angle = GetAngleBetweenMousePositions(_startPosition, e.GetPosition(VisualTree.GetRoot(this)));
        foreach (var container in _containers) {
          if (container != null) {
            // Rotation is always set from the value at drag start plus the total angle, not added
            // step by step, so rounding errors do not build up over many deltas.
            container.Node.Rotation = container.InitialRotation + angle;
          }
        }
      }
    }

    /// <summary>
    /// Handles the DragCompleted event of the rotateThumb control.
    /// </summary>
    private void rotateThumb_DragCompleted(object sender, MouseThumbEventArgs e) {
      _containers.Select(x => x.Node).SetAvoidCollisionsForAllRelatedConnections(true);
      _containers.Clear();
      StateTracker.CommitTransaction();
      Diagram.InvalidateConnectionsThatCollideWith(AssociatedObject.Bounds);
    }
    #endregion

    #region Private Members
    /// <summary>
    /// Calculates the drag angle.
    /// </summary>
    private double GetAngleBetweenMousePositions(Point position1, Point position2) {
      // Both mouse positions are turned into vectors from the centre, and the angle between them
      // is the total rotation since the drag began.
      var vector1 = position1.Subtract(_center);
      var vector2 = position2.Subtract(_center);
      return vector1.GetAngleBetween(vector2);
    }
    #endregion

    private sealed class TargetNodeContainer {
      public INode Node { get; private set; }
      public double InitialRotation { get; set; }

      public TargetNodeContainer(INode node) {
        Node = node;
      }
    }
  }
}

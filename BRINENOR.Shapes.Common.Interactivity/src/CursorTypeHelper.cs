using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Input;
using BRINENOR.Utils.Mathematics;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common.Interactivity {
  /// <summary>
  ///   Helper class for setting cursor type to FrameworkElements.
  /// </summary>
  public static class CursorTypeHelper {
    /// <summary>
    ///   DependencyProperty for a <see cref="CursorType"/>.
    /// </summary>
    public static readonly DependencyProperty CursorTypeProperty = DependencyProperty.RegisterAttached("CursorType", typeof (CursorType), typeof (CursorTypeHelper), new PropertyMetadata(CursorType.None, OnCursorTypeChanged));

    /// <summary>
    ///   Gets the cursor type of a <see cref="FrameworkElement"/>.
    /// </summary>
    public static CursorType GetCursorType(FrameworkElement frameworkElement) {
      Contract.Requires(frameworkElement != null);
      return (CursorType) frameworkElement.GetValue(CursorTypeProperty);
    }

    /// <summary>
    ///   Sets the cursor type of a <see cref="FrameworkElement"/>.
    /// </summary>
    public static void SetCursorType(FrameworkElement frameworkElement, CursorType value) {
      Contract.Requires(frameworkElement != null);
      frameworkElement.SetValue(CursorTypeProperty, value);
    }

    #region Private Members
    /// <summary>
    ///   Called when [cursor type changed].
    /// </summary>
    private static void OnCursorTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var element = d as FrameworkElement;
      if (element != null) {
        OnCursorTypeChanged(element);
      }
    }

    /// <summary>
    ///   Called when [cursor type changed].
    /// </summary>
    private static void OnCursorTypeChanged(FrameworkElement frameworkElement) {
      var cursorType = GetCursorType(frameworkElement);
      // Only the four adapted cursor types hook MouseEnter, and every other type unhooks it, so
      // changing away from an adapted type stops the rotation-aware cursor. The handler is
      // unhooked before it is hooked, so one adapted type after another adds it only once.
      if (cursorType == CursorType.AdaptedSizeNESW || cursorType == CursorType.AdaptedSizeNS || cursorType == CursorType.AdaptedSizeNWSE || cursorType == CursorType.AdaptedSizeWE) {
        frameworkElement.MouseEnter -= frameworkElement_MouseEnter;
        frameworkElement.MouseEnter += frameworkElement_MouseEnter;
      } else {
        frameworkElement.MouseEnter -= frameworkElement_MouseEnter;
      }

      // Adapted types fall through this switch with no case, so their cursor stays as it was until
      // the first MouseEnter computes one.
      switch (cursorType) {
        case CursorType.Arrow:
          frameworkElement.Cursor = Cursors.Arrow;
          break;
        case CursorType.Eraser:
          frameworkElement.Cursor = Cursors.Eraser;
          break;
        case CursorType.Stylus:
          frameworkElement.Cursor = Cursors.Stylus;
          break;
        case CursorType.Hand:
          frameworkElement.Cursor = Cursors.Hand;
          break;
        case CursorType.IBeam:
          frameworkElement.Cursor = Cursors.IBeam;
          break;
        case CursorType.None:
          frameworkElement.Cursor = Cursors.None;
          break;
        case CursorType.Wait:
          frameworkElement.Cursor = Cursors.Wait;
          break;
        case CursorType.SizeNS:
          frameworkElement.Cursor = Cursors.SizeNS;
          break;
        case CursorType.SizeWE:
          frameworkElement.Cursor = Cursors.SizeWE;
          break;
        case CursorType.SizeNESW:
          frameworkElement.Cursor = Cursors.SizeNESW;
          break;
        case CursorType.SizeNWSE:
          frameworkElement.Cursor = Cursors.SizeNWSE;
          break;
      }
    }

    /// <summary>
    ///   Changes the cursor to adapt to the shape's rotation.
    /// </summary>
    private static void frameworkElement_MouseEnter(object sender, MouseEventArgs e) {
      var sourceElement = sender as FrameworkElement;
      if (sourceElement != null) {
        var rootElement = VisualTree.GetRoot(sourceElement);
        // TransformToVisual throws ArgumentException when the element is no longer in the same
        // visual tree as the root; the cursor is then left unchanged.
        try {
          var transform = sourceElement.TransformToVisual(rootElement);
          if (transform != null) {
            // Each adapted type is paired with a unit direction in local space and the screen
            // angle of that direction when unrotated; the direction is sent through the element's
            // transform to measure how far the shape is turned.
            var direction = new Point();
            var cursorType = GetCursorType(sourceElement);
            var angle = 0.0;

            switch (cursorType) {
              case CursorType.AdaptedSizeNESW:
                direction = new Point(-1, 1);
                angle = 45;
                break;
              case CursorType.AdaptedSizeNWSE:
                direction = new Point(1, 1);
                angle = 135;
                break;
              case CursorType.AdaptedSizeWE:
                direction = new Point(1, 0);
                angle = 90;
                break;
              case CursorType.AdaptedSizeNS:
                direction = new Point(0, 1);
                angle = 0;
                break;
            }

            // Transforming the origin as well lets the difference drop any translation, so only
            // rotation (and flip) changes the direction vector. For example, a 90 degree rotation
            // turns (1, 0) into (0, 1).
            var origin = transform.Transform(new Point(0, 0));
            var transformedDirection = transform.Transform(direction);
            var deltaAngle = direction.GetAngleBetween(new Point(transformedDirection.X - origin.X, transformedDirection.Y - origin.Y));

            angle += deltaAngle;

            // Only values above 360 are wrapped; the ranges below also assume the angle is not
            // negative.
            while (angle > 360) {
              angle -= 360;
            }

            // The circle is cut into 45 degree sectors centred on 0, 45, 90 and 135 degrees and
            // their opposites. For example, a WE handle (90) on a shape turned 30 degrees gives
            // 120, which falls in the NWSE sector.
            if (angle <= 22.5 || angle > 337.5 || (angle >= 157.5 && angle < 202.5)) {
              sourceElement.Cursor = Cursors.SizeNS;
            } else if ((angle >= 67.5 && angle <= 112.5) || (angle >= 247.5 && angle <= 292.5)) {
              sourceElement.Cursor = Cursors.SizeWE;
            } else if ((angle > 22.5 && angle < 67.5) || (angle > 202.5 && angle < 247.5)) {
              sourceElement.Cursor = Cursors.SizeNESW;
            } else {
              sourceElement.Cursor = Cursors.SizeNWSE;
            }
          }
        } catch (ArgumentException) {
          // sender or another parent is no longer connected.
        }
      }
    }
    #endregion
  }
}

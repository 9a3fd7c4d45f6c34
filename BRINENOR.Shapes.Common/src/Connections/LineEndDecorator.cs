using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRINENOR.Utils;

namespace BRINENOR.Shapes.Common.Connections
{
  /// <summary>
  /// Represents a symbol of an arrow at the end of the connection or that's used to start it.
  /// </summary>
  public class LineEndDecorator : Control
  {
    /// <summary>
    /// Updates the size of this <c>LineEndDecorator</c> element.
    /// </summary>
    public void UpdateSize(double size)
    {
      // NaN and infinite sizes are ignored, and an unchanged size skips the relayout.
      if (size.IsNumber() == true && object.Equals(_size, size) == false)
      {
        _size = size;

        InvalidateMeasure();
        InvalidateArrange();

        // Measuring with unbounded space lets MeasureOverride report the square size at once, so
        // callers see the new size without waiting for the next layout pass.
        Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        UpdateLayout();
      }
    }

    /// <summary>
    /// Updates the tranform of this <c>LineEndDecorator</c> element.
    /// </summary>
    public void UpdateTransformation(Point position, double rotation)
    {
      if (rotation.IsNumber() == true
        && position.X.IsNumber() == true && position.Y.IsNumber() == true)
      {
        // Do not create a new transformation unless the old one has really changed.
        if (_rotation != rotation || _position != position)
        {
          _rotation = rotation;
          _position = position;

          // The Y offset of half the size centres the decorator vertically on the line end; for a
          // size of 10 the symbol is shifted up by 5.
          CompositeTransform transform = new CompositeTransform();
          transform.TranslateX = position.X;
          // This uses the size stored when the transformation is rebuilt, so a later size change
          // does not move the symbol until position or rotation changes too.
          transform.TranslateY = position.Y - (_size * 0.5);
          transform.Rotation = rotation;

          RenderTransform = transform;
        }
      }
    }

    /// <summary>
    /// Measures the dimensions of the element.
    /// </summary>
    /// <param name="availableSize">
    /// The available size that has been given by the parent.
    /// </param>
    /// <returns>The size to which this element has been measured?</returns>
    protected override Size MeasureOverride(Size availableSize)
    {
      // The field starts at zero, so before any size is set the element measures as 0 by 0.
      if (_size >= 0)
      {
        return new Size(_size, _size);
      }

      return base.MeasureOverride(availableSize);
    }

    double _size;
    double _rotation;
    Point _position;
  }
}

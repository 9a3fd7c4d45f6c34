using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Utils.Mathematics;
using BRINENOR.Utils.Windows;
using BRINENOR.Utils.Windows.Interactivity;

namespace BRINENOR.Shapes.Common.Interactivity {
  /// <summary>
  /// Enables selection in <see cref="Diagram"/>.
  /// </summary>
  [TemplatePart(Name = SelectionBorderPart, Type = typeof(Border))]
  public class DiagramSelectionAdorner : Adorner<Diagram> {
    /// <summary>
    /// The selection border (optional) in the controltemplate.
    /// </summary>
    public const string SelectionBorderPart = "SelectionBorder";
    private Border _selectionBorder;
    private readonly MouseThumb _mouseThumb = new MouseThumb();
    /// <summary>
    /// Holds the drag start as X, Y and a signed width and height, which go negative when dragging
    /// up or left.
    /// </summary>
    private DoubleRectangle _mouseSelection;

    /// <summary>
    /// Initializes a new instance of the <see cref="DiagramSelectionAdorner"/> class.
    /// </summary>
    public DiagramSelectionAdorner() {
      DefaultStyleKey = typeof (DiagramSelectionAdorner);

      _mouseThumb.DragStarted += mouseThumb_DragStarted;
      _mouseThumb.DragDelta += mouseThumb_DragDelta;
      _mouseThumb.DragCompleted += mouseThumb_DragCompleted;
    }

    #region Overridden Methods
    /// <inheritdoc/>
    protected override void OnAttached() {
      _mouseThumb.Bind(AssociatedObject);
      // A right click anywhere on the diagram clears the whole selection.
      AssociatedObject.MouseRightButtonDown += AssociatedObject_MouseRightButtonDown;
      base.OnAttached();
    }

    /// <inheritdoc/>
    protected override void OnDetaching() {
      _mouseThumb.Unbind();
      AssociatedObject.MouseRightButtonDown -= AssociatedObject_MouseRightButtonDown;
      base.OnDetaching();
    }

    /// <inheritdoc/>
    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      BindXamlElements();

      // Starting at zero size keeps the selection rectangle hidden until a drag begins; in the
      // design tool the template size is kept so it can be edited.
      if (!DesignerProperties.IsInDesignTool && _selectionBorder != null) {
        _selectionBorder.Width = 0;
        _selectionBorder.Height = 0;
      }
    }
    #endregion

    #region Event Handling Methods
    /// <summary>
    /// Binds Xaml elements that are defined in the ControlTemplate.
    /// </summary>
    private void BindXamlElements() {
      _selectionBorder = GetTemplateChild(SelectionBorderPart) as Border;
    }

    /// <summary>
    /// Handles the MouseRightButtonDown event of the AssociatedObject control.
    /// </summary>
    private void AssociatedObject_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
      AssociatedObject.UnselectAll();
    }

    /// <summary>
    /// Handles the DragStarted event of the mouseThumb control.
    /// </summary>
    private void mouseThumb_DragStarted(object sender, MouseThumbEventArgs e) {
      // Without a SelectionBorder in the template, rubber-band selection is switched off entirely,
      // both at drag start and on each delta.
      if (_selectionBorder != null) {
        _mouseSelection = new DoubleRectangle(e.MousePosition.X, e.MousePosition.Y, 0, 0);
        AssociatedObject.IsMultiSelecting = true;
        AssociatedObject.Focus();
        // Each new drag replaces the selection rather than adding to it.
        AssociatedObject.UnselectAll();
      }
    }

    /// <summary>
    /// Handles the DragDelta event of the mouseThumb control.
    /// </summary>
    private void mouseThumb_DragDelta(object sender, MouseThumbEventArgs e) {
      if (_selectionBorder != null) {
        UpdateSelectionInput(e);
        UpdateSelection();
      }
    }

    /// <summary>
    /// Handles the DragCompleted event of the mouseThumb control.
    /// </summary>
    private void mouseThumb_DragCompleted(object sender, MouseThumbEventArgs e) {
      AssociatedObject.IsMultiSelecting = false;
      // Collapsing the border to an empty rect hides it; the shapes selected by the last delta
      // stay selected.
      UpdateSelectionBorder(MathExtensions.ZeroRect);
    }
    #endregion

    #region Private Members
    /// <summary>
    /// Updates the selection components on the AssociatedObject so that all shapes inside the selection area are selected.
    /// </summary>
    private void UpdateSelection() {
      // ToPositiveRect turns a negative width or height into a normal rect, so dragging in any
      // direction works.
      var selection = _mouseSelection.ToPositiveRect();

      foreach (var shape in AssociatedObject.Shapes) {
        if (shape != null) {
          var rect = shape.Bounds;
          var position = new Point(rect.X, rect.Y);
          var farPosition = new Point(rect.X + rect.Width, rect.Y + rect.Height);

          // A shape is selected only when both its top-left and bottom-right corners are inside,
          // so shapes that only partly overlap are left out. Shapes that are not selectable or are
          // disabled are never selected, even when inside.
          if (selection.Contains(position) && selection.Contains(farPosition)) {
            // bounds are in selection - select shape
            if (shape.IsSelectable && shape.IsEnabled) {
              shape.IsSelected = true;
            }
          } else {
            shape.IsSelected = false;
          }
        }
      }
    }

    /// <summary>
    /// Updates the selection variables.
    /// </summary>
    private void UpdateSelectionInput(MouseThumbEventArgs e) {
      // Width and height are measured from the fixed start point and may turn negative; X and Y
      // never change during a drag.
      _mouseSelection.Height = e.MousePosition.Y - _mouseSelection.Y;
      _mouseSelection.Width = e.MousePosition.X - _mouseSelection.X;
      UpdateSelectionBorder(_mouseSelection.ToPositiveRect());
    }

    /// <summary>
    /// Updates the selection border.
    /// </summary>
    private void UpdateSelectionBorder(Rect selection) {
      if (_selectionBorder != null) {
        _selectionBorder.SetValue(Canvas.LeftProperty, selection.X);
        _selectionBorder.SetValue(Canvas.TopProperty, selection.Y);
        _selectionBorder.Width = selection.Width;
        _selectionBorder.Height = selection.Height;
        _selectionBorder.UpdateLayout();
      }
    }
    #endregion
  }
}

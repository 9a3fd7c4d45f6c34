namespace BRINENOR.Shapes.Common.Interactivity {
  /// <summary>
  ///   The cursors <see cref="CursorTypeHelper"/> can set: the Silverlight cursors, and the Adapted
  ///   sizing cursors that follow the shape's rotation.
  /// </summary>
  public enum CursorType {
    None,
    Arrow,
    Eraser,
    Stylus,
    Hand,
    IBeam,
    Wait,
    SizeNS,
    SizeWE,
    SizeNESW,
    SizeNWSE,
    AdaptedSizeNS,
    AdaptedSizeWE,
    AdaptedSizeNESW,
    AdaptedSizeNWSE
  }
}

using System.Collections.ObjectModel;

namespace BRINENOR.Shapes.Common.Meta
{
  /// <summary>
  /// Represents a collection of descriptors that describes a shape.
  /// </summary>
  public sealed class ShapeDescriptorCollection : Collection<ShapeDescriptor>
  { }
}

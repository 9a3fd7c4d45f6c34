using System.Collections.ObjectModel;
using BRINENOR.Shapes.Common.IO.Xml;

namespace BRINENOR.Shapes.Common.Meta
{
  /// <summary>
  /// Represents a collection of XML visitors.
  /// </summary>
  public sealed class ShapeVisitorCollection : Collection<IXmlShapeVisitor>
  { }
}

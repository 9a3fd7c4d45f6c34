using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using BRINENOR.Utils;

namespace BRINENOR.Shapes.Common.Meta
{
  /// <summary>
  /// Represents a catalog of shapes that can be used in the diagram class.
  /// </summary>
  public abstract class ShapeCatalogBase : IEquatable<ShapeCatalogBase>
  {
    /// <summary>
    /// The name is fixed and used in equality and hashing, so it cannot be null or empty.
    /// </summary>
    protected ShapeCatalogBase(string name)
    {
      Contract.Requires<ArgumentException>(
        !string.IsNullOrEmpty(name), "Name cannot be null or empty.");

      _shapes = new ShapeDescriptorCollection();
      _visitors = new ShapeVisitorCollection();
      _name = name;
    }

    /// <summary>
    /// Gets or sets the text description of this <see cref="ShapeCatalogBase"/> instance.
    /// </summary>
    public string Description { get; protected set; }

    /// <summary>
    /// Gets the frameworkelement that represents a thumbnail for this shape catalog.
    /// </summary>
    public FrameworkElement Thumbnail { get; protected set; }

    [ContractVerification(false)]
    public T CreateSampleShape<T>() where T : IShape
    {
      // This cast throws if the descriptor's factory returns a shape that is not a T, and for a
      // value-type T it also throws when no descriptor is found.
      return (T)CreateSampleShape(typeof(T));
    }

    public IShape CreateSampleShape(ShapeDescriptor shapeDescriptor)
    {
      Contract.Requires<ArgumentNullException>(shapeDescriptor != null, "shapeDescriptor");

      return shapeDescriptor.CreateShape();
    }

    public IShape CreateSampleShape(Type shapeType)
    {
      Contract.Requires<ArgumentNullException>(shapeType != null, "shapeType");

      IShape shape = null;

      // The first descriptor with that exact type is used; if there is none, null is returned.
      ShapeDescriptor descriptor = GetDescriptorForType(shapeType);
      if (descriptor != null)
      {
        shape = descriptor.CreateShape();
      }

      return shape;
    }

    [ContractVerification(false)]
    private ShapeDescriptor GetDescriptorForType(Type type)
    {
      var query =
        from d in _shapes
        where d != null && d.ShapeType == type
        select d;

      return query.FirstOrDefault();
    }

    /// <summary>
    /// Gets the name of this catalog.
    /// </summary>
    public string Name
    {
      get { return _name; }
    }

    /// <summary>
    /// Returns a bool indicating whether the current <see cref="ShapeCatalogBase"/> instance and 
    /// the <paramref name="obj"/> object are equal.
    /// </summary>
    /// <param name="obj">
    /// A <see cref="System.Object"/> containing the other common properties that are being 
    /// compared with this object.
    /// </param>
    /// <returns><c>true</c> if the items are equal; otherwise <c>false</c>.</returns>
    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      // An object that is not a catalog becomes null here, so the comparison returns false.
      return Equals(obj as ShapeCatalogBase);
    }

    /// <summary>
    /// Returns a bool indicating whether the current <see cref="ShapeCatalogBase"/> instance and
    /// the <paramref name="other"/> object are equal.
    /// </summary>
    /// <param name="other">
    /// An <see cref="ShapeCatalogBase"/> containing the other common properties that are 
    /// being compared with this object.
    /// </param>
    /// <returns><c>true</c> if the items are equal; otherwise <c>false</c>.</returns>
    public bool Equals(ShapeCatalogBase other)
    {
      if (other == null)
      {
        return false;
      }

      bool match = true;

      if (!object.Equals(Name, other.Name))
      {
        match = false;
      }

      if (match && !object.Equals(Description, other.Description))
      {
        match = false;
      }

      if (match && !object.Equals(Thumbnail, other.Thumbnail))
      {
        match = false;
      }

      // The shape lists are compared through AdvancedObjectComparer, so descriptor equality
      // decides whether two catalogs match.
      if (match && !AdvancedObjectComparer.AreEquals(Shapes, other.Shapes))
      {
        match = false;
      }

      return match;
    }

    /// <summary>
    /// Gets the hash code for the current <see cref="ShapeCatalogBase"/> instance.
    /// </summary>
    /// <returns>The hash code for the instance.</returns>
    public override int GetHashCode()
    {
      // Name is never null because the constructor requires it, so no check is needed here, unlike
      // for Description and Thumbnail.
      int me = Shapes.CreateHashCode() ^ Name.GetHashCode();
      if (Description != null)
      {
        me = me ^ Description.GetHashCode();
      }

      if (Thumbnail != null)
      {
        me = me ^ Thumbnail.GetHashCode();
      }

      return me;
    }

    /// <summary>
    /// Gets a collection of shape visitors.
    /// </summary>
    public ShapeVisitorCollection Visitors
    {
      get { return _visitors; }
    }

    /// <summary>
    /// Gets a collection of descriptors that describes a shape in this catalog.
    /// </summary>
    public ShapeDescriptorCollection Shapes
    {
      get { return _shapes; }
    }

    readonly string _name;
    private readonly ShapeDescriptorCollection _shapes;
    private readonly ShapeVisitorCollection _visitors;
  }
}

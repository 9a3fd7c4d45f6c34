using System;
using System.Diagnostics.Contracts;
using System.Windows;
using BRINENOR.Utils;

namespace BRINENOR.Shapes.Common.Meta
{
  /// <summary>
  /// Represents a descriptor of a shape.
  /// </summary>
  public sealed class ShapeDescriptor : IEquatable<ShapeDescriptor>
  {
    public ShapeDescriptor(Type type)
    {
      Contract.Requires<ArgumentNullException>(type != null, "Type cannot be null.");
      
      // The default name is the simple type name.
      string name = type.Name;
      if (string.IsNullOrEmpty(name))
      {
        throw new InvalidOperationException("Internal error occured because of invalid type info.");
      }

      _name = name;
      _shapeType = type;
    }

    /// <summary>
    /// Creates a new instance of the shape associated with this description.
    /// </summary>
    /// <returns>A new instance of the shape.</returns>
    public IShape CreateShape()
    {
      IShape shape = null;
      // A factory, when set, takes precedence over reflection.
      if (FactoryAction != null)
      {
        shape = FactoryAction();
      }
      else
      {
        // Without a factory the type needs a public parameterless constructor. A created object
        // that is not an IShape gives null.
        shape = Activator.CreateInstance(_shapeType) as IShape;
      }

      return shape;
    }

    /// <summary>
    /// Returns a bool indicating whether the current <see cref="ShapeDescriptor"/> instance and 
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

      return Equals(obj as ShapeDescriptor);
    }

    /// <summary>
    /// Returns a bool indicating whether the current <see cref="ShapeDescriptor"/> instance and
    /// the <paramref name="other"/> object are equal.
    /// </summary>
    /// <param name="other">
    /// An <see cref="ShapeDescriptor"/> containing the other common properties that are 
    /// being compared with this object.
    /// </param>
    /// <returns><c>true</c> if the items are equal; otherwise <c>false</c>.</returns>
    public bool Equals(ShapeDescriptor other)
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

      // FactoryAction and Thumbnail are not part of equality, so descriptors that differ only in
      // those are equal.
      if (match && !object.Equals(ShapeType, other.ShapeType))
      {
        match = false;
      }

      return match;
    }

    /// <summary>
    /// Gets the hash code for the current <see cref="ShapeDescriptor"/> instance.
    /// </summary>
    /// <returns>The hash code for the instance.</returns>
    public override int GetHashCode()
    {
      // Name is never null because the constructor and the setter reject empty names. Hashing a
      // mutable Name means a descriptor changes its hash when renamed.
      int me = ShapeType.GetHashCode() ^ Name.GetHashCode();
      if (Description != null)
      {
        me = me ^ Description.GetHashCode();
      }

      return me;
    }
    
    /// <summary>
    /// Gets the type of <see cref="IShape"/> that this descriptor refer to.
    /// </summary>
    public Type ShapeType
    {
      get { return _shapeType; }
    }

    /// <summary>
    /// Gets or sets the name this descriptor.
    /// </summary>
    public string Name
    {
      get { return _name; }
      set
      {
        Contract.Requires<ArgumentException>(string.IsNullOrEmpty(value) == false);

        _name = value;
      }
    }

    /// <summary>
    /// Gets or sets the description of this element.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets a factory action that when invoked will return an instance of the shape associated 
    /// with this descriptor.
    /// </summary>
    public Func<IShape> FactoryAction { get; set; }

    /// <summary>
    /// Gets a frameworkelement that represents a thumbnail for a shape described by this object.
    /// </summary>
    public FrameworkElement Thumbnail { get; set; }

    private string _name;
    private readonly Type _shapeType;
  }
}

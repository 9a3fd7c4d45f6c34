namespace BRINENOR.Shapes.Common.IO.Xml
{
  using System;
  using System.Diagnostics.Contracts;
  using System.Xml;

  /// <summary>
  /// Custom xml serialization for shape types.
  /// </summary>
  /// <typeparam name="T">Target shape type.</typeparam>
  public abstract class XmlShapeVisitorBase<T> : IXmlShapeVisitor
    where T : class, IShape
  {
    public abstract bool CanHandleShape(IShape shape);

    /// <summary>
    /// Reads shape internal state from XML format.
    /// </summary>
    /// <param name="shape">The shape instance.</param>
    /// <param name="reader">Xml reader to read from.</param>
    /// <param name="context">Current serialization context.</param>
    /// <param name="properties">The serialization properties dictionary.</param>
    public void ReadXml(IShape shape, XmlReader reader, SerializationContext context, SerializationPropertiesDictionary properties)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>(reader != null, "Xml reader cannot be null.");
      Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
      Contract.Requires<ArgumentNullException>(properties != null, "Properties cannot be null.");

      T realShape = shape as T;
      if (realShape == null)
      {
        throw new ArgumentException("Shape type is not valid.", "shape");
      }

      while (reader.NodeType != XmlNodeType.EndElement)
      {
        string localName = reader.LocalName;
        if (string.IsNullOrEmpty(localName))
        {
          throw new InvalidOperationException("Internal error occured: Local name of a xml node is null or empty.");
        }

        if (reader.IsEmptyElement)
        {
          reader.Read();
        }
        else
        {
          reader.ReadStartElement();
          bool result = this.OnReadXmlProperty(realShape, reader, localName, context, properties);
          if (!result)
          {
            if (reader.NodeType == XmlNodeType.Text)
            {
              reader.Skip();
              reader.ReadEndElement();
            }
            else
            {
              // Every child of the property is skipped, then its end tag is read.
              while (reader.NodeType != XmlNodeType.EndElement)
              {
                reader.Skip();
              }
              reader.ReadEndElement();
            }
          }
          else
          {
            reader.ReadEndElement();
          }
        }
      }
    }

    /// <summary>
    /// When overriden in derrived class allows it read shape specific values in xml serialization.
    /// </summary>
    /// <param name="shape">The shape instance.</param>
    /// <param name="reader">Xml reader to read from.</param>
    /// <param name="localName">Local name of the current xml node to be read.</param>
    /// <param name="context">Current serialization context.</param>
    /// <param name="properties">The serialization properties dictionary..</param>
    /// <returns><b>true</b> if the property has been read. Otherwise <b>false</b>.</returns>
    protected virtual bool OnReadXmlProperty(T shape, XmlReader reader, string localName, SerializationContext context, SerializationPropertiesDictionary properties)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>(reader != null, "Xml reader cannot be null.");
      Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
      Contract.Requires<ArgumentNullException>(properties != null, "Properties cannot be null.");
      Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(localName), "Local name cannot be null or empty.");

      return false;
    }

    /// <summary>
    /// Consumes inner resources defined by the specified shape.
    /// </summary>
    /// <param name="shape">Reference to the serialized shape.</param>
    /// <param name="resources">Resources dictionary where resources are stored.</param>
    public void WriteResources(IShape shape, ResourcesDictionary resources)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>(resources != null, "Resources dictionary cannot be null.");

      T realShape = shape as T;
      if (realShape == null)
      {
        throw new ArgumentException("Shape type is not valid.", "shape");
      }

      this.OnWriteResources(realShape, resources);
    }

    protected virtual void OnWriteResources(T shape, ResourcesDictionary resources)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>(resources != null, "Resources dictionary cannot be null.");
    }
    
    /// <summary>
    /// Writes internal state into xml format.
    /// </summary>
    /// <param name="shape">The shape instance.</param>
    /// <param name="writer">Xml writer to write to.</param>
    /// <param name="context">Current serialization context.</param>
    public void WriteXml(IShape shape, XmlWriter writer, SerializationContext context)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>(writer != null, "Xml writer cannot be null.");
      Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");

      T realShape = shape as T;
      if (realShape == null)
      {
        throw new ArgumentException("Shape type is not valid.", "shape");
      }

      OnWriteXml(realShape, writer, context);
    }

    protected abstract void OnWriteXml(T shape, XmlWriter writer, SerializationContext context);

    /// <summary>
    /// Resolves dependencies using the specified dependency resolver and context information.
    /// </summary>
    /// <param name="shape">Reference to the serialized shape.</param>
    /// <param name="context">Contextual information of a serialzied document.</param>
    /// <param name="properties">The serialization properties dictionary.</param>
    public void ResolveDependencies(IShape shape, SerializationContext context, SerializationPropertiesDictionary properties)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
      Contract.Requires<ArgumentNullException>(properties != null, "Property collection cannot be null.");

      T realShape = shape as T;
      if (realShape == null)
      {
        throw new ArgumentException("Shape type is not valid.", "shape");
      }

      this.OnResolveDependencies(realShape, context, properties);
    }

    protected virtual void OnResolveDependencies(T shape, SerializationContext context, SerializationPropertiesDictionary properties)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
      Contract.Requires<ArgumentNullException>(properties != null, "Property collection cannot be null.");
    }
  }
}

/*
 * Ties one end of a diagram connection either to a connector on a node or to a free position, and
 * keeps its drawn position current; it also reads and writes connections as XML. ConnectionPoint
 * listens to its owning connection and its attached node. When either loads, unloads, changes
 * connectors or is transformed, it re-resolves the connector from ConnectedNode plus
 * ConnectorIndex and recomputes RenderPosition, raising RenderPositionChanged. Initialize must be
 * called once before any of this works. Every change to ConnectedNode, ConnectorIndex or Position
 * also raises Relinked, carrying the state as it was before the change. XmlConnectionVisitor
 * stores node ids while reading and turns them back into nodes in a later dependency step.
 */
namespace BRINENOR.Shapes.Common.Connections
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;
  using System.Linq;
  using System.Windows;
  using System.Windows.Media;
  using BRINENOR.Shapes.Common.IO.Xml;
  using BRINENOR.Utils;
  using BRINENOR.Utils.Windows;

  /// <summary>
  /// Its drawn position, RenderPosition, comes from Connector.CalculatePosition while a connector
  /// is resolved, and from Position otherwise.
  /// </summary>
  public class ConnectionPoint : FrameworkElement, IConnectionPoint
  {
    /// <summary>
    /// The default of -1 means no connector is selected; AcquireConnector also treats any index
    /// outside the node's Connectors list as no connector.
    /// </summary>
    public static readonly DependencyProperty ConnectorIndexProperty = DependencyProperty.Register("ConnectorIndex",
      typeof(int), typeof(ConnectionPoint), new PropertyMetadata(-1, OnConnectorIndexChanged));

    public static readonly DependencyProperty ConnectedNodeProperty = DependencyProperty.Register("ConnectedNode",
      typeof(INode), typeof(ConnectionPoint), new PropertyMetadata(null, OnConnectedNodeChanged));

    /// <summary>
    /// No default is given, so a new point starts at (0,0) and is used only while no connector is
    /// resolved.
    /// </summary>
    public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position",
      typeof(Point), typeof(ConnectionPoint), new PropertyMetadata(OnPositionChanged));

    /// <summary>
    /// The connector whose Connections list currently holds this point's connection, so that the
    /// connection can be removed from it when the connector changes.
    /// </summary>
    private IConnector _originalConnector;

    /// <summary>
    /// A free point only needs a loaded connection. Once a node and a non-negative index are set,
    /// the index must also resolve to a real connector. For example, a node with 3 connectors and
    /// ConnectorIndex 3 resolves no connector, so this is false.
    /// </summary>
    public bool HasValidProperties
    {
      get
      {
        bool result = (this.Connection != null) && this.Connection.IsLoaded;
        if (result)
        {
          if ((ConnectedNode != null) && (ConnectorIndex >= 0))
          {
            result = this.Connector != null;
          }
        }
        return result;
      }
    }

    /// <summary>
    /// Stays false from construction until Invalidate runs on a loaded connection, and again after
    /// the connection leaves the diagram.
    /// </summary>
    public bool HasValidRenderPosition
    {
      get
      {
        return (!double.IsNaN(RenderPosition.X) && !double.IsNaN(RenderPosition.Y));
      }
    }

    public bool IsReady
    {
      get
      {
        return this.HasValidProperties && this.HasValidRenderPosition;
      }
    }

    public IConnector Connector { get; private set; }

    public IConnection Connection { get; private set; }

    public Point RenderPosition { get; private set; }

    public int ConnectorIndex
    {
      [SuppressMessage("Microsoft.Contracts", "Requires-15-108", Justification = "GetValue will always return int.")]
      [ContractVerification(false)]
      get
      {
        return (int)GetValue(ConnectorIndexProperty);
      }
      set
      {
        SetValue(ConnectorIndexProperty, value);
      }
    }

    private static void OnConnectorIndexChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var source = o as ConnectionPoint;
      if (source != null)
      {
        source.OnConnectorIndexChanged(e);
      }
    }

    /// <summary>
    /// The connector is re-resolved first, so the state compared below already reflects the new
    /// index.
    /// </summary>
    private void OnConnectorIndexChanged(DependencyPropertyChangedEventArgs e)
    {
      this.InvalidateConnectionState();

      // A state built from the current values, with only the old index swapped back in; if it
      // differs from the current state, subscribers receive it as the previous state.
      var state = new ConnectionPointState(this)
                    {
                      ConnectorIndex = e.OldValue.To<int>()
                    };
      if (state != new ConnectionPointState(this))
      {
        this.OnRelinked(new ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>(this, state));
      }
    }

    private event EventHandler _RenderPositionChanged;
    /// <summary>
    /// Subscribing retries the compare-exchange until no other thread replaced the delegate between
    /// the read and the swap, so concurrent subscriptions are not lost.
    /// </summary>
    public event EventHandler RenderPositionChanged
    {
      add
      {
        EventHandler original = this._RenderPositionChanged;
        EventHandler current;
        do
        {
          current = original;
          EventHandler desired = (EventHandler)Delegate.Combine(current, value);
          original = System.Threading.Interlocked.CompareExchange(ref this._RenderPositionChanged, desired, current);
        } while ((object)original != (object)current);
      }
      remove
      {
        EventHandler original = this._RenderPositionChanged;
        EventHandler current;
        do
        {
          current = original;
          EventHandler desired = (EventHandler)Delegate.Remove(current, value);
          original = System.Threading.Interlocked.CompareExchange(ref this._RenderPositionChanged, desired, current);
        } while ((object)original != (object)current);
      }
    }

    protected virtual void OnRenderPositionChanged(EventArgs e)
    {
      // The delegate is copied to a local so that an unsubscribe on another thread cannot null it
      // between the check and the call.
      var handler = this._RenderPositionChanged;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    private event EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> _Relinked;
    public event EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> Relinked
    {
      add
      {
        EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> original = this._Relinked;
        EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> current;
        do
        {
          current = original;
          EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> desired = (EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>>)Delegate.Combine(current, value);
          original = System.Threading.Interlocked.CompareExchange(ref this._Relinked, desired, current);
        } while ((object)original != (object)current);
      }
      remove
      {
        EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> original = this._Relinked;
        EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> current;
        do
        {
          current = original;
          EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> desired = (EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>>)Delegate.Remove(current, value);
          original = System.Threading.Interlocked.CompareExchange(ref this._Relinked, desired, current);
        } while ((object)original != (object)current);
      }
    }

    protected virtual void OnRelinked(ValueChangedEventArgs<IConnectionPoint, ConnectionPointState> e)
    {
      var handler = this._Relinked;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    public INode ConnectedNode
    {
      get
      {
        return (INode)GetValue(ConnectedNodeProperty);
      }
      set
      {
        SetValue(ConnectedNodeProperty, value);
      }
    }

    private static void OnConnectedNodeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var source = o as ConnectionPoint;
      if (source != null)
      {
        source.OnConnectedNodeChanged(e);
      }
    }

    /// <summary>
    /// Handlers move from the old node to the new one before the connector is re-resolved, so later
    /// events from the old node no longer reach this point.
    /// </summary>
    private void OnConnectedNodeChanged(DependencyPropertyChangedEventArgs e)
    {
      var oldConnectedNode = e.OldValue as INode;
      if (oldConnectedNode != null)
      {
        oldConnectedNode.Loaded -= this.ConnectedNode_Loaded;
        oldConnectedNode.Unloaded -= this.ConnectedNode_Unloaded;
        oldConnectedNode.ConnectorsLoaded -= this.ConnectedNode_ConnectorsLoaded;
        oldConnectedNode.Transformed -= this.ConnectedNode_Transformed;
      }

      var newConnectedNode = e.NewValue as INode;
      if (newConnectedNode != null)
      {
        newConnectedNode.Loaded += this.ConnectedNode_Loaded;
        newConnectedNode.Unloaded += this.ConnectedNode_Unloaded;
        newConnectedNode.ConnectorsLoaded += this.ConnectedNode_ConnectorsLoaded;
        newConnectedNode.Transformed += this.ConnectedNode_Transformed;
      }

      this.InvalidateConnectionState();

      var state = new ConnectionPointState(this)
                    {
                      ConnectedNode = e.OldValue as INode
                    };
      if (state != new ConnectionPointState(this))
      {
        this.OnRelinked(new ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>(this, state));
      }
    }

    public Point Position
    {
      [SuppressMessage("Microsoft.Contracts", "Requires-15-108", Justification = "GetValue will always return Point.")]
      [ContractVerification(false)]
      get
      {
        return (Point)GetValue(PositionProperty);
      }
      set
      {
        SetValue(PositionProperty, value);
      }
    }

    private static void OnPositionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var source = o as ConnectionPoint;
      if (source != null)
      {
        source.OnPositionChanged(e);
      }
    }

    /// <summary>
    /// Only the render position is recomputed; with a connector resolved, the new Position has no
    /// visible effect until the point is detached.
    /// </summary>
    private void OnPositionChanged(DependencyPropertyChangedEventArgs e)
    {
      this.Invalidate(false);

      var state = new ConnectionPointState(this)
                    {
                      Position = e.OldValue.To<Point>()
                    };
      if (state != new ConnectionPointState(this))
      {
        this.OnRelinked(new ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>(this, state));
      }
    }

    /// <summary>
    /// NaN marks the render position as not yet computed, which keeps IsReady false.
    /// </summary>
    public ConnectionPoint()
    {
      RenderPosition = new Point(double.NaN, double.NaN);
    }

    /// <summary>
    /// Connection is never cleared, not even by Release, so a second call always throws.
    /// </summary>
    public void Initialize(IConnection connection)
    {
      Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");

      if (this.Connection != null)
      {
        throw new InvalidOperationException("Connection point has already been initialized.");
      }

      this.Connection = connection;
      this.Connection.Loaded += this.Connection_Loaded;
      this.Connection.Unloaded += this.Connection_Unloaded;
      this.InvalidateConnectionState();
    }

    /// <summary>
    /// Handlers are removed, but Connection stays set and the point stays in its connector's
    /// Connections list.
    /// </summary>
    public void Release()
    {
      if (this.Connection != null)
      {
        this.Connection.Loaded -= this.Connection_Loaded;
        this.Connection.Unloaded -= this.Connection_Unloaded;

        this.InvalidateConnectionState();
      }
    }

    /// <summary>
    /// A moved or transformed node only matters once the connector is resolved; otherwise there is
    /// no position to recompute from it.
    /// </summary>
    private void ConnectedNode_Transformed(object sender, ValueChangedEventArgs<INode, Transformation> e)
    {
      if (this.HasValidProperties)
      {
        this.Invalidate(false);
      }
    }

    private void ConnectedNode_ConnectorsLoaded(object sender, EventArgs e)
    {
      this.InvalidateConnectionState();
    }

    private void ConnectedNode_Loaded(object sender, RoutedEventArgs e)
    {
      this.InvalidateConnectionState();
    }

    /// <summary>
    /// Runs only when the node has actually left its diagram while the connection stays loaded. The
    /// order keeps the line still: Position takes the last drawn position while the connector is
    /// still in use, then clearing the node drops the connector, so Invalidate falls back to that
    /// same Position. Each of the three changes can raise its own Relinked.
    /// </summary>
    private void ConnectedNode_Unloaded(object sender, RoutedEventArgs e)
    {
      if ((this.ConnectedNode != null) && (this.ConnectedNode.Diagram == null)
        && (this.Connection != null) && this.Connection.IsLoaded)
      {
        this.Position = this.RenderPosition;
        this.ConnectedNode = null;
        this.ConnectorIndex = -1;
      }
    }

    private void Connection_Loaded(object sender, RoutedEventArgs e)
    {
      this.InvalidateConnectionState();
    }

    /// <summary>
    /// Detaching a connection from its diagram makes the point not ready and drops its node link; a
    /// plain unload that keeps the diagram keeps everything.
    /// </summary>
    private void Connection_Unloaded(object sender, RoutedEventArgs e)
    {
      if ((this.Connection != null) && (this.Connection.Diagram == null))
      {
        this.RenderPosition = new Point(double.NaN, double.NaN);
        this.ConnectedNode = null;
        this.ConnectorIndex = -1;
      }
    }

    /// <summary>
    /// Every structural change ends here: the connector is re-resolved, then the position is
    /// recomputed only if the resulting state is valid.
    /// </summary>
    private void InvalidateConnectionState()
    {
      this.AcquireConnector();

      if (this.HasValidProperties)
      {
        this.Invalidate(false);
      }
    }

    private void AcquireConnector()
    {
      var connectedNode = this.ConnectedNode;
      IConnector connector = null;
      // The bounds check turns an index that is negative or too large into no connector, instead
      // of letting the list indexer throw.
      if ((connectedNode != null) && (this.ConnectorIndex >= 0) && (this.ConnectorIndex < this.ConnectedNode.Connectors.Count))
      {
        connector = this.ConnectedNode.Connectors[this.ConnectorIndex];
      }

      // When the resolved connector changes, the connection moves from the previous connector's
      // Connections list to the new one, so each connector lists the connections attached to it.
      if (this.Connector != connector && connector != this._originalConnector)
      {
        if (this._originalConnector != null)
        {
          this._originalConnector.Connections.Remove(this.Connection);
        }

        this.Connector = connector;
        if (this.Connector != null)
        {
          this.Connector.Connections.Add(this.Connection);
        }

        this._originalConnector = connector;
      }
    }

    /// <summary>
    /// Nothing happens until the connection is loaded. force re-raises RenderPositionChanged even
    /// when the position is unchanged; because NaN never compares equal, a NaN result also raises
    /// it on every call.
    /// </summary>
    public void Invalidate(bool force)
    {
      if ((this.Connection != null) && this.Connection.IsLoaded)
      {
        var renderPosition = new Point(double.NaN, double.NaN);
        if (this.Connector != null)
        {
          renderPosition = this.Connector.CalculatePosition(this);
        }
        else
        {
          renderPosition = this.Position;
        }

        if (this.RenderPosition != renderPosition || force)
        {
          this.RenderPosition = renderPosition;
          this.OnRenderPositionChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Hit-tests rect inside container and attaches to the first connector found whose direction
    /// fits this point's role. Returns false when nothing fits or when Initialize has not run yet.
    /// </summary>
    public bool ConnectByVisualIntersection(UIElement container, Rect rect)
    {
      Contract.Requires<ArgumentNullException>(container != null, "Container cannot be null.");

      bool result = false;
      if (this.Connection != null)
      {
        var list = VisualTreeHelper.FindElementsInHostCoordinates(rect, container);
        if (list != null)
        {
          foreach (var connector in list.OfType<IConnector>())
          {
            // Undirected connectors accept either end; Input accepts only the connection's sink
            // and Output only its source.
            if ((connector != null)
              && (connector.Direction == ConnectorDirection.Undirected
                || ((connector.Direction == ConnectorDirection.Input) && (this.Connection.Sink == this))
                || ((connector.Direction == ConnectorDirection.Output) && (this.Connection.Source == this))))
            {
              var connectedNode = connector.Node;
              if ((connectedNode == null) || (connectedNode.Connectors == null))
                continue;

              // The node is set before the index, so in between the old index is briefly resolved
              // against the new node's connectors; each of the two sets raises Relinked.
              this.ConnectedNode = connectedNode;
              this.ConnectorIndex = connectedNode.Connectors.IndexOf(connector);

              result = true;
              break;
            }
          }
        }
      }
      return result;
    }
  }

  /// <summary>
  /// Reads and writes Connection shapes; the base class's ReadXml walks the child elements and
  /// calls OnReadXmlProperty once per element.
  /// </summary>
  public class XmlConnectionVisitor : XmlShapeVisitorBase<Connection>
  {
    public override bool CanHandleShape(IShape shape)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");

      // The is test also accepts any type derived from Connection.
      return shape is Connection;
    }

    protected override bool OnReadXmlProperty(Connection shape, System.Xml.XmlReader reader, string localName,
      BRINENOR.Shapes.Common.IO.SerializationContext context, BRINENOR.Shapes.Common.IO.SerializationPropertiesDictionary properties)
    {
      Contract.Requires<ArgumentNullException>((shape != null), "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>((reader != null), "Xml reader cannot be null.");
      Contract.Requires<ArgumentNullException>((context != null), "Context object cannot be null.");
      Contract.Requires<ArgumentNullException>((properties != null), "Properties cannot be null.");

      Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(localName), "Local name cannot be null or empty.");
      // The shared shape, visual and connection readers are tried in that order, and the first
      // that recognises the name stops the chain. Returning true tells the base reader to consume
      // the end tag; false makes it skip the element.
      bool result = (XmlSerializingHelper.ReadShape(reader, localName, shape))
        || (XmlSerializingHelper.ReadShapeVisualProperties(reader, localName, shape))
        || (XmlSerializingHelper.ReadConnectionProperties(reader, localName, shape, properties));
      if (!result)
      {
        switch (localName)
        {
        case "SourceDecorator":
          shape.SourceDecorator = reader.ReadContentAsEnum<LineEndDecoratorType>();
          result = true;
          break;

        case "SinkDecorator":
          shape.SinkDecorator = reader.ReadContentAsEnum<LineEndDecoratorType>();
          result = true;
          break;

        case "PathCalculator":
          var pathCalculator = reader.ReadContentAsInterface<IPathCalculator>();
          // A null result keeps the calculator the shape already has rather than clearing it.
          if (pathCalculator != null)
          {
            shape.PathCalculator = pathCalculator;
          }
          result = true;
          break;

        case "PathRenderer":
          var pathRenderer = reader.ReadContentAsInterface<IPathRenderer>();
          if (pathRenderer != null)
          {
            shape.PathRenderer = pathRenderer;
          }
          result = true;
          break;

        case "Sink":
          ReadSink(shape, reader, properties);
          result = true;
          break;

        case "Path":
          ReadPath(shape, reader);
          result = true;
          break;

        case "Text":
          shape.Text = reader.ReadContentAsString();
          result = true;
          break;

        default:
          break;
        }
      }

      return result;
    }

    private static void ReadSink(Connection shape, System.Xml.XmlReader reader, BRINENOR.Shapes.Common.IO.SerializationPropertiesDictionary properties)
    {
      // The sink point's own data is read into shape.Sink, while its node id is only recorded.
      // OnResolveDependencies later looks the id up among the document's shapes; an empty id
      // leaves the sink unattached.
      var guid = Guid.Empty;
      XmlSerializingHelper.ReadConnectionPoint(reader, shape.Sink, ref guid);
      if (guid != Guid.Empty)
      {
        properties["Sink"] = guid;
      }
    }

    private static void ReadPath(Connection shape, System.Xml.XmlReader reader)
    {
      // The three children must appear in exactly this order, the one WritePath produces;
      // ReadStartElement throws on any other element name.
      reader.ReadStartElement("PathType");
      var pathType = reader.ReadContentAsEnum<PathDataType>();
      reader.ReadEndElement();

      reader.ReadStartElement("Points");
      var points = reader.ReadContentAsPointCollection();
      reader.ReadEndElement();

      shape.Path = new PathData(pathType, points);

      // IsModified is set after the new PathData is assigned, because it belongs to that new
      // object.
      reader.ReadStartElement("IsModified");
      shape.Path.IsModified = reader.ReadContentAsBoolean();
      reader.ReadEndElement();
    }

    protected override void OnResolveDependencies(Connection shape, BRINENOR.Shapes.Common.IO.SerializationContext context,
      BRINENOR.Shapes.Common.IO.SerializationPropertiesDictionary properties)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");
      Contract.Requires<ArgumentNullException>(properties != null, "Property collection cannot be null.");

      // Ids recorded while reading become nodes here; a missing id, or a shape that is not an
      // INode, leaves ConnectedNode null.
      if (properties.ContainsKey("Source"))
      {
        var sourceId = properties["Source"].To<Guid>();
        shape.Source.ConnectedNode = context.Shapes.GetShape(sourceId) as INode;
      }
      if (properties.ContainsKey("Sink"))
      {
        var sinkId = properties["Sink"].To<Guid>();
        shape.Sink.ConnectedNode = context.Shapes.GetShape(sinkId) as INode;
      }
    }

    protected override void OnWriteXml(Connection shape, System.Xml.XmlWriter writer, BRINENOR.Shapes.Common.IO.SerializationContext context)
    {
      Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
      Contract.Requires<ArgumentNullException>(writer != null, "Xml writer cannot be null.");
      Contract.Requires<ArgumentNullException>(context != null, "Context object cannot be null.");

      // The base reader dispatches by element name, so the order of the top-level elements matters
      // only inside Path.
      XmlSerializingHelper.WriteShape(writer, shape);
      XmlSerializingHelper.WriteShapeVisualProperties(writer, shape);
      XmlSerializingHelper.WriteConnectionProperties(writer, shape, context);

      writer.WriteStartElement("SourceDecorator");
      writer.WriteValue(shape.SourceDecorator.ToString());
      writer.WriteEndElement();

      writer.WriteStartElement("SinkDecorator");
      writer.WriteValue(shape.SinkDecorator.ToString());
      writer.WriteEndElement();

      writer.WriteStartElement("PathCalculator");
      // The assembly-qualified type name is written so that the reader can recreate the calculator
      // from it; this dereferences PathCalculator, which therefore has to be set.
      writer.WriteValue(shape.PathCalculator.GetType().AssemblyQualifiedName);
      writer.WriteEndElement();

      writer.WriteStartElement("PathRenderer");
      writer.WriteValue(shape.PathRenderer.GetType().AssemblyQualifiedName);
      writer.WriteEndElement();

      // Only the sink gets its own element here; the matching ReadSink stores its node id under
      // the "Sink" key.
      writer.WriteStartElement("Sink");
      XmlSerializingHelper.WriteConnectionPoint(writer, shape.Sink, context);
      writer.WriteEndElement();

      writer.WriteStartElement("Text");
      writer.WriteValue(shape.Text);
      writer.WriteEndElement();

      writer.WriteStartElement("Path");
      WritePath(shape, writer);
      writer.WriteEndElement();
    }

    private static void WritePath(Connection shape, System.Xml.XmlWriter writer)
    {
      writer.WriteStartElement("PathType");
      writer.WriteString(shape.Path.PathType.ToString());
      writer.WriteEndElement();

      writer.WriteStartElement("Points");
      writer.WriteExtendedValue(shape.Path.Points);
      writer.WriteEndElement();

      writer.WriteStartElement("IsModified");
      writer.WriteValue(shape.Path.IsModified);
      writer.WriteEndElement();
    }
  }
}

using System;
using System.Diagnostics.Contracts;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BRINENOR.Shapes.Common.Connections
{
  /// <summary>
  /// Represents an element that connects <see cref="INode"/> elements using connections.
  /// </summary>
  [TemplateVisualState(Name = NormalState, GroupName = "CommonStates")]
  [TemplateVisualState(Name = ConnectedState, GroupName = "CommonStates")]
  public class Connector : Control, IConnector
  {
    #region Constants

    /// <summary>
    /// Represents the name of the normal visual state.
    /// </summary>
    public const string NormalState = "Normal";

    /// <summary>
    /// Represents the name of the connected visual state.
    /// </summary>
    public const string ConnectedState = "Connected";

    #endregion

    #region Dependency Properties

    /// <summary>
    /// Identifies the <see cref="Direction"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty DirectionProperty =
      DependencyProperty.Register(
      "Direction", typeof(ConnectorDirection), typeof(Connector), new PropertyMetadata(ConnectorDirection.Undirected));

    /// <summary>
    /// Gets or sets the side from which connections leave this connector; the default is Auto.
    /// </summary>
    public ConnectorDirection Direction
    {
      [ContractVerification(false)]
      get { return (ConnectorDirection)GetValue(DirectionProperty); }
      set { SetValue(DirectionProperty, value); }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="Connector"/> class.
    /// </summary>
    public Connector()
    {
      // The subscription lasts as long as the connector, because the collection is owned by it.
      DefaultStyleKey = typeof(Connector);

      Connections.CollectionChanged += Connections_CollectionChanged;
    }

    /// <summary>
    /// Updates the visual state of the control if necessary when the template has been applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
      // The state is set again here because a state change made before the template existed has no
      // visual parts to act on.
      UpdateState();
    }

    /// <summary>
    /// Updates the visual state when connections have been inserted in or removed from this 
    /// <c>Connector</c> instance.
    /// </summary>
    void Connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      UpdateState();
    }

    /// <summary>
    /// Updates the visual state to either <c>Normal</c> or <c>Connected</c>.
    /// </summary>
    void UpdateState()
    {
      // Normal is shown only when no connection references this connector.
      if (Connections.Count == 0)
      {
        VisualStateManager.GoToState(this, NormalState, true);
      }
      else
      {
        VisualStateManager.GoToState(this, ConnectedState, true);
      }
    }

    /// <summary>
    /// Initializes this connector.
    /// </summary>
    public virtual void Initialize(INode node)
    {
      Contract.Requires<ArgumentNullException>(node != null, "Node cannot be null.");

      // A connector belongs to one node for its whole life; a second call throws even with the
      // same node.
      if (Node != null)
      {
        throw new InvalidOperationException("Connector has already been initialized.");
      }

      Node = node;
    }

    /// <summary>
    /// Calculates the rendering position of the <c>Connector</c> element corresponding to the 
    /// specified <see cref="IConnectionPoint"/> element.
    /// </summary>
    /// <param name="connectionPoint">
    /// Connection point whose position need to be calculated.
    /// </param>
    /// <returns>The position of the specified point.</returns>
    public virtual Point CalculatePosition(IConnectionPoint connectionPoint)
    {
      Contract.Requires<ArgumentNullException>(connectionPoint != null, "Connection point cannot be null.");

      // NaN marks "no position" for callers when there is no connection, no diagram or no
      // transform.
      Point point = new Point(double.NaN, double.NaN);

      if (connectionPoint.Connection != null)
      {
        try
        {
          IDiagram diagram = connectionPoint.Connection.Diagram;

          if (diagram != null)
          {
            // The diagram is cast to UIElement, so a diagram that is not a visual element throws
            // InvalidCastException, which is not caught here.
            GeneralTransform gv = TransformToVisual((UIElement)diagram);

            if (gv != null)
            {
              // The centre of the connector in its own coordinates is mapped into diagram
              // coordinates.
              Point sp = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
              point = gv.Transform(sp);
            }
          }
        }
        catch (ArgumentException)
        { }
      }

      return point;
    }

    /// <summary>
    /// Gets the node that connectors belongs to.
    /// </summary>
    public INode Node { get; private set; }

    /// <summary>
    /// Gets a collection of connection points that this connector references.
    /// </summary>
    public ConnectionCollection Connections
    {
      get { return _connections; }
    }

    /// <summary>
    /// Gets the center point of this connector.
    /// </summary>
    public Point Center
    {
      get
      {
        // Unlike CalculatePosition, this uses the diagram of the owning node rather than that of a
        // connection.
        Point point = new Point(double.NaN, double.NaN);

        if (Node != null)
        {
          IDiagram diagram = Node.Diagram;

          if (diagram != null)
          {
            try
            {
              GeneralTransform gv = TransformToVisual((UIElement)diagram);

              if (gv != null)
              {
                Point sp = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
                point = gv.Transform(sp);
              }
            }
            catch (ArgumentException)
            {}
          }
        }

        return point;
      }
    }

    /// <summary>
    /// Provides explicit implementations of the <c>IConnector</c> interface.
    /// </summary>
    Visibility IConnector.Visibility
    {
      get { return Visibility; }
      set { Visibility = value; }
    }

    readonly ConnectionCollection _connections = new ConnectionCollection();
  }
}

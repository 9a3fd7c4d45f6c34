/*
 * Draws a templated line between two connection points (Source and Sink) and keeps it in step as
 * they move. Each endpoint's RenderPositionChanged re-measures the control and runs Update. Update
 * either redraws the current Path, when its ends still sit on the endpoints, or asks
 * PathCalculator for new PathData. Assigning Path runs OnPathChanged, which renders valid data
 * through PathRenderer into the template's path, collision path, decorator and label parts. Lock
 * stops Update until InvalidatePath clears it, and every property change handler raises
 * StateChanged with a ConnectionState holding the replaced value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using BRINENOR.Layout;
using BRINENOR.Utils;
using BRINENOR.Utils.Mathematics;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common.Connections
{
    /// <summary>
    /// Shape that is use to connect two <see cref="IShape"/> elements.
    /// </summary>
    [TemplatePart(Name = PathPart, Type = typeof(PathVisual))]
    [TemplatePart(Name = SourceDecoratorPart, Type = typeof(LineEndDecorator))]
    [TemplatePart(Name = SinkDecoratorPart, Type = typeof(LineEndDecorator))]
    [TemplatePart(Name = CollisionPathPart, Type = typeof(PathVisual))]
    public class Connection : ShapeBase, IConnection
    {
        /// <summary>
        /// Sink LineEndDecorator part name.
        /// </summary>
        public const String SinkDecoratorPart = "SinkDecorator";

        /// <summary>
        /// Source LineEndDecorator part name.
        /// </summary>
        public const String SourceDecoratorPart = "SourceDecorator";

        /// <summary>
        /// Path part name.
        /// </summary>
        public const String PathPart = "Path";

        /// <summary>
        /// Collision Path part name.
        /// </summary>
        public const String CollisionPathPart = "CollisionPath";

        /// <summary>
        /// Labels are refilled whenever the template is bound, and RenderPath repositions them when
        /// asked to. The list is private, so only this class changes its contents.
        /// </summary>
        private readonly List<ConnectionLabel> _labels = new List<ConnectionLabel>();
        /// <summary>
        /// The Source and Sink change handlers add and remove their points here. Bounds,
        /// MeasureOverride, MoveBy and Rotate all walk this collection and skip null entries. The
        /// same instance is always returned by Points, so outside code can add further points.
        /// </summary>
        private readonly ConnectionPointCollection _points = new ConnectionPointCollection();
        /// <summary>
        /// Receives the rendered geometry. It stays null until a template is applied, or if the
        /// part is missing or of another type, because of the "as" cast; RenderPath then skips all
        /// geometry updates.
        /// </summary>
        private Path _path = null;
        /// <summary>
        /// Hidden with opacity 0 when bound and shown by RenderPathDecorators, so it does not
        /// appear at a default spot before the first render.
        /// </summary>
        private LineEndDecorator _sinkDecorator = null;
        /// <summary>
        /// Handled like the sink decorator: hidden when bound, then sized, placed and shown on each
        /// render.
        /// </summary>
        private LineEndDecorator _sourceDecorator = null;
        /// <summary>
        /// Gets the renderer's collision geometry and a stroke width set in UpdateShapes. It is
        /// optional: when null, only the visible geometry is updated.
        /// </summary>
        private Path _collisionPath = null;
        /// <summary>
        /// While true, Update returns without rendering or recalculating. Lock sets it;
        /// InvalidatePath always clears it, even when the control is not loaded or visible.
        /// </summary>
        private Boolean _isLocked = false;

        /// <summary>
        /// Occurs when Relinking finishes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> Relinked;

        /// <summary>
        /// Raises the Relinked event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnRelinked(ValueChangedEventArgs<IConnectionPoint, ConnectionPointState> e)
        {
            // Raised only when a handler is attached. connectionPoint_Relinked forwards the event
            // arguments of any point in Points.
            if(Relinked != null)
            {
                Relinked(this, e);
            }
        }

        #region IConnection Members

        /// <summary>
        /// Returns whether Connection is ready to force path calculation.
        /// </summary>
        public Boolean IsReady
        {
            // Reading Source or Sink here can create and store a default ConnectionPoint, which
            // runs the change handler and raises StateChanged. Visibility is read through the
            // IShape implementation, which returns the base control's value.
            get { return IsLoaded && Source.IsReady && Sink.IsReady && ((IShape)this).Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// Occurs when state changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IConnection, ConnectionState>> StateChanged;

        /// <summary>
        /// Raises the StateChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStateChanged(ValueChangedEventArgs<IConnection, ConnectionState> e)
        {
            // Every change handler in this class raises this event with a ConnectionState where
            // only the changed member is set, to the old value.
            if(StateChanged != null)
            {
                StateChanged(this, e);
            }
        }

        /// <summary>
        /// Gets whether connection is valid.
        /// </summary>
        public Boolean IsPathValid
        {
            get
            {
                // The existing path is reused only if it has two or more points and its ends equal
                // the endpoints' render positions exactly. For example, if Source moved from (0,0)
                // to (5,0) while the first path point is still (0,0), the check fails and Update
                // recalculates.
                return Path.Points.Count > 1 && Path.Points.First() == Source.RenderPosition && Path.Points.Last() == Sink.RenderPosition;
            }
        }

        /// <summary>
        /// Gets shape bounds.
        /// </summary>
        public override Rect Bounds
        {
            get
            {
                // Uses render positions, so the box follows what is drawn. Example: points at
                // (10,20) and (40,5) give Rect(10,5,30,15). If there is no non-null point, the
                // starting extremes go into the rectangle unchanged.
                Double minX = Double.MaxValue, maxX = Double.MinValue, minY = Double.MaxValue, maxY = Double.MinValue;
                foreach(IConnectionPoint item in Points)
                {
                    if(item != null)
                    {
                        // Calculate Min X
                        minX = Math.Min(item.RenderPosition.X, minX);
                        // Calculate Min Y
                        minY = Math.Min(item.RenderPosition.Y, minY);
                        // Calculate Max X
                        maxX = Math.Max(item.RenderPosition.X, maxX);
                        // Calculate Max Y
                        maxY = Math.Max(item.RenderPosition.Y, maxY);
                    }
                }
                // Calcualte actual area.
                Double width = Math.Abs(maxX - minX), height = Math.Abs(maxY - minY);
                // Return rect defining the area.
                return new Rect(minX, minY, width, height);
            }
        }

        /// <summary>
        /// Gets source <see cref="IConnectionPoint"/>.
        /// </summary>
        public IConnectionPoint Source
        {
            get
            {
                // The getter never returns null. On the first read it stores a new
                // ConnectionPoint, which goes through OnSourceChanged like any assigned point: it
                // is subscribed, added to Points and initialised, and StateChanged is raised.
                IConnectionPoint source = GetValue(SourceProperty) as IConnectionPoint;

                if(source == null)
                {
                    source = new ConnectionPoint();
                    SetValue(SourceProperty, source);
                }

                return source;
            }
            set
            {
                // A null value is also rejected by the change handler, so code that sets the
                // property directly cannot clear it either.
                Contract.Requires<ArgumentNullException>(value != null, "Source connection point cannot be null.");

                SetValue(SourceProperty, value);
            }
        }

        /// <summary>
        /// Handles <see cref="Source"/> property changes.
        /// </summary>
        static private void OnSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The static callback registered in SourceProperty metadata. It forwards to the
            // instance handler when the object is a Connection.
            Connection d = o as Connection;
            if(d != null)
            {
                d.OnSourceChanged(e);
            }
        }

        /// <summary>
        /// Handles <see cref="Source"/> property changes.
        /// </summary>
        /// <param name="e"></param>
        private void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Throws, because the rest of the class reads Source without null checks.
            if(e.NewValue == null)
            {
                throw new ArgumentNullException("Source Connection Point cannot be null.");
            }

            // The old point is detached first. It stops driving redraws, leaves Points, and is
            // released through OnConnectionPointRemoved, which also drops its Relinked forwarding.
            IConnectionPoint oldConnectionPoint = e.OldValue as IConnectionPoint;
            if(oldConnectionPoint != null)
            {
                oldConnectionPoint.RenderPositionChanged -= ConnectionPoint_RenderPositionChanged;

                if(Points.Contains(oldConnectionPoint))
                {
                    Points.Remove(oldConnectionPoint);
                }

                OnConnectionPointRemoved(oldConnectionPoint);
            }

            IConnectionPoint newConnectionPoint = e.NewValue as IConnectionPoint;

            if(newConnectionPoint != null)
            {
                // The new point is subscribed before it is added and initialised, so a position
                // change during initialisation already re-measures and updates this connection.
                newConnectionPoint.RenderPositionChanged += ConnectionPoint_RenderPositionChanged;
                newConnectionPoint.Invalidate(false);

                Points.Add(newConnectionPoint);
                OnConnectionPointAdded(newConnectionPoint);
            }

            // Only the Source member of the state is set, holding the previous point, or null when
            // the point was first created.
            ConnectionState state = new ConnectionState(this);
            state.Source = oldConnectionPoint;
            OnStateChanged(new ValueChangedEventArgs<IConnection, ConnectionState>(this, state));
        }

        /// <summary>
        /// Gets or sets source <see cref="LineEndDecorator"/> style.
        /// </summary>
        public Style SourceDecoratorStyle
        {
            get
            {
                // Null means no decorator style; SourceDecoratorSize is then 0 and the path is
                // drawn without room for a source decorator.
                return GetValue(SourceDecoratorStyleProperty) as Style;
            }
            set
            {
                SetValue(SourceDecoratorStyleProperty, value);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private static void OnSourceDecoratorStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // A style change alters SourceDecoratorSize, so Update either redraws or recalculates
            // the path with the new end size.
            Connection connection = o as Connection;
            if(connection != null)
            {
                connection.Update();
            }
        }

        /// <summary>
        /// Shared by Source and Sink. MeasureOverride sizes the control from render positions, so
        /// the measure is invalidated before the path is updated.
        /// </summary>
        void ConnectionPoint_RenderPositionChanged(object sender, EventArgs e)
        {
            InvalidateMeasure();
            Update();
        }

        /// <summary>
        /// Gets or sets source <see cref="LineEndDecorator"/> type.
        /// </summary>
        public LineEndDecoratorType SourceDecorator
        {
            [ContractVerification(false)]
            get { return (LineEndDecoratorType)GetValue(SourceDecoratorProperty); }
            set { SetValue(SourceDecoratorProperty, value); }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        static private void OnSourceDecoratorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Static callback for SourceDecoratorProperty; forwards to the instance handler.
            Connection d = o as Connection;
            if(d != null)
            {
                d.OnSourceDecoratorChanged(e);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="e"></param>
        private void OnSourceDecoratorChanged(DependencyPropertyChangedEventArgs e)
        {
            // Add new decorator.
            switch(SourceDecorator)
            {
                // Each enum value maps to a predefined style from LineEndDecoratorStyles.
                // Assigning the style runs OnSourceDecoratorStyleChanged and then Update. None
                // clears the style and makes the decorator size 0. A value not listed leaves the
                // style as it was.
                case LineEndDecoratorType.None:
                    {
                        SourceDecoratorStyle = null;
                        break;
                    }
                case LineEndDecoratorType.Circle:
                    {
                        SourceDecoratorStyle = LineEndDecoratorStyles.Circle;
                        break;
                    }
                case LineEndDecoratorType.Arrow:
                    {
                        SourceDecoratorStyle = LineEndDecoratorStyles.Arrow;
                        break;
                    }
                case LineEndDecoratorType.Rhombus:
                    {
                        SourceDecoratorStyle = LineEndDecoratorStyles.Rhombus;
                        break;
                    }
                case LineEndDecoratorType.Cross:
                    {
                        SourceDecoratorStyle = LineEndDecoratorStyles.Cross;
                        break;
                    }
            }

            ConnectionState state = new ConnectionState(this);
            // Records the previous decorator type for StateChanged listeners.
            state.SourceDecorator = e.OldValue.To<LineEndDecoratorType>();
            OnStateChanged(new ValueChangedEventArgs<IConnection, ConnectionState>(this, state));
        }

        /// <summary>
        /// Gets sink <see cref="IConnectionPoint"/>.
        /// </summary>
        public IConnectionPoint Sink
        {
            // Like Source, the getter creates and stores a default ConnectionPoint on the first
            // read, which runs OnSinkChanged and raises StateChanged.
            get
            {
                IConnectionPoint sink = GetValue(SinkProperty) as IConnectionPoint;

                if(sink == null)
                {
                    sink = new ConnectionPoint();
                    SetValue(SinkProperty, sink);
                }

                return sink;
            }
            set
            {
                // A null value is rejected here and again in the change handler.
                Contract.Requires<ArgumentNullException>(value != null, "Sink connection point cannot be null.");

                SetValue(SinkProperty, value);
            }
        }

        /// <summary>
        /// Handles <see cref="Sink"/> property changes.
        /// </summary>
        static private void OnSinkChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Static callback for SinkProperty; forwards to the instance handler.
            Connection d = o as Connection;
            if(d != null)
            {
                d.OnSinkChanged(e);
            }
        }

        /// <summary>
        /// Handles <see cref="Sink"/> property changes.
        /// </summary>
        /// <param name="e"></param>
        private void OnSinkChanged(DependencyPropertyChangedEventArgs e)
        {
            // Throws, because the rest of the class reads Sink without null checks.
            if(e.NewValue == null)
            {
                throw new ArgumentNullException("Sink Connection Point cannot be null.");
            }

            // Mirrors the source handler: the old point is unsubscribed, removed from Points and
            // released.
            IConnectionPoint oldConnectionPoint = e.OldValue as IConnectionPoint;
            if(oldConnectionPoint != null)
            {
                oldConnectionPoint.RenderPositionChanged -= ConnectionPoint_RenderPositionChanged;

                if(Points.Contains(oldConnectionPoint))
                {
                    Points.Remove(oldConnectionPoint);
                }

                OnConnectionPointRemoved(oldConnectionPoint);
            }

            IConnectionPoint newConnectionPoint = e.NewValue as IConnectionPoint;

            if(newConnectionPoint != null)
            {
                // Subscribed before being added and initialised, as for Source.
                newConnectionPoint.RenderPositionChanged += ConnectionPoint_RenderPositionChanged;
                newConnectionPoint.Invalidate(false);

                Points.Add(newConnectionPoint);
                OnConnectionPointAdded(newConnectionPoint);
            }

            // Only the Sink member of the state is set, to the previous point.
            ConnectionState state = new ConnectionState(this);
            state.Sink = oldConnectionPoint;
            OnStateChanged(new ValueChangedEventArgs<IConnection, ConnectionState>(this, state));
        }

        /// <summary>
        /// Gets or sets sink <see cref="LineEndDecorator"/> style.
        /// </summary>
        public Style SinkDecoratorStyle
        {
            get
            {
                // Null means no sink decorator, which makes SinkDecoratorSize 0.
                return GetValue(SinkDecoratorStyleProperty) as Style;
            }
            set
            {
                SetValue(SinkDecoratorStyleProperty, value);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private static void OnSinkDecoratorStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Reruns Update, because the sink end size depends on whether a style is set.
            Connection connection = o as Connection;
            if(connection != null)
            {
                connection.Update();
            }
        }

        /// <summary>
        /// Gets or sets sink <see cref="LineEndDecorator"/> type.
        /// </summary>
        public LineEndDecoratorType SinkDecorator
        {
            [ContractVerification(false)]
            get { return (LineEndDecoratorType)GetValue(SinkDecoratorProperty); }
            set { SetValue(SinkDecoratorProperty, value); }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        static private void OnSinkDecoratorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Static callback for SinkDecoratorProperty; forwards to the instance handler.
            Connection d = o as Connection;
            if(d != null)
            {
                d.OnSinkDecoratorChanged(e);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="e"></param>
        private void OnSinkDecoratorChanged(DependencyPropertyChangedEventArgs e)
        {
            // Add new decorator.
            switch(SinkDecorator)
            {
                // Same mapping as for the source. Setting SinkDecoratorStyle triggers Update
                // through its own change callback; None removes the style.
                case LineEndDecoratorType.None:
                    {
                        SinkDecoratorStyle = null;
                        break;
                    }
                case LineEndDecoratorType.Circle:
                    {
                        SinkDecoratorStyle = LineEndDecoratorStyles.Circle;
                        break;
                    }
                case LineEndDecoratorType.Arrow:
                    {
                        SinkDecoratorStyle = LineEndDecoratorStyles.Arrow;
                        break;
                    }
                case LineEndDecoratorType.Rhombus:
                    {
                        SinkDecoratorStyle = LineEndDecoratorStyles.Rhombus;
                        break;
                    }
                case LineEndDecoratorType.Cross:
                    {
                        SinkDecoratorStyle = LineEndDecoratorStyles.Cross;
                        break;
                    }
            }

            // Records the previous sink decorator type.
            ConnectionState state = new ConnectionState(this);
            state.SinkDecorator = e.OldValue.To<LineEndDecoratorType>();
            OnStateChanged(new ValueChangedEventArgs<IConnection, ConnectionState>(this, state));
        }

        /// <summary>
        /// Gets or sets connection path dash array.
        /// </summary>
        public DoubleCollection DashArray
        {
            // Registered without a change callback, so a new dash array does not trigger Update
            // here. Clone gives the copy its own collection with the same values.
            get { return GetValue(DashArrayProperty) as DoubleCollection; }
            set { SetValue(DashArrayProperty, value); }
        }

        /// <summary>
        /// Gets or sets <see cref="Path"/> thickness.
        /// </summary>
        public Double Thickness
        {
            // Defaults to 1. It sets both decorator sizes and the collision path's stroke in
            // UpdateShapes.
            [ContractVerification(false)]
            get { return (Double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        static private void OnThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Static callback for ThicknessProperty; forwards to the instance handler.
            Connection d = o as Connection;
            if(d != null)
            {
                d.OnThicknessChanged(e);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="e"></param>
        private void OnThicknessChanged(DependencyPropertyChangedEventArgs e)
        {
            // Update connection.
            UpdateShapes();

            // UpdateShapes has already resized the collision stroke and run Update by this point.
            // The state records the previous thickness.
            ConnectionState state = new ConnectionState(this);
            state.Thickness = e.OldValue.To<Double>();
            OnStateChanged(new ValueChangedEventArgs<IConnection, ConnectionState>(this, state));
        }

        /// <summary>
        /// Gets Connection's path data.
        /// </summary>
        public PathData Path
        {
            get
            {
                // The getter never returns null. On the first read it stores a new Free-type
                // PathData. OnPathChanged then sees no old value, so no events are raised, and it
                // renders only if the data is valid.
                PathData path = GetValue(PathProperty) as PathData;

                if(path == null)
                {
                    path = new PathData(PathDataType.Free);
                    SetValue(PathProperty, path);
                }

                return path;
            }
            set
            {
                // Assigning goes through OnPathChanged, which raises events and renders;
                // CalculatePath relies on this instead of rendering itself.
                Contract.Requires<ArgumentNullException>(value != null, "Path cannot be null.");

                SetValue(PathProperty, value);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        static private void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Static callback for PathProperty; forwards to the instance handler.
            Connection d = o as Connection;
            if(d != null)
            {
                d.OnPathChanged(e);
            }
        }

        /// <summary>
        /// Occurs whenever Connection's path changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IConnection, PathData>> PathChanged;

        /// <summary>
        /// Raises the PathChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPathChanged(ValueChangedEventArgs<IConnection, PathData> e)
        {
            // Handlers receive a clone of the replaced PathData.
            if(PathChanged != null)
            {
                PathChanged(this, e);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="e"></param>
        private void OnPathChanged(DependencyPropertyChangedEventArgs e)
        {
            // A null path is rejected; the Path getter and setter also keep the value non-null.
            PathData path = e.NewValue as PathData;

            if(path == null)
            {
                throw new ArgumentNullException(PathPart);
            }

            if(e.OldValue != null)
            {
                // The old path is cloned once, and both PathChanged and StateChanged get that same
                // clone rather than the replaced instance. No events fire when there was no
                // previous path.
                PathData oldPath = ((PathData)e.OldValue).Clone();
                OnPathChanged(new ValueChangedEventArgs<IConnection, PathData>(this, oldPath));

                ConnectionState state = new ConnectionState(this);
                state.Path = oldPath;
                OnStateChanged(new ValueChangedEventArgs<IConnection, ConnectionState>(this, state));
            }

            // Only valid data is rendered; otherwise the template parts keep their previous
            // geometry.
            if(path.IsValid)
            {
                // Labels are moved as well, since the path has changed.
                RenderPath(true);
            }
        }

        /// <summary>
        /// Gets or sets <see cref="IPathCalculator"/> interface.
        /// </summary>
        public IPathCalculator PathCalculator
        {
            get
            {
                // The metadata default is one DirectPathCalculator created when the class
                // initialises, so every Connection that never sets its own uses that same
                // instance. The exception is thrown only if the value is somehow null.
                IPathCalculator pathCalculator = (IPathCalculator)GetValue(PathCalculatorProperty);

                if(pathCalculator == null)
                {
                    throw new InvalidOperationException("Path calculator has not been initialized correctly.");
                }

                return pathCalculator;
            }
            set
            {
                // Null is refused here and again in OnPathCalculatorChanged.
                Contract.Requires<ArgumentNullException>(value != null, "Path calculator cannot be null.");

                SetValue(PathCalculatorProperty, value);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        static private void OnPathCalculatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Static callback for PathCalculatorProperty; forwards to the instance handler.
            Connection d = o as Connection;
            if(d != null)
            {
                d.OnPathCalculatorChanged(e);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="e"></param>
        private void OnPathCalculatorChanged(DependencyPropertyChangedEventArgs e)
        {
            // Changing the calculator does not recalculate the path. The new calculator is used on
            // the next CalculatePath, from Update, InvalidatePath or a visibility change.
            if(e.NewValue == null)
            {
                throw new ArgumentException("Path calculator cannot be null.");
            }

            // The state records the previous calculator.
            ConnectionState state = new ConnectionState(this);
            state.PathCalculator = e.OldValue as IPathCalculator;
            OnStateChanged(new ValueChangedEventArgs<IConnection, ConnectionState>(this, state));
        }

        /// <summary>
        /// Gets or sets <see cref="IPathRenderer"/> interface.
        /// </summary>
        public IPathRenderer PathRenderer
        {
            get
            {
                // The default is one LinePathRenderer shared by all connections that keep it,
                // because the metadata default is created once.
                IPathRenderer pathRenderer = (IPathRenderer)GetValue(PathRendererProperty);

                if(pathRenderer == null)
                {
                    throw new InvalidOperationException("Path calculator has not been initialized correctly.");
                }

                return pathRenderer;
            }
            set
            {
                // Null is refused here and again in OnPathRendererChanged.
                Contract.Requires<ArgumentNullException>(value != null, "Path renderer cannot be null.");

                SetValue(PathRendererProperty, value);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        static private void OnPathRendererChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Static callback for PathRendererProperty; forwards to the instance handler.
            Connection d = o as Connection;
            if(d != null)
            {
                d.OnPathRendererChanged(e);
            }
        }

        /// <summary>
        /// Update <see cref="Connection"/> control.
        /// </summary>
        /// <param name="e"></param>
        private void OnPathRendererChanged(DependencyPropertyChangedEventArgs e)
        {
            // Changing the renderer does not redraw anything; the new renderer is used on the next
            // RenderPath.
            if(e.NewValue == null)
            {
                throw new ArgumentException("Path renderer cannot be null.");
            }

            // The state records the previous renderer.
            ConnectionState state = new ConnectionState(this);
            state.PathRenderer = e.OldValue as IPathRenderer;
            OnStateChanged(new ValueChangedEventArgs<IConnection, ConnectionState>(this, state));
        }

        /// <summary>
        /// Gets or sets whether connection should avoid collisions. Only support for straight lines.
        /// </summary>
        public Boolean IsAvoidingCollisions
        {
            [ContractVerification(false)]
            get { return (Boolean)GetValue(IsAvoidingCollisionsProperty); }
            set { SetValue(IsAvoidingCollisionsProperty, value); }
        }

        #endregion

        /// <summary>
        /// Source LineEndDecorator size.
        /// </summary>
        public Double SourceDecoratorSize
        {
            // Without a style the end takes no space; otherwise the size grows with thickness. For
            // example, thickness 1 gives 4 + 4 = 8, and thickness 2.5 gives 4 + 10 = 14. The value
            // goes to the calculator through PathEnd and to the renderer.
            get
            {
                if(SourceDecoratorStyle == null)
                {
                    return 0;
                }

                return 4 + 4 * Thickness;
            }
        }

        /// <summary>
        /// Sink LineEndDecorator size.
        /// </summary>
        public Double SinkDecoratorSize
        {
            // Same formula as the source end, applied to the sink style: 0 with no style,
            // otherwise 4 + 4 * Thickness.
            get
            {
                if(SinkDecoratorStyle == null)
                {
                    return 0;
                }

                return 4 + 4 * Thickness;
            }
        }

        /// <summary>
        /// Gets or sets connection's label position.
        /// </summary>
        public Point TextPosition { get; private set; }

        /// <summary>
        /// Constructs default <see cref="Connection"/> instance.
        /// </summary>
        public Connection()
        {
            // Makes the control take its default template from the style keyed by this type.
            DefaultStyleKey = typeof(Connection);
        }

        /// <summary>
        /// Bind template parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Parts are bound first so that UpdateShapes can size the collision path and Update
            // can render into the parts. The base implementation runs last.
            BindXamlElements();

            UpdateShapes();
            Update();

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Each part is looked up by name and cast with "as". A missing part leaves its field null,
        /// and rendering skips it. Both decorators start hidden until the first
        /// RenderPathDecorators call.
        /// </summary>
        private void BindXamlElements()
        {
            _path = GetTemplateChild(PathPart) as Path;
            _collisionPath = GetTemplateChild(CollisionPathPart) as Path;
            _sourceDecorator = GetTemplateChild(SourceDecoratorPart) as LineEndDecorator;
            if(_sourceDecorator != null)
            {
                _sourceDecorator.Opacity = 0;
            }
            _sinkDecorator = GetTemplateChild(SinkDecoratorPart) as LineEndDecorator;
            if(_sinkDecorator != null)
            {
                _sinkDecorator.Opacity = 0;
            }

            // Labels found in the visual tree are moved along with the path in RenderPath. The list
            // is refilled, as the template can be applied more than once.
            _labels.Clear();
            _labels.AddRange(this.GetChildObjects<ConnectionLabel>());
        }

        /// <summary>
        /// Notifies <see cref="IShape"/> about <see cref="IShape.Visibility"/> property changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnVisibilityChanged(ValueChangedEventArgs<IShape, Visibility> e)
        {
            // Force base class actions.
            base.OnVisibilityChanged(e);

            // If connection becomes visible, make sure that path is up-to-date. // NOTE: This is because connection is hidden but new path won't get calcualted.
            if(Visibility == Visibility.Visible)
            {
                // InvalidatePath also clears any lock and recalculates, since the control is now
                // visible.
                InvalidatePath();
            }
        }

        /// <summary>
        /// Lock connection.
        /// </summary>
        public virtual void Lock()
        {
            // Used by MoveBy and Rotate: any Update triggered while points are being moved does
            // nothing, until InvalidatePath unlocks and recalculates once at the end.
            _isLocked = true;
        }

        /// <summary>
        /// Invalidate connection path. It will be recalculated if valid.
        /// </summary>
        public virtual void InvalidatePath()
        {
            // The lock is cleared even when nothing is calculated. This calls CalculatePath
            // directly, so the path is recalculated even if its ends still match the endpoints.
            _isLocked = false;
            if(IsLoaded && Visibility == Visibility.Visible)
            {
                CalculatePath();
            }
        }

        /// <summary>
        /// Update shapes.
        /// </summary>
        protected virtual void UpdateShapes()
        {
            // Update collision path.
            if(_collisionPath != null)
            {
                // The collision stroke is four times the thickness, capped at 6. For example,
                // thickness 0.5 gives 2, thickness 1 gives 4, and thickness 2 gives min(6, 8) = 6.
                // The margin is half the line thickness.
                Double collisionThickness = Math.Min(6, Thickness * 4);
                _collisionPath.Margin = new Thickness(Thickness / 2);
                _collisionPath.StrokeThickness = collisionThickness;
            }

            // Applies the new thickness to decorator sizes and the path.
            Update();
        }

        /// <summary>
        /// Update connection.
        /// </summary>
        protected virtual void Update()
        {
            // If connection is not locked try calculate path.
            if(!_isLocked)
            {
                // Nothing happens until the control is loaded, both endpoints are ready and the
                // control is visible.
                if(IsReady)
                {
                    // If new connection is being drawn/already exists.
                    if(IsPathValid)
                    {
                        // Ends still match, so the existing data is only redrawn, labels included.
                        RenderPath(true);
                    }
                    else
                    {
                        // Ends no longer match, so a new path is requested; assigning it to Path
                        // then renders it through OnPathChanged.
                        CalculatePath();
                    }
                }
            }
        }

        private void CalculatePath()
        {
            // Checked again because InvalidatePath calls this method after testing only loaded and
            // visible, not endpoint readiness.
            if(IsReady)
            {
                // Each end passes its connector, render position and decorator size, so the
                // calculator can leave room for the decorator. The current Path goes into the job,
                // and the result is assigned back to Path, which triggers OnPathChanged.
                PathEnd source = new PathEnd();
                source.Connector = Source.Connector;
                source.DecoratorSize = SourceDecoratorSize;
                source.Position = Source.RenderPosition;

                PathEnd sink = new PathEnd();
                sink.Connector = Sink.Connector;
                sink.DecoratorSize = SinkDecoratorSize;
                sink.Position = Sink.RenderPosition;

                // Recalculate path.
                Path = PathCalculator.CalculatePath(this, new PathCalculationJob(source, sink, Path));
            }
        }

        /// <summary>
        /// Render <see cref="Path"/>.
        /// </summary>
        public void RenderPath(Boolean updateLabels)
        {
            // Update labels.
            if(updateLabels)
            {
                // Labels are moved first, from this connection's current state, and then the
                // geometry is rendered.
                _labels.Foreach(x => x.UpdatePosition(this));
            }

            // Update path.
            PathVisual pathVisual = PathRenderer.RenderPath(this, this.Path, SourceDecoratorSize, SinkDecoratorSize);

            // Decorators are placed from the positions and angles in the renderer's output, even
            // when the path part is missing.
            RenderPathDecorators(pathVisual);

            if(_path != null)
            {
                // Update Collision path first..
                if(_collisionPath != null)
                {
                    _collisionPath.Data = pathVisual.CollisionGeometry;
                }
                // So the canvas can properly calculate the height and width of the geometry
                _path.Data = pathVisual.Geometry;
            }
        }

        /// <summary>
        /// Each present decorator is made visible, even with no style, in which case its size is 0.
        /// It is then sized and moved to the position and angle given by the PathVisual.
        /// </summary>
        private void RenderPathDecorators(PathVisual pathVisual)
        {
            // Update Source LineEndDecorator.
            if(_sourceDecorator != null)
            {
                _sourceDecorator.Opacity = 1;
                _sourceDecorator.UpdateSize(SourceDecoratorSize);
                _sourceDecorator.UpdateTransformation(pathVisual.SourceDecoratorPosition, pathVisual.SourceDecoratorAngle);
            }
            // Update Sink LineEndDecorator.
            if(_sinkDecorator != null)
            {
                _sinkDecorator.Opacity = 1;
                _sinkDecorator.UpdateSize(SinkDecoratorSize);
                _sinkDecorator.UpdateTransformation(pathVisual.SinkDecoratorPosition, pathVisual.SinkDecoratorAngle);
            }
        }

        /// <summary>
        /// Moves shape to new location.
        /// </summary>
        /// <param name="position"></param>
        public override void Move(Point position)
        {
            // Get shape bounds.
            Rect bounds = Bounds;

            // Get shift.
            double xShift = position.X - bounds.X;
            // The shift is the target minus the top-left of Bounds. For example, bounds at (10,5)
            // and a target of (30,30) give a shift of (20,25) for MoveBy.
            double yShift = position.Y - bounds.Y;

            // Apply move.
            MoveBy(new Point(xShift, yShift));
        }

        /// <summary>
        /// Moves shape by given location.
        /// </summary>
        /// <param name="offset"></param>
        public override void MoveBy(Point offset)
        {
            // Locked first so that updates raised while points move do nothing; InvalidatePath at
            // the end unlocks and recalculates once.
            Lock();

            // Move points.
            foreach(IConnectionPoint item in Points)
            {
                if(item != null)
                {
                    // Point is a struct, so the position is copied, shifted and assigned back.
                    // Points are shifted through Position, while Bounds is built from
                    // RenderPosition.
                    Point location = item.Position;
                    location.X += offset.X;
                    location.Y += offset.Y;
                    item.Position = location;
                }
            }

            // Invalidate path.
            InvalidatePath();
        }

        /// <summary>
        /// Rotate element by given angle (in degrees).
        /// </summary>
        /// <param name="offset"></param>
        public override void Rotate(Double offset)
        {
            // Locked for the same reason as MoveBy. Every non-null point is rotated about the
            // center of Bounds; for example, bounds (0,0,10,4) give a center of (5,2).
            Lock();

            // Get bounds.
            Rect bounds = Bounds;

            // Calculate center.
            Point center = new Point(bounds.X + bounds.Width * 0.5, bounds.Y + bounds.Height * 0.5);

            // Apply rotate.
            foreach(IConnectionPoint item in Points)
            {
                if(item != null)
                {
                    item.Position = item.Position.Rotate(center, offset);
                }
            }

            // Invalidate path.
            InvalidatePath();
        }

        /// <summary>
        /// Occurs when instance of <see cref="IConnectionPoint"/> is added.
        /// </summary>
        /// <param name="connectionPoint"></param>
        protected virtual void OnConnectionPointAdded(IConnectionPoint connectionPoint)
        {
            // Relinked is subscribed before Initialize, so relinks during initialisation are
            // forwarded through OnRelinked.
            Contract.Requires<ArgumentNullException>(connectionPoint != null, "ConnectionPoint cannot be null.");

            connectionPoint.Relinked += connectionPoint_Relinked;
            connectionPoint.Initialize(this);
        }

        /// <summary>
        /// Occurs when instance of <see cref="IConnectionPoint"/> is removed.
        /// </summary>
        protected virtual void OnConnectionPointRemoved(IConnectionPoint connectionPoint)
        {
            // Undoes OnConnectionPointAdded, unsubscribing before Release.
            Contract.Requires<ArgumentNullException>(connectionPoint != null, "ConnectionPoint cannot be null.");

            connectionPoint.Relinked -= connectionPoint_Relinked;
            connectionPoint.Release();
        }

        /// <summary>
        /// Re-raises a point's Relinked event with the same arguments; the sender becomes this
        /// connection.
        /// </summary>
        void connectionPoint_Relinked(object sender, ValueChangedEventArgs<IConnectionPoint, ConnectionPointState> e)
        {
            OnRelinked(e);
        }

        /// <summary>
        /// Provides the behavior for the Measure pass of Silverlight layout.
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // The available size is ignored. The desired size is the extent of the finite render
            // positions. For example, (10,20), (40,5) and (NaN,0) give 30 by 15. With no points,
            // or no point with numeric coordinates, it is 0 by 0.
            Size size = new Size(0, 0);
            Boolean isValid = false;
            if(Points.Count > 0)
            {
                Double minX = Double.MaxValue, minY = Double.MaxValue, maxX = Double.MinValue, maxY = Double.MinValue;
                foreach(IConnectionPoint item in Points)
                {
                    if(item != null)
                    {
                        // Check whether position is valid.
                        if(item.RenderPosition.X.IsNumber() && item.RenderPosition.Y.IsNumber())
                        {
                            // Mark shape as valid.
                            isValid = true;
                            // Calculate Min X
                            minX = Math.Min(item.RenderPosition.X, minX);
                            // Calculate Min Y
                            minY = Math.Min(item.RenderPosition.Y, minY);
                            // Calculate Max X
                            maxX = Math.Max(item.RenderPosition.X, maxX);
                            // Calculate Max Y
                            maxY = Math.Max(item.RenderPosition.Y, maxY);
                        }
                    }
                }

                // Check whether shape is valid.
                if(isValid)
                {
                    Double width = Math.Abs(maxX - minX), height = Math.Abs(maxY - minY);

                    size = new Size(width, height);
                }
            }

            return size;
        }

        /// <summary>
        /// Gets collection of <see cref="IConnectionPoint"/> instances.
        /// </summary>
        public ConnectionPointCollection Points
        {
            // Always the same collection instance, created with the object.
            get { return _points; }
        }

        /// <summary>
        /// Creates clone of <see cref="ShapeBase"/> control.
        /// </summary>
        /// <returns></returns>
        public override IShape Clone()
        {
            // Connection-specific state is copied only when the base clone is a Connection.
            IShape shape = base.Clone();

            // Check whether shape is valid.
            Connection connection = shape as Connection;

            if(connection != null)
            {
                // NOTE: Each new instance of connections share same instances of PathCalculator and PathRenderer.
                DoubleCollection dashArray = DashArray;
                // Values are copied one by one into a new collection, so the clone and the
                // original do not share a DashArray instance.
                if(dashArray != null)
                {
                    DoubleCollection dashArrayCopy = new DoubleCollection();
                    foreach(Double value in dashArray)
                    {
                        dashArrayCopy.Add(value);
                    }
                    connection.DashArray = dashArrayCopy;
                }
                // Calculator and renderer are set before Path, so the rendering triggered by
                // assigning Path uses the same objects as the original. IsModified is copied onto
                // the clone after the assignment.
                connection.Thickness = Thickness;
                connection.PathCalculator = PathCalculator;
                connection.PathRenderer = PathRenderer;
                connection.Path = Path.Clone();
                connection.Path.IsModified = Path.IsModified;

                // Reading the clone's Source creates its own default point; position, connected
                // node and connector index are then copied, so the endpoint objects themselves are
                // not shared.
                connection.Source.Position = Source.Position;
                connection.Source.ConnectedNode = Source.ConnectedNode;
                connection.Source.ConnectorIndex = Source.ConnectorIndex;
                // Setting the decorator type on the clone runs its change handler, which assigns
                // the matching style.
                connection.SourceDecorator = SourceDecorator;

                // The sink endpoint is copied the same way, into a point created by the clone's
                // Sink getter.
                connection.Sink.Position = Sink.Position;
                connection.Sink.ConnectedNode = Sink.ConnectedNode;
                connection.Sink.ConnectorIndex = Sink.ConnectorIndex;
                connection.SinkDecorator = SinkDecorator;

                // Text is the only inherited content value copied here.
                connection.Text = Text;
            }

            return shape;
        }

        /// <summary>
        /// The explicit IShape members below forward directly to the inherited control members, so
        /// callers using the interface read and write the same values.
        /// </summary>
        Brush IShape.Background
        {
            get
            {
                return base.Background;
            }
            set
            {
                base.Background = value;
            }
        }

        Brush IShape.BorderBrush
        {
            get
            {
                return base.BorderBrush;
            }
            set
            {
                base.BorderBrush = value;
            }
        }

        Thickness IShape.BorderThickness
        {
            get
            {
                return base.BorderThickness;
            }
            set
            {
                base.BorderThickness = value;
            }
        }

        Brush IShape.Foreground
        {
            get
            {
                return base.Foreground;
            }
            set
            {
                base.Foreground = value;
            }
        }

        FontFamily IShape.FontFamily
        {
            get
            {
                return base.FontFamily;
            }
            set
            {
                base.FontFamily = value;
            }
        }

        Double IShape.FontSize
        {
            get
            {
                return base.FontSize;
            }
            set
            {
                base.FontSize = value;
            }
        }

        FontStretch IShape.FontStretch
        {
            get
            {
                return base.FontStretch;
            }
            set
            {
                base.FontStretch = value;
            }
        }

        FontStyle IShape.FontStyle
        {
            get
            {
                return base.FontStyle;
            }
            set
            {
                base.FontStyle = value;
            }
        }

        FontWeight IShape.FontWeight
        {
            get
            {
                return base.FontWeight;
            }
            set
            {
                base.FontWeight = value;
            }
        }

        Boolean IShape.IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;
            }
        }

        /// <summary>
        /// IsReady reads visibility through this member, so it sees the same value as the control's
        /// own Visibility.
        /// </summary>
        Visibility IShape.Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                base.Visibility = value;
            }
        }

        String IShape.Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Handlers added through the interface are attached to the base control's event, and
        /// removing them detaches them there.
        /// </summary>
        event DependencyPropertyChangedEventHandler IShape.IsEnabledChanged
        {
            add
            {
                base.IsEnabledChanged += value;
            }

            remove
            {
                base.IsEnabledChanged -= value;
            }
        }

        event RoutedEventHandler IShape.Loaded
        {
            add
            {
                base.Loaded += value;
            }
            remove
            {
                base.Loaded -= value;
            }
        }

        event RoutedEventHandler IShape.Unloaded
        {
            add
            {
                base.Unloaded += value;
            }
            remove
            {
                base.Unloaded -= value;
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Source property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
        "Source", typeof(IConnectionPoint), typeof(Connection), new PropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// SourceDecoratorStyle property.
        /// </summary>
        public static readonly DependencyProperty SourceDecoratorStyleProperty = DependencyProperty.Register(
        "SourceDecoratorStyle", typeof(Style), typeof(Connection), new PropertyMetadata(OnSourceDecoratorStyleChanged));

        /// <summary>
        /// SourceDecorator property.
        /// </summary>
        public static readonly DependencyProperty SourceDecoratorProperty = DependencyProperty.Register(
        "SourceDecorator", typeof(LineEndDecoratorType), typeof(Connection), new PropertyMetadata(LineEndDecoratorType.None, OnSourceDecoratorChanged));

        /// <summary>
        /// Sink property.
        /// </summary>
        public static readonly DependencyProperty SinkProperty = DependencyProperty.Register(
        "Sink", typeof(IConnectionPoint), typeof(Connection), new PropertyMetadata(null, OnSinkChanged));

        /// <summary>
        /// SinkDecoratorStyle property.
        /// </summary>
        public static readonly DependencyProperty SinkDecoratorStyleProperty = DependencyProperty.Register(
        "SinkDecoratorStyle", typeof(Style), typeof(Connection), new PropertyMetadata(OnSinkDecoratorStyleChanged));

        /// <summary>
        /// SinkDecorator property.
        /// </summary>
        public static readonly DependencyProperty SinkDecoratorProperty = DependencyProperty.Register(
        "SinkDecorator", typeof(LineEndDecoratorType), typeof(Connection), new PropertyMetadata(LineEndDecoratorType.None, OnSinkDecoratorChanged));

        /// <summary>
        /// DashArray property.
        /// </summary>
        public static readonly DependencyProperty DashArrayProperty = DependencyProperty.Register(
        "DashArray", typeof(DoubleCollection), typeof(Connection), null);

        /// <summary>
        /// Thickness property.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
        "Thickness", typeof(Double), typeof(Connection), new PropertyMetadata(1d, OnThicknessChanged));

        /// <summary>
        /// Path property.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
        "Path", typeof(PathData), typeof(Connection), new PropertyMetadata(null, OnPathChanged));

        /// <summary>
        /// PathCalculator property.
        /// </summary>
        public static readonly DependencyProperty PathCalculatorProperty = DependencyProperty.Register(
        "PathCalculator", typeof(IPathCalculator), typeof(Connection), new PropertyMetadata(new DirectPathCalculator(), OnPathCalculatorChanged));

        /// <summary>
        /// PathRenderer property.
        /// </summary>
        public static readonly DependencyProperty PathRendererProperty = DependencyProperty.Register(
        "PathRenderer", typeof(IPathRenderer), typeof(Connection), new PropertyMetadata(new LinePathRenderer(), OnPathRendererChanged));

        /// <summary>
        /// IsAvoidingCollisions property.
        /// </summary>
        public static readonly DependencyProperty IsAvoidingCollisionsProperty = DependencyProperty.Register(
        "IsAvoidingCollisions", typeof(Boolean), typeof(Connection), new PropertyMetadata(true));

        #endregion
    }
}

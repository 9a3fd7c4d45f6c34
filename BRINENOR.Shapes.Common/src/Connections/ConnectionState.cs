/*
 * Value snapshot of a connection's settings (renderer, calculator, both end points and their
 * decorators, path, dash pattern and thickness), used as the old value in IDiagram's
 * ConnectionStateChanged event. The constructor clones the dash array and the path so later edits
 * on the live connection leave the snapshot intact, and copies everything else as is. Equality
 * checks each field in sequence and stops at the first difference; the operators route to it.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Media;
using BRINENOR.Utils;

namespace BRINENOR.Shapes.Common.Connections
{
    public struct ConnectionState : IEquatable<ConnectionState>
    {
        #region Public properties

        /// <summary>
        /// Renderer, calculator and both end points are compared by reference, since these
        /// interfaces declare no == operator.
        /// </summary>
        public IPathRenderer PathRenderer { get; set; }
        public IPathCalculator PathCalculator { get; set; }
        public IConnectionPoint Source { get; set; }
        public LineEndDecoratorType SourceDecorator { get; set; }
        public IConnectionPoint Sink { get; set; }
        public LineEndDecoratorType SinkDecorator { get; set; }
        public PathData Path { get; set; }
        public DoubleCollection DashArray { get; set; }
        public double Thickness { get; set; }

        #endregion

        /// <summary>
        /// The connection's DashArray and Path must be non-null, since both are cloned without a
        /// check.
        /// </summary>
        public ConnectionState(IConnection connection)
            : this()
        {
            Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");

            DashArray = connection.DashArray.Clone();
            // PathData.Clone copies the points, type and modified flag into a new collection, so
            // the snapshot keeps the route as it was.
            Path = connection.Path.Clone();
            PathRenderer = connection.PathRenderer;
            PathCalculator = connection.PathCalculator;
            Source = connection.Source;
            SourceDecorator = connection.SourceDecorator;
            Sink = connection.Sink;
            SinkDecorator = connection.SinkDecorator;
            Thickness = connection.Thickness;
        }

        #region Equality overrides

        /// <summary>
        /// Returns false for null or for anything that is not a boxed ConnectionState.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj is ConnectionState)
            {
                result = Equals((ConnectionState)obj);
            }

            return result;
        }

        /// <summary>
        /// The path is compared by value with PathData's Equals, so two clones with the same points
        /// compare equal.
        /// </summary>
        public bool Equals(ConnectionState other)
        {
            bool result = AdvancedObjectComparer.AreEquals(DashArray, other.DashArray);

            if (result)
            {
                // PathData declares no == operator, so its Equals is called; null equals null.
                result = Equals(Path, other.Path);
            }

            if (result)
            {
                result = PathCalculator == other.PathCalculator;
            }

            if (result)
            {
                result = PathRenderer == other.PathRenderer;
            }

            if (result)
            {
                result = Sink == other.Sink;
            }

            if (result)
            {
                result = SinkDecorator == other.SinkDecorator;
            }

            if (result)
            {
                result = Source == other.Source;
            }

            if (result)
            {
                result = SourceDecorator == other.SourceDecorator;
            }

            if (result)
            {
                // Exact floating-point comparison: 1.0 and 1.0000001 count as different
                // thicknesses.
                result = Thickness == other.Thickness;
            }

            return result;
        }

        public override int GetHashCode()
        {
            // Starts at 123 and XORs in each non-null reference member's hash (the dash array
            // through CreateHashCode, the path through PathData's value hash), then the decorators
            // and thickness.
            var hashCode = 123;

            if (DashArray != null)
            {
                hashCode ^= DashArray.CreateHashCode();
            }

            if (Path != null)
            {
                hashCode ^= Path.GetHashCode();
            }

            if (PathCalculator != null)
            {
                hashCode ^= PathCalculator.GetHashCode();
            }

            if (PathRenderer != null)
            {
                hashCode ^= PathRenderer.GetHashCode();
            }

            if (Sink != null)
            {
                hashCode ^= Sink.GetHashCode();
            }

            if (Source != null)
            {
                hashCode ^= Source.GetHashCode();
            }

            hashCode ^= SinkDecorator.GetHashCode();
            hashCode ^= SourceDecorator.GetHashCode();
            hashCode ^= Thickness.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// Value comparison through Equals, not identity.
        /// </summary>
        public static bool operator ==(ConnectionState value1, ConnectionState value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(ConnectionState value1, ConnectionState value2)
        {
            return !value1.Equals(value2);
        }

        #endregion
    }
}

/*
 * Snapshot of where one end of a connection sits, used as the old value in IDiagram's
 * ConnectionRelinked event. It records whether the point had a connector, the node and connector
 * index it was attached to, and its free position. Equality compares only the fields that matter
 * in the recorded mode.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Shapes.Common.Connections
{
    public struct ConnectionPointState : IEquatable<ConnectionPointState>
    {
        #region Public properties

        public INode ConnectedNode { get; set; }
        public int ConnectorIndex { get; set; }
        /// <summary>
        /// Set from whether the point had a Connector at capture time; it decides which fields
        /// Equals compares.
        /// </summary>
        public bool IsConnected { get; set; }
        public Point Position { get; set; }

        #endregion

        public ConnectionPointState(IConnectionPoint connectionPoint)
            : this()
        {
            Contract.Requires<ArgumentNullException>(connectionPoint != null, "Connection point cannot be null.");

            ConnectedNode = connectionPoint.ConnectedNode;
            ConnectorIndex = connectionPoint.ConnectorIndex;
            IsConnected = connectionPoint.Connector != null;
            Position = connectionPoint.Position;
        }

        #region Equality overrides

        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj is ConnectionPointState)
            {
                result = Equals((ConnectionPointState)obj);
            }

            return result;
        }

        /// <summary>
        /// Connected states match on node reference and connector index and ignore Position; free
        /// states match on Position only. So two free points at (10, 20) are equal even if their
        /// ConnectorIndex values are 0 and 3.
        /// </summary>
        public bool Equals(ConnectionPointState other)
        {
            bool result = IsConnected == other.IsConnected;

            if (result)
            {
                if (IsConnected)
                {
                    result = (ConnectedNode == other.ConnectedNode) && (ConnectorIndex == other.ConnectorIndex);
                }
                else
                {
                    result = Position == other.Position;
                }
            }

            return result;
        }

        /// <summary>
        /// The hash mixes in only the fields Equals compares for the current mode, so equal states
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 123;

            // ConnectedNode may be null even when connected, so it is mixed in only when present.
            if (IsConnected && ConnectedNode != null)
            {
                hashCode ^= ConnectedNode.GetHashCode();
            }

            hashCode ^= IsConnected ? ConnectorIndex.GetHashCode() : Position.GetHashCode();
            hashCode ^= IsConnected.GetHashCode();

            return hashCode;
        }

        public static bool operator ==(ConnectionPointState value1, ConnectionPointState value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(ConnectionPointState value1, ConnectionPointState value2)
        {
            return !value1.Equals(value2);
        }

        #endregion
    }
}

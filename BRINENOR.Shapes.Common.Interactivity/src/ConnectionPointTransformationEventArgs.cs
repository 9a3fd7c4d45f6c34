/*
 * Carries the connection point whose handle drag is starting or has finished; the constructor
 * rejects a null point through a code contract.
 */
using System;
using System.Diagnostics.Contracts;
using BRINENOR.Shapes.Common.Connections;

namespace BRINENOR.Shapes.Common.Interactivity {
    public sealed class ConnectionPointTransformationEventArgs : EventArgs {
        public ConnectionPoint ConnectionPoint {
            get;
            private set;
        }

        public ConnectionPointTransformationEventArgs(ConnectionPoint connectionPoint) {
            Contract.Requires<ArgumentNullException>(connectionPoint != null, "Path cannot be null.");

            ConnectionPoint = connectionPoint;
        }
    }
}

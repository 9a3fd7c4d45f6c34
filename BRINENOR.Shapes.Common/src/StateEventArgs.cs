/*
 * Event data holding one State, set only in the constructor, whose contract rejects null.
 */
using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common
{
    public sealed class StateEventArgs : EventArgs
    {
        #region Public properties

        public State State { get; private set; }

        #endregion

        public StateEventArgs(State state)
        {
            Contract.Requires<ArgumentNullException>(state != null, "State cannot be null.");
            
            State = state;
        }
    }
}

/*
 * Event data that hands a committed State to handlers; the contract rejects a null state, and
 * State is set only here.
 */
using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common
{
    public sealed class ChangesCommittedEventArgs : EventArgs
    {
        #region Public properties

        public State State { get; private set; }

        #endregion

        public ChangesCommittedEventArgs(State state)
        {
            Contract.Requires<ArgumentNullException>(state != null, "State cannot be null.");
            
            this.State = state;
        }
    }
}

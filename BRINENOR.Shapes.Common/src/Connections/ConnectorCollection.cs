/*
 * Read-only view over a caller's connector list; the list is wrapped, not copied, so changes made
 * to it through other references show through.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common.Connections
{    
    public sealed class ConnectorCollection : ReadOnlyCollection<IConnector>
    {
        #region Constructors

        public ConnectorCollection(IList<IConnector> list)
            : base(list)
        {
            Contract.Requires<ArgumentNullException>(list != null, "List cannot be null.");
        }

        #endregion
    }
}

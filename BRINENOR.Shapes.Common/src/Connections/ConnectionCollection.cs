/*
 * Observable list of connections that notifies listeners on every change.
 */
using System.Collections.ObjectModel;

namespace BRINENOR.Shapes.Common.Connections
{
    public sealed class ConnectionCollection : ObservableCollection<IConnection>
    {
    }
}

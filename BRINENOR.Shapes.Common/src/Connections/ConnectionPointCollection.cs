/*
 * Plain, non-observable list of connection points with no added behaviour.
 */
using System.Collections.ObjectModel;

namespace BRINENOR.Shapes.Common.Connections
{
    public sealed class ConnectionPointCollection : Collection<IConnectionPoint>
    {
    }
}

/*
 * Observable list of shapes that notifies listeners on each change.
 */
using System.Collections.ObjectModel;

namespace BRINENOR.Shapes.Common
{
    public sealed class ShapeCollection : ObservableCollection<IShape>
    {
    }
}

// Stands in for the Silverlight 5 runtime (System.ComponentModel): a view over a collection.
using System.Collections;

namespace System.ComponentModel
{
    public interface ICollectionView : IEnumerable
    {
        IEnumerable SourceCollection { get; }
    }
}

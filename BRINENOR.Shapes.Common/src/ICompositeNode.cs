/*
 * A node that groups other shapes: it exposes them as a read-only observable list and is filled
 * through Fill.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common
{
    public interface ICompositeNode : INode, IShape, ICloneable<IShape>, ISelectable
    {
        #region Public properties

        ReadOnlyObservableCollection<IShape> Shapes { get; }

        #endregion

        #region Public methods

        void Fill(IEnumerable<IShape> shapes);

        #endregion
    }
}

/*
 * Event data for IDiagram's Grouped and Ungrouped events, holding the composite node involved; the
 * contract rejects null, and the node cannot be changed afterwards.
 */
using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common
{
    public sealed class ShapesGroupingEventArgs : EventArgs
    {
        #region Private fields

        private readonly ICompositeNode _compositeNode;

        #endregion

        #region Public properties

        public ICompositeNode CompositeNode
        {
            get { return _compositeNode; }
        }

        #endregion

        #region Constructors

        public ShapesGroupingEventArgs(ICompositeNode compositeNode)
        {
            Contract.Requires<ArgumentNullException>(compositeNode != null, "Composite node cannot be null.");
            
            _compositeNode = compositeNode;
        }

        #endregion
    }
}

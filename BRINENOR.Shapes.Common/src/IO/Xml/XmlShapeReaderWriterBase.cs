using System;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using BRINENOR.Shapes.Common.Connections;

namespace BRINENOR.Shapes.Common.IO.Xml
{
    /// <summary>
    /// The base class for XML shape serialization of document and undo states.
    /// </summary>
    public abstract class XmlShapeReaderWriterBase
    {
        #region Properties and fields

        /// <summary>
        /// Gets the visitors used for node serialization.
        /// Shape serializing visitors can be added to the end of the collection in order to override the built in visitors.
        /// </summary>
        /// <value>The visitors.</value>
        public Collection<IXmlShapeVisitor> Visitors
        {
            get
            {
                return _visitors;
            }
        }
        private readonly Collection<IXmlShapeVisitor> _visitors = new Collection<IXmlShapeVisitor>();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlShapeReaderWriterBase"/> class.
        /// </summary>
        protected XmlShapeReaderWriterBase()
        {
            // The default visitor is first, so it is tried last; because it accepts every shape,
            // it is the fallback.
            Visitors.Add(new XmlDefaultShapeVisitor());
            Visitors.Add(new XmlCompositeNodeVisitor());
            Visitors.Add(new XmlConnectionVisitor());
            Visitors.Add(new XmlPictureNodeVisitor());
            Visitors.Add(new XmlPaintedNodeVisitor());
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the visitor for the specified shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public IXmlShapeVisitor GetVisitor(IShape shape)
        {
            Contract.Requires<ArgumentNullException>(shape != null);

            IXmlShapeVisitor visitor = null;

            // Searching backwards lets the most recently added visitor that can handle the shape
            // win.
            for (var i = Visitors.Count - 1; i >= 0; i--)
            {
                visitor = Visitors[i];
                if (visitor != null && visitor.CanHandleShape(shape))
                {
                    break;
                }
            }

            // If no visitor matches, this returns the last one examined, which is the first item
            // in the list, even when that visitor declined the shape or is null.
            return visitor;
        }

        #endregion
    }
}

/*
 * Event data carrying a single shape. The generic form serves specific shape types, and the sealed
 * IShape form is used by IDiagram's ShapeAdded and ShapeRemoved.
 */
using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common
{
    public class ShapeEventArgs<T> : EventArgs
        where T : IShape
    {
        #region Private fields

        private readonly T _shape;

        #endregion

        #region Public properties

        public T Shape
        {
            get { return _shape; }
        }

        #endregion

        #region Constructors

        public ShapeEventArgs(T shape)
        {
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
            
            _shape = shape;
        }

        #endregion
    }

    public sealed class ShapeEventArgs : ShapeEventArgs<IShape>
    {
        #region Constructors

        /// <summary>
        /// Static contract checking is turned off for this constructor; the null requirement
        /// repeats the base one.
        /// </summary>
        [ContractVerification(false)]
        public ShapeEventArgs(IShape shape)
            : base(shape)
        {
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
        }

        #endregion
    }
}

/*
 * Generic event data naming the object that changed and the value it held before the change; no
 * new value is stored.
 */
using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common
{
    public sealed class ValueChangedEventArgs<TObject, TProperty> : EventArgs where TObject : class
    {
        #region Private fields

        private readonly TObject _target;

        #endregion

        #region Public properties

        public TProperty OldValue { get; private set; }
        public TObject Target
        {
            get { return _target; }
        }

        #endregion

        public ValueChangedEventArgs(TObject target, TProperty oldValue)
        {
            // Only the target must be non-null; oldValue may be null or a default value.
            Contract.Requires<ArgumentNullException>(target != null, "Shape cannot be null.");

            OldValue = oldValue;
            _target = target;
        }
    }
}

/*
 * Records one property change on an object so it can be undone and redone by reflection.
 * ResetChanges writes the old value back and Apply writes the new one. The property is found once,
 * on the target's runtime type, so a wrong name fails when the action is built rather than at undo
 * time.
 */
using System;
using System.Diagnostics.Contracts;
using System.Reflection;

namespace BRINENOR.Shapes.Common
{
    [ContractVerification(true)]
    public class PropertyChangedAction : IStateAction
    {
        private readonly PropertyInfo _targetProperty;
        private readonly object _target;

        private readonly object _oldValue;
        private readonly object _newValue;

        /// <summary>
        /// The new value comes before the old one here, so swapping them would turn undo into redo.
        /// </summary>
        public PropertyChangedAction(object target, string propertyName, object newValue, object oldValue)
        {
            Contract.Requires<ArgumentNullException>(target != null);
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(propertyName),
                                                 "Property name cannot be null or empty.");
            Type targetType = target.GetType();
            _target = target;
            // GetProperty(string) finds public properties only, and throws AmbiguousMatchException
            // when more than one property has that name.
            _targetProperty = targetType.GetProperty(propertyName);
            if (_targetProperty == null)
            {
                throw new ArgumentException("Property does not exist on the target.", "propertyName");
            }
            _newValue = newValue;
            _oldValue = oldValue;
        }

        public void ResetChanges()
        {
            // The null index means a non-indexed property. A stored value of the wrong type makes
            // SetValue throw here, not in the constructor.
            _targetProperty.SetValue(_target, _oldValue, null);
        }

        public void Apply()
        {
            _targetProperty.SetValue(_target, _newValue, null);
        }
    }
}

using System.Windows;

namespace BRINENOR.Utils.Windows.Interactivity
{
    /// <summary>
    /// Defines an adorner that can be attached to a <see cref="DependencyObject"/> instance.
    /// </summary>
    public abstract class Adorner<T> : Adorner where T : DependencyObject
    {
        /// <summary>
        /// Gets the associated object.
        /// </summary>
        public new T AssociatedObject
        {
            get
            {
                // The direct cast throws InvalidCastException when the associated object is not a
                // T; a null object passes through as null.
                return (T)base.AssociatedObject;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Adorner{T}"/> class.
        /// </summary>
        protected Adorner() : base(typeof(T))
        {

        }
    }
}

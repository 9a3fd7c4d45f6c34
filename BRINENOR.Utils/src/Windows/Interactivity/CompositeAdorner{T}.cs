using System.Windows.Controls;
using System.Windows.Interactivity;
using BRINENOR.Utils.Windows.Interactivity;
using System.Windows;
using System.Diagnostics.Contracts;

namespace BRINENOR.Utils.Windows.Interactivity
{
    /// <summary>
    /// Represents an <see cref="Adorner"/> that merges multiple sub-adorners.
    /// </summary>
    /// <typeparam name="T">The type of element to associate the adorner to.</typeparam>
    public class CompositeAdorner<T> : CompositeAdorner where T : FrameworkElement
    {
        /// <summary>
        /// Initializes a new <see cref="CompositeAdorner{T}"/> instance.
        /// </summary>
        /// <param name="adorners">The adorners to use.</param>
        public CompositeAdorner(params Adorner[] adorners)
            : base(typeof(T), adorners)
        {
        }

        /// <summary>
        /// Gets the object to which an <see cref="Adorner"/> is attached.
        /// </summary>
        public new T AssociatedObject
        {
            // The cast cannot fail, because Attach only accepts objects assignable to T, the type
            // passed to the base constructor.
            get
            {
                // Throws InvalidOperationException like the base property when nothing is
                // attached.
                return (T)(base.AssociatedObject);
            }
        }
    }
}

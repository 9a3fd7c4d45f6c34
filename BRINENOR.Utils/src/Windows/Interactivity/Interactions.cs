using System.Windows;
using System.Windows.Interactivity;

namespace BRINENOR.Utils.Windows.Interactivity
{
    /// <summary>
    /// Gives every object one collection of behaviors and one of adorners, attached to it on first use.
    /// </summary>
    public static class Interactions
    {
        private static readonly DependencyProperty AdornersProperty = DependencyProperty.RegisterAttached("Adorners", typeof(AdornerCollection), typeof(Interactions), new PropertyMetadata(null));

        /// <summary>
        /// Gets the behaviors of the specified object.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            return Interaction.GetBehaviors(obj);
        }

        /// <summary>
        /// Gets the adorners of the specified object; the collection is created and attached once.
        /// </summary>
        public static AdornerCollection GetAdorners(DependencyObject obj)
        {
            var adorners = (AdornerCollection)obj.GetValue(AdornersProperty);
            if (adorners == null)
            {
                adorners = new AdornerCollection();
                obj.SetValue(AdornersProperty, adorners);
                adorners.Attach(obj);
            }

            return adorners;
        }
    }
}

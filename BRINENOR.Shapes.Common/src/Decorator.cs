using System;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Shapes.Common
{
    /// <summary>
    /// Provides attached (classic) properties for shapes decorators.
    /// </summary>
    public static class Decorator
    {
        /// <summary>
        /// Identifies the IsTextDecorator XAML attached property.
        /// </summary>
        public static readonly DependencyProperty IsTextDecoratorProperty =
            DependencyProperty.RegisterAttached(
                "IsTextDecorator", 
                typeof(bool), 
                typeof(Decorator), 
                null);

        /// <summary>
        /// Checks if the given framework element is marked as text decorator.
        /// </summary>
        public static bool GetIsTextDecorator(FrameworkElement frameworkElement)
        {
            Contract.Requires<ArgumentNullException>(
                frameworkElement != null, 
                "Framework element cannot be null.");
            return (bool)frameworkElement.GetValue(IsTextDecoratorProperty);
        }

        /// <summary>
        /// Marks the given framework element as a text decorator.
        /// </summary>
        public static void SetIsTextDecorator(FrameworkElement frameworkElement, bool value)
        {
            Contract.Requires<ArgumentNullException>(
                frameworkElement != null,
                "Framework element cannot be null.");
            frameworkElement.SetValue(IsTextDecoratorProperty, value);
        }
    }
}

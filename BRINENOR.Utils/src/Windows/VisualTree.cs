using System;
using System.Windows;


namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Visual tree accessory.
    /// </summary>
    public static class VisualTree
    {
        /// <summary>
        /// Gets root from <see cref="System.Windows.Application.Current"/>.
        /// </summary>
        /// <param name="target">The dependency object who want the root.</param>
        /// <returns>The root.</returns>
        /// <exception cref="System.InvalidOperationException">Visual tree is not initialized.</exception>
        public static FrameworkElement GetRoot(DependencyObject target)
        {
            // Throws when there is no current application, or when RootVisual is unset or not a
            // FrameworkElement.
            FrameworkElement result = null;

            if (Application.Current != null)
            {
                result = Application.Current.RootVisual as FrameworkElement;
            }

            if (result == null)
            {
                throw new InvalidOperationException("Visual Tree is not initialized.");
            }

            return result;
        }
    }
}

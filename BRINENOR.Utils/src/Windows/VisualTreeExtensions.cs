using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BRINENOR.Utils.Windows
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Determines whether no modifiers keys or only a shift modifier is being pressed.
        /// </summary>
        /// <returns>Returns <c>true</c> if no modifier keys or only a shift modifier is being pressed, otherwise <c>false</c></returns>
        public static bool IsOnlyShiftModifier()
        {
            ModifierKeys modifiers = Keyboard.Modifiers;
            return modifiers == ModifierKeys.None || modifiers == ModifierKeys.Shift;
        }

        /// <summary>
        /// Determines whether the specified key is numeric.
        /// </summary>
        public static bool IsKeyNumeric(this KeyEventArgs e)
        {
            Contract.Requires<ArgumentNullException>(e != null, "Event args cannot be null.");

            return
                (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
        }

        /// <summary>
        /// Determines whether the specified key is a letter.
        /// </summary>
        public static bool IsKeyLetter(this KeyEventArgs e)
        {
            Contract.Requires<ArgumentNullException>(e != null, "Event args cannot be null.");

            return (e.Key >= Key.A && e.Key <= Key.Z);
        }

        /// <summary>
        /// Gets the host <see cref="Panel"/> for a specified <see cref="ItemsControl"/>.
        /// </summary>
        /// <param name="target">The target <see cref="ItemsControl"/>.</param>
        /// <returns>
        /// The host panel.
        /// </returns>
        public static Panel GetItemsHost(this ItemsControl target)
        {
            Contract.Requires<ArgumentNullException>(target != null, "ItemsControl cannot be null.");

            Panel itemsHost = null;

            if (target.ItemContainerGenerator != null)
            {
                DependencyObject containerObject = target.ItemContainerGenerator.ContainerFromIndex(0);

                if (containerObject != null)
                {
                    itemsHost = VisualTreeHelper.GetParent(containerObject) as Panel;
                }
                else
                {
                    ItemsPresenter presenter = target.GetChildObject<ItemsPresenter>();

                    if (presenter != null)
                    {
                        itemsHost = VisualTreeHelper.GetChild(presenter, 0) as Panel;
                    }
                }
            }

            return itemsHost;
        }

        /// <summary>
        /// Gets a <see cref="DependencyObject"/> inside a parent <see cref="DependencyObject"/> by its x:Name.
        /// </summary>
        /// <typeparam name="T">An explicit type constraint.</typeparam>
        /// <param name="target">The parent <see cref="DependencyObject"/></param>
        /// <param name="name">The name to search for.</param>
        /// <param name="typesToIgnore">An array of types to ignore when inspecting the parents children.</param>
        /// <returns>
        /// Returns a <see cref="DependencyObject"/>.
        /// </returns>
        public static T GetChildObjectByName<T>(this DependencyObject target, string name, params Type[] typesToIgnore)
            where T : class
        {
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null.");
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(name), "Name cannot be null or empty.");

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(target); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(target, i); // might be null.

                if (child != null)
                {
                    if (typesToIgnore == null || typesToIgnore.Length == 0 || !typesToIgnore.Any(x => x.IsAssignableFrom(child.GetType())))
                    {
                        if (child is T && child is FrameworkElement && ((FrameworkElement)child).Name == name)
                        {
                            return child as T;
                        }
                        else
                        {
                            T childReturn = child.GetChildObjectByName<T>(name, typesToIgnore);

                            if (childReturn != null)
                            {
                                return childReturn;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the child <see cref="DependencyObject"/> from a parent <see cref="DependencyObject"/>.
        /// </summary>
        /// <typeparam name="T">An explicit type constraint.</typeparam>
        /// <param name="target">The parent <see cref="DependencyObject"/></param>
        /// <param name="typesToIgnore">An array of types to ignore when inspecting the parents children.</param>
        /// <returns>
        /// Returns a <see cref="DependencyObject"/>.
        /// </returns>
        public static T GetChildObject<T>(this DependencyObject target, params Type[] typesToIgnore)
            where T : class
        {
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null.");

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(target); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(target, i);

                if (child != null)
                {
                    if (typesToIgnore == null || typesToIgnore.Length == 0 || !typesToIgnore.Any(x => x.IsAssignableFrom(child.GetType())))
                    {
                        T childAsT = child as T;

                        if (childAsT != null)
                        {
                            return childAsT;
                        }
                        else
                        {
                            T childReturn = child.GetChildObject<T>(typesToIgnore);

                            if (childReturn != null)
                            {
                                return childReturn;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the child <see cref="DependencyObject"/> from a parent <see cref="DependencyObject"/>.
        /// </summary>
        /// <typeparam name="T">An explicit type constraint.</typeparam>
        /// <param name="target">The parent <see cref="DependencyObject"/></param>
        /// <param name="typesToIgnore">An array of types to ignore when inspecting the parents children.</param>
        /// <returns>
        /// Returns a <see cref="DependencyObject"/>.
        /// </returns>
        public static IList<T> GetChildObjects<T>(this DependencyObject target, params Type[] typesToIgnore)
            where T : class
        {
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null.");

            List<T> objectList = new List<T>();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(target); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(target, i);

                if (child != null)
                {
                    if (typesToIgnore == null || typesToIgnore.Length == 0 || !typesToIgnore.Any(x => x.IsAssignableFrom(child.GetType())))
                    {
                        T childAsT = child as T;
                        if (childAsT != null)
                        {
                            objectList.Add(childAsT);
                        }

                        IList<T> childObjectList = child.GetChildObjects<T>(typesToIgnore);

                        if (childObjectList != null)
                        {
                            objectList.AddRange(childObjectList);
                        }
                    }
                }
            }

            return objectList;
        }

        /// <summary>
        /// Determines whether the target object is a parent of the specified child.
        /// </summary>
        /// <param name="target">The target object to test.</param>
        /// <param name="child">The child to search upward through the visual tree.</param>
        public static bool IsChild(this DependencyObject target, DependencyObject child)
        {
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null.");
            Contract.Requires<ArgumentNullException>(child != null, "Target cannot be null.");

            DependencyObject parent = VisualTreeHelper.GetParent(child);

            if (parent == target)
            {
                return true;
            }
            else if (parent == null)
            {
                return false;
            }
            else
            {
                return IsChild(target, parent);
            }
        }

        /// <summary>
        /// Finds the parent objects of the specified child visual object.
        /// </summary>
        /// <typeparam name="T">An explicit type constraint.</typeparam>
        /// <param name="target">The target visual object.</param>
        /// <returns>Returns the first parent of the specified type.</returns>
        public static T FindParent<T>(this DependencyObject target)
            where T : class
        {
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null.");

            DependencyObject parent = VisualTreeHelper.GetParent(target);

            while (parent != null)
            {
                T typedParent = parent as T;

                if (typedParent != null)
                {
                    return typedParent;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// Finds the parent objects of the specified child visual object.
        /// </summary>
        /// <typeparam name="T">An explicit type constraint or base type.</typeparam>
        /// <param name="target">The parent visual object.</param>
        /// <param name="predicate">The conditional statement to test the parent objects.</param>
        /// <returns>
        /// Returns the first parent of the specified type.
        /// </returns>
        public static T FindParent<T>(this DependencyObject target, Predicate<T> predicate)
            where T : class
        {
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null.");
            Contract.Requires<ArgumentNullException>(predicate != null, "Predicate cannot be null.");

            DependencyObject parent = VisualTreeHelper.GetParent(target);

            while (parent != null)
            {
                T typedParent = parent as T;

                if (typedParent != null && predicate(typedParent))
                {
                    return typedParent;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// Creates a path geometry for a single segment.
        /// </summary>
        public static PathGeometry CreatePathGeometryForSingleSegment(this Point startPosition, PathSegment segment)
        {
            return new PathGeometry
            {
                Figures = new PathFigureCollection
                {
                    new PathFigure
                    {
                        StartPoint = startPosition,
                        Segments = new PathSegmentCollection
                        {
                           segment
                        }
                    }
                }
            };
        }

        public static bool IsInVisualTree(this FrameworkElement element)
        {
            return IsInVisualTree(element, Application.Current.RootVisual as FrameworkElement);
        }

        public static bool IsInVisualTree(this FrameworkElement element, FrameworkElement ancestor)
        {
            FrameworkElement child = element;
            while (child != null)
            {
                if (child == ancestor)
                {
                    return true;
                }
                child = VisualTreeHelper.GetParent(child) as FrameworkElement;
            }
            return false;
        }
    }
}

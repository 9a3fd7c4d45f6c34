using System;
using System.Collections;
using System.Diagnostics.Contracts;
using System.Windows.Controls;

namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Represents an helper class that contains comon collection operation.
    /// </summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// Add an instance to a <see cref="ItemsControl"/>.
        /// </summary>
        /// <param name="control">A <see cref="ItemsControl"/> instance.</param>
        /// <param name="item">An instance to add to the <paramref name="control"/>.</param>
        /// <returns>The instance collection of the <paramref name="control"/>.</returns>
        public static IList Add(ItemsControl control, Object item)
        {
            // A null control fails the contract before any lookup is made.
            Contract.Requires<ArgumentNullException>(control != null, "Control cannot be null.");
            var collection = GetItemCollection(control);
            collection.Add(item);
            return collection;
        }

        /// <summary>
        /// Remove all the instance in a <see cref="ItemsControl"/>.
        /// </summary>
        /// <param name="control">A <see cref="ItemsControl"/> instance.</param>
        public static void Clear(ItemsControl control)
        {
            Contract.Requires<ArgumentNullException>(control != null, "Control cannot be null.");
            var collection = GetItemCollection(control);
            collection.Clear();
        }

        /// <summary>
        /// Remove an instance to a <see cref="ItemsControl"/>.
        /// </summary>
        /// <param name="control">A <see cref="ItemsControl"/> instance.</param>
        /// <param name="item">An instance to remove of the <paramref name="control"/>.</param>
        /// <returns>The instance collection of the <paramref name="control"/>.</returns>
        public static IList Remove(ItemsControl control, Object item)
        {
            Contract.Requires<ArgumentNullException>(control != null, "Control cannot be null.");
            var collection = GetItemCollection(control);
            collection.Remove(item);
            return collection;
        }

        /// <summary>
        /// Returns the list that actually holds the items. When ItemsSource is set, this is the
        /// bound source, with any ICollectionView unwrapped. Otherwise it is Items. It throws
        /// InvalidOperationException when no list is found or the list has a fixed size, such as a
        /// bound array.
        /// </summary>
        [ContractVerification(false)]
        public static IList GetItemCollection(ItemsControl control)
        {
            Contract.Requires<ArgumentNullException>(control != null, "Control cannot be null.");
            IList result = null;

            // While ItemsSource is in use, Items cannot be changed, so edits must go to the bound
            // source.
            if (control.ItemsSource != null)
            {
                result = GetItemCollection(control.ItemsSource);
            }

            else
            {
                var itemCollection = control.Items;
                if (itemCollection != null)
                {
                    result = itemCollection;
                }
            }

            if (result == null || result.IsFixedSize)
            {
                throw new InvalidOperationException("Item collection is not supported.");
            }

            return result;
        }

        /// <summary>
        /// Recursive, so a view over another view is unwrapped down to its innermost source. A
        /// source that is not an IList, such as a plain IEnumerable, gives null, and the public
        /// overload turns that into an exception.
        /// </summary>
        private static IList GetItemCollection(IEnumerable collection)
        {
            IList result = null;
            var view = collection as System.ComponentModel.ICollectionView;

            if (view != null)
            {
                result = GetItemCollection(view.SourceCollection);
            }

            else
            {
                result = collection as IList;
            }

            return result;
        }
    }
}

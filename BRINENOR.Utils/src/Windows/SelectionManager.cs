using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Manages a selection of items in terms of a single-unit selection.
    /// </summary>
    /// <typeparam name="T">The type of element to manage.</typeparam>
    public sealed class SelectionManager<T> where T : class, ISelectable
    {
        #region Members

        /// <summary>
        /// Created lazily without locking; this assumes access from the UI thread only.
        /// </summary>
        private static SelectionManager<T> _default;
        private readonly ObservableCollection<T> _selectedItemsCollection = new ObservableCollection<T>();
        private ReadOnlyObservableCollection<T> _selectedItems;

        #endregion
        #region Properties

        /// <summary>
        /// Gets the default <see cref="SelectionManager{T}"/> for this type.
        /// </summary>
        public static SelectionManager<T> Default
        {
            get
            {
                if (_default == null)
                {
                    _default = new SelectionManager<T>();
                }
                return _default;
            }
        }

        /// <summary>
        /// Gets the currently selected items.
        /// </summary>
        public ReadOnlyObservableCollection<T> SelectedItems
        {
            get
            {
                if (_selectedItems == null)
                {
                    _selectedItems = new ReadOnlyObservableCollection<T>(_selectedItemsCollection);
                }
                return _selectedItems;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Adds an item to the selection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void AddItem(T item)
        {
            // Single selection: any earlier selection is cleared first.
            Contract.Requires<ArgumentNullException>(item != null, "Item cannot be null.");
            AddItem(item, false);
        }

        /// <summary>
        /// Adds an item to the selection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <param name="isMultiselecting">Indicates whether multi-selection should be enabled. If <c>True</c>, this does not clear the selection.</param>
        public void AddItem(T item, bool isMultiselecting)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(item != null, "Item cannot be null.");
            // Callers must mark the item selected before adding it; the manager does not set
            // IsSelected itself.
            if (!item.IsSelected)
            {
                throw new ArgumentException("Item must be selected.", "item");
            }

            if (!isMultiselecting)
            {
                // Copied first because RemoveItem changes the collection being enumerated.
                // IsSelected is cleared before RemoveItem, which rejects selected items. The item
                // being added stays selected.
                List<T> selectedItems = new List<T>(SelectedItems);
                foreach (var selectedItem in selectedItems)
                {
                    if (selectedItem != null && selectedItem != item)
                    {
                        selectedItem.IsSelected = false;
                        RemoveItem(selectedItem);
                    }
                }
            }

            // Adding an item already present keeps one copy, so duplicates never appear.
            if (!_selectedItemsCollection.Contains(item))
            {
                _selectedItemsCollection.Add(item);
            }
        }

        /// <summary>
        /// Removes the item from the selection.
        /// </summary>
        /// <param name="item">The item to remove</param>
        public void RemoveItem(T item)
        {
            Contract.Requires<ArgumentNullException>(item != null, "Item cannot be null.");
            // Callers must clear IsSelected before removing; removing an item not in the selection
            // does nothing.
            if (item.IsSelected)
            {
                throw new ArgumentException("Item must not be selected.", "item");
            }

            if (_selectedItemsCollection.Contains(item))
            {
                _selectedItemsCollection.Remove(item);
            }
        }

        #endregion
    }
}

/*
 * Tracks which items of an ItemsControl are selected, for items that implement ISelectable.
 * OnItemsChanged copies the T items from Items into a private list and hooks each item's Selected
 * and Unselected events. Those handlers feed AddSelectedItem and RemoveSelectedItem, which update
 * the private selected list, the bindable SelectedItems list, SelectedItem and the
 * SelectionManager, and then raise SelectionChanged. Selection itself is written through each
 * item's IsSelected flag. Assigning a new SelectedItems list or a new SelectionManager carries the
 * current selection over to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace BRINENOR.Utils.Windows
{
    /// <typeparam name="T">Type of selectable item. Must be a class.</typeparam>
    public abstract class Selector<T>
        : ItemsControl
        where T : class, ISelectable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Selector{T}" /> class.
        /// </summary>
        protected Selector()
        {
            // Each selector gets its own list, so the default list is never shared between them.
            SelectedItems = new List<T>();
        }

        /// <summary>
        /// Every selector that never sets a manager shares SelectionManager&lt;T&gt;.Default.
        /// Assigning a different manager moves the current selection from the old manager to the
        /// new one.
        /// </summary>
        public static readonly DependencyProperty SelectionManagerProperty = DependencyProperty.Register(
            "SelectionManager",
            typeof(SelectionManager<T>),
            typeof(Selector<T>),
            new PropertyMetadata(SelectionManager<T>.Default, OnSelectionManagerChanged));

        /// <summary>
        /// Defaults to false, so AddSelectedItem runs the single-selection branch unless a caller
        /// turns this on.
        /// </summary>
        public static readonly DependencyProperty IsMultiSelectingProperty = DependencyProperty.Register(
            "IsMultiSelecting",
            typeof(bool),
            typeof(Selector<T>),
            new PropertyMetadata(false));

        /// <summary>
        /// No default value is given, so SelectedItem starts as null. The callback checks the new
        /// item against Items and IsSelectable.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem",
            typeof(T),
            typeof(Selector<T>),
            new PropertyMetadata(OnSelectedItemChanged));

        /// <summary>
        /// When the assigned list raises CollectionChanged, adding to it selects items and removing
        /// from it unselects them. The constructor assigns each selector a list of its own.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems",
            typeof(IList<T>),
            typeof(Selector<T>),
            new PropertyMetadata(new List<T>(), OnSelectedItemsChanged));

    

        /// <summary>
        /// Occurs when [selection changed].
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raises the <see cref="Selector{T}.SelectionChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            // Copying the delegate to a local first means a subscriber leaving between the null
            // check and the call cannot cause a null invocation.
            EventHandler handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        

        /// <summary>
        /// Holds the T items seen through OnItemsChanged, in the order they were reported.
        /// ItemsCollection exposes it read-only.
        /// </summary>
        private readonly IList<T> _internalItemsCollection = new List<T>();

        /// <summary>
        /// AddSelectedItem checks Contains before adding, so each item appears here at most once.
        /// </summary>
        private readonly IList<T> _internalSelectedItemsCollection = new List<T>();

        /// <summary>
        /// Created on first read and then reused. ReadOnlyCollection wraps the live list rather
        /// than copying it, so callers see later changes.
        /// </summary>
        private ReadOnlyCollection<T> _internalItems;

        private ReadOnlyCollection<T> _internalSelectedItems;

    

        public ReadOnlyCollection<T> ItemsCollection
        {
            get
            {
                // The wrapper is built once. Every later read returns the same instance.
                if (_internalItems == null)
                {
                    _internalItems = new ReadOnlyCollection<T>(_internalItemsCollection);
                }

                return _internalItems;
            }
        }

        public ReadOnlyCollection<T> SelectedItemsCollection
        {
            get
            {
                // The wrapper is built on first read. It stays a live view of the private selected
                // list.
                if (_internalSelectedItems == null)
                {
                    _internalSelectedItems = new ReadOnlyCollection<T>(_internalSelectedItemsCollection);
                }

                return _internalSelectedItems;
            }
        }

        /// <summary>
        /// Gets or sets the selection manager.
        /// </summary>
        /// <value>The selection manager.</value>
        public SelectionManager<T> SelectionManager
        {
            get
            {
                return (SelectionManager<T>)GetValue(SelectionManagerProperty);
            }

            set
            {
                SetValue(SelectionManagerProperty, value);
            }
        }

        private static void OnSelectionManagerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Selector<T> selector = o as Selector<T>;
            if (selector != null)
            {
                selector.OnSelectionManagerChanged(e);
            }
        }

        private void OnSelectionManagerChanged(DependencyPropertyChangedEventArgs e)
        {
            // The old manager loses each selected item before the new manager gains them. Example:
            // with A and B selected, switching from M1 to M2 calls M1.RemoveItem(A),
            // M1.RemoveItem(B), then M2.AddItem(A, true), M2.AddItem(B, true).
            SelectionManager<T> oldSelectionManager = e.OldValue as SelectionManager<T>;
            if (oldSelectionManager != null)
            {
                foreach (T selectedItem in SelectedItemsCollection)
                {
                    if (selectedItem != null)
                    {
                        oldSelectionManager.RemoveItem(selectedItem);
                    }
                }
            }

            SelectionManager<T> newSelectionManager = e.NewValue as SelectionManager<T>;
            if (newSelectionManager != null)
            {
                foreach (T selectedItem in SelectedItemsCollection)
                {
                    if (selectedItem != null)
                    {
                        // The second argument is always true here, whatever IsMultiSelecting
                        // holds.
                        newSelectionManager.AddItem(selectedItem, true);
                    }
                }
            }
        }

        public bool IsMultiSelecting
        {
            [ContractVerification(false)]
            get
            {
                return (bool)GetValue(IsMultiSelectingProperty);
            }

            set
            {
                SetValue(IsMultiSelectingProperty, value);
            }
        }

        public T SelectedItem
        {
            get
            {
                return (T)GetValue(SelectedItemProperty);
            }

            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        private static void OnSelectedItemChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Selector<T> selector = o as Selector<T>;
            if (selector != null)
            {
                selector.OnSelectedItemChanged(e);
            }
        }

        /// <summary>
        /// When this runs, the property already holds the new value.
        /// </summary>
        private void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            // The old item is unselected before the new one is checked. A throw below therefore
            // still leaves the old item unselected.
            T oldSelectedItem = e.OldValue as T;
            if (oldSelectedItem != null)
            {
                if (oldSelectedItem.IsSelected)
                {
                    oldSelectedItem.IsSelected = false;
                }
            }

            T newSelectedItem = e.NewValue as T;
            if (newSelectedItem != null)
            {
                // Membership is checked against Items itself, not the private mirror. A null Items
                // skips the check.
                if ((Items != null) && !Items.Contains(newSelectedItem))
                {
                    throw new ArgumentException("Selected item is not in the Items list.");
                }

                if (!newSelectedItem.IsSelectable)
                {
                    throw new ArgumentException("Selected item is not selectable.");
                }

                newSelectedItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Gets or sets the selected item list.
        /// </summary>
        /// <value>The selected item list.</value>
        public IList<T> SelectedItems
        {
            get
            {
                return (IList<T>)GetValue(SelectedItemsProperty);
            }

            set
            {
                SetValue(SelectedItemsProperty, value);
            }
        }

        private static void OnSelectedItemsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Selector<T> selector = o as Selector<T>;
            if (selector != null)
            {
                selector.OnSelectedItemsChanged(e);
            }
        }

        /// <summary>
        /// Runs both for the constructor's assignment and for any later one. A plain List&lt;T&gt;
        /// does not implement INotifyCollectionChanged, so it gets no CollectionChanged hook and is
        /// only written to by the selector.
        /// </summary>
        private void OnSelectedItemsChanged(DependencyPropertyChangedEventArgs e)
        {
            INotifyCollectionChanged oldCollection = e.OldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= SelectedItems_CollectionChanged;
            }

            // Every item's IsSelected is cleared and SelectedItem is set to null before the new
            // list is read.
            UnselectAll();

            IList<T> newCollection = e.NewValue as IList<T>;
            if (newCollection != null)
            {
                // All members are checked against Items before anything is added. A stray item
                // throws before the new list is changed.
                foreach (var item in newCollection)
                {
                    if ((Items != null) && !Items.Contains(item))
                    {
                        throw new ArgumentException("Selected item not in the Items list");
                    }
                }

                // The handler is not yet attached at this point, so these Adds do not come back
                // through SelectedItems_CollectionChanged.
                foreach (T selectedItem in SelectedItemsCollection)
                {
                    newCollection.Add(selectedItem);
                }

                // Items in the new list that are still marked selected are recorded through the
                // normal add path, which also updates SelectedItem and the manager.
                foreach (var item in newCollection)
                {
                    if (item != null)
                    {
                        if (item.IsSelected)
                        {
                            AddSelectedItem(item);
                        }
                    }
                }
            }

            INotifyCollectionChanged notifyCollectionChanged = e.NewValue as INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
            {
                // Subscribing last keeps the Adds above from firing the handler.
                notifyCollectionChanged.CollectionChanged += SelectedItems_CollectionChanged;
            }
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A copy is iterated because clearing IsSelected can reach RemoveSelectedItem,
                // which removes entries from the live selected list during the loop.
                var oldItems = new List<T>(SelectedItemsCollection);

                foreach (var oldItem in oldItems)
                {
                    if (oldItem != null)
                    {
                        oldItem.IsSelected = false;
                    }
                }
            }
            else
            {
                // Every new entry is checked first, against the private mirror rather than Items.
                // A bad entry therefore throws before any item is unselected or selected for this
                // change.
                if (e.NewItems != null)
                {
                    foreach (T item in e.NewItems)
                    {
                        if (!ItemsCollection.Contains(item))
                        {
                            throw new ArgumentException("Selected items can only contain items that are in the list.");
                        }
                    }
                }

                // For a Replace, the outgoing items are unselected before the incoming ones are
                // selected.
                if (e.OldItems != null)
                {
                    foreach (T item in e.OldItems)
                    {
                        if (item != null)
                        {
                            item.IsSelected = false;
                        }
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (T item in e.NewItems)
                    {
                        if (item != null)
                        {
                            // Items earlier in the same batch are already selected when a later
                            // one fails this check.
                            if (!item.IsSelectable)
                            {
                                throw new ArgumentException("Selected item is not selectable.");
                            }

                            item.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <exception cref="System.InvalidOperationException">Item type is not valid.</exception>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // reset
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A copy is taken because OnItemRemoved removes entries from the private items
                // list while this loop runs.
                var oldItems = new List<T>(ItemsCollection);

                foreach (T oldItem in oldItems)
                {
                    if (oldItem != null)
                    {
                        OnItemRemoved(oldItem);
                    }
                }

                if (Items != null)
                {
                    // Unlike the Add path, a Reset skips non-T items without throwing.
                    foreach (var item in Items)
                    {
                        var s = item as T;
                        if (s != null)
                        {
                            OnItemAdded(s);
                        }
                    }
                }

                // OnReset runs only after the items have been rebuilt, so overrides see the new
                // state.
                OnReset();
                return;
            }

            // A moved item stays in Items, so nothing changes for it.
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                return;
            }

            // Handles Add and Replace. In a Replace, the new items are added before the old ones
            // are removed.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var s = item as T;
                    if (s != null)
                    {
                        OnItemAdded(s);
                    }
                    else
                    {
                        // Items earlier in the batch have already been added when this throws.
                        throw new InvalidOperationException("Item type is not valid.");
                    }
                }
            }

            if (e.OldItems != null)
            {
                // The foreach casts each entry to T, so a non-T entry fails with an
                // InvalidCastException.
                foreach (T item in e.OldItems)
                {
                    if (item != null)
                    {
                        OnItemRemoved(item);
                    }
                }
            }
        }

        /// <summary>
        /// Called when reset is invoked.
        /// </summary>
        protected virtual void OnReset()
        {
        }

        /// <summary>
        /// Called when item added.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.ArgumentNullException">Item cannot be null.</exception>
        protected virtual void OnItemAdded(T item)
        {
            Contract.Requires<ArgumentNullException>(item != null, "Item cannot be null.");

            // The item is recorded and hooked first. An item that arrives already selected is then
            // recorded at once, without waiting for its Selected event.
            _internalItemsCollection.Add(item);
            item.Selected += item_Selected;
            item.Unselected += item_Unselected;

            if (item.IsSelected)
            {
                AddSelectedItem(item);
            }
        }

        /// <summary>
        /// Called when item removed.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.ArgumentNullException">Item cannot be null.</exception>
        protected virtual void OnItemRemoved(T item)
        {
            Contract.Requires<ArgumentNullException>(item != null, "Item cannot be null.");

            // RemoveSelectedItem is called whether or not the item was selected. Each removal
            // therefore clears IsSelected and raises SelectionChanged.
            _internalItemsCollection.Remove(item);
            item.Selected -= item_Selected;
            item.Unselected -= item_Unselected;

            RemoveSelectedItem(item);
        }

        private void item_Selected(object sender, EventArgs e)
        {
            // Events from senders that are not T are ignored.
            var item = sender as T;
            if (item != null)
            {
                AddSelectedItem(item);
            }
        }

        private void item_Unselected(object sender, EventArgs e)
        {
            var item = sender as T;
            if (item != null)
            {
                RemoveSelectedItem(item);
            }
        }

        #region Selecting private methods

        /// <summary>
        /// Records the item as selected, then applies the single-selection rule, informs the
        /// manager and raises SelectionChanged once per call, even for an item that was already
        /// selected.
        /// </summary>
        private void AddSelectedItem(T item)
        {
            if (!_internalSelectedItemsCollection.Contains(item))
            {
                _internalSelectedItemsCollection.Add(item);
            }

            // SelectedItems can be null if a caller assigned null, so it is checked before use.
            if ((SelectedItems != null) && !SelectedItems.Contains(item))
            {
                SelectedItems.Add(item);
            }

            // Single-selection rule. Example: A is selected and B gets selected. Without Control,
            // SelectedItem becomes B and every other item, A included, is unselected. With Control
            // held, SelectedItem stays A and both stay selected.
            if (!IsMultiSelecting)
            {
                var modifiers = Keyboard.Modifiers;
                bool isControlPressed = ((modifiers & ModifierKeys.Control) != ModifierKeys.None);
                if (isControlPressed)
                {
                    if (SelectedItem == null)
                    {
                        SelectedItem = item;
                    }
                }
                else
                {
                    SelectedItem = item;
                    // false keeps the SelectedItem just assigned. Only the other items are
                    // unselected.
                    UnselectAll(item, false);
                }
            }

            if (SelectionManager != null)
            {
                // The manager gets the current IsMultiSelecting value.
                SelectionManager.AddItem(item, IsMultiSelecting);
            }

            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Removes the item from both lists, clears SelectedItem if it is this same reference,
        /// forces IsSelected off and tells the manager. SelectionChanged is raised even if nothing
        /// was selected.
        /// </summary>
        private void RemoveSelectedItem(T item)
        {
            if (_internalSelectedItemsCollection.Contains(item))
            {
                _internalSelectedItemsCollection.Remove(item);
            }

            if ((SelectedItems != null) && SelectedItems.Contains(item))
            {
                SelectedItems.Remove(item);
            }

            // T is constrained to class, so this compares references.
            if (SelectedItem == item)
            {
                SelectedItem = null;
            }

            if (item != null)
            {
                item.IsSelected = false;
                if (SelectionManager != null)
                {
                    SelectionManager.RemoveItem(item);
                }
            }

            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// IsMultiSelecting is held true while items are selected, so AddSelectedItem skips the
        /// single-selection branch. Afterwards it is set back to its earlier value.
        /// </summary>
        public void SelectAll()
        {
            // The earlier value is kept so it can be put back after the loop.
            var isMultiSelecting = IsMultiSelecting;
            IsMultiSelecting = true;

            foreach (T item in ItemsCollection)
            {
                if (item != null)
                {
                    item.IsSelected = true;
                }
            }

            IsMultiSelecting = isMultiSelecting;
        }

        /// <summary>
        /// Clears IsSelected on every tracked item and also sets SelectedItem to null.
        /// </summary>
        public void UnselectAll()
        {
            UnselectAll(null, true);
        }

        /// <summary>
        /// exceptedItem is typed object, so it is compared by reference. That item stays selected.
        /// SelectedItem is cleared only when clearSelectedItem is true.
        /// </summary>
        private void UnselectAll(object exceptedItem, bool clearSelectedItem)
        {
            // Unselecting can reach RemoveSelectedItem, which changes only the selected lists.
            // Iterating the live items list here is therefore not disturbed.
            foreach (T item in ItemsCollection)
            {
                if ((item != exceptedItem) && (item != null))
                {
                    item.IsSelected = false;
                }
            }

            if (clearSelectedItem)
            {
                // AddSelectedItem passes false here, so a selection it has just made is not
                // cleared.
                SelectedItem = null;
            }
        }

        #endregion
    }
}

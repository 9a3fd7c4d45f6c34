using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace BRINENOR.Utils.Windows.Interactivity
{
    /// <summary>
    /// Represents a collection of <see cref="Adorner"/>.
    /// </summary>
    public class AdornerCollection : DependencyObjectCollection<Adorner>, IAttachedObject
    {
        /// <summary>
        /// Stays null until the associated element raises Loaded (or, when attached while in the
        /// visual tree, until the dispatcher runs the Loaded handler), and is reset on unload or
        /// detach. While it is null, adorners are only stored, not attached.
        /// </summary>
        private AdornerLayer _adornerLayer;
        private DependencyObject _associatedObject;

        /// <summary>
        /// Gets the <see cref="DependencyObject"/> to which the <see cref="AdornerCollection"/> is attached.
        /// </summary>
        public DependencyObject AssociatedObject
        {
            get
            {
                return _associatedObject;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdornerCollection"/> class. 
        /// </summary>
        public AdornerCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Replace change carries both lists; the new items are attached before the old ones
            // are detached.
            if (e.NewItems != null)
            {
                foreach (Adorner item in e.NewItems)
                {
                    if (item != null)
                    {
                        OnItemAdded(item);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (Adorner item in e.OldItems)
                {
                    if (item != null)
                    {
                        OnItemRemoved(item);
                    }
                }
            }

            // Clear raises a Reset without old items, so the adorners that the layer still holds
            // for the element are removed.
            if (e.Action == NotifyCollectionChangedAction.Reset && _adornerLayer != null)
            {
                foreach (Adorner item in _adornerLayer.GetAdorners(AssociatedObject))
                {
                    OnItemRemoved(item);
                }
            }
        }

        private void OnItemAdded(Adorner newItem)
        {
            // Items added before Loaded are skipped here and picked up later by AttachAdorners.
            if (AssociatedObject != null && (_adornerLayer != null))
            {
                newItem.Attach(AssociatedObject);
                _adornerLayer.Add(newItem);
            }
        }

        private void OnItemRemoved(Adorner removedItem)
        {
            if (AssociatedObject != null && (_adornerLayer != null))
            {
                removedItem.Detach();
                _adornerLayer.Remove(removedItem);
            }
        }

        /// <summary>
        /// Method called when the collection is attached to a dependencyObject.
        /// </summary>
        protected void OnAttached()
        {
            var frameworkElement = AssociatedObject as FrameworkElement;
            if (frameworkElement != null)
            {
                frameworkElement.Loaded += AssociatedObject_Loaded;
                frameworkElement.Unloaded += AssociatedObject_Unloaded;

                // An element that is already loaded raises no Loaded again, so for an element in
                // the visual tree the handler also runs from the dispatcher; its null check lets
                // only the first of the two attach the adorners.
                if (Application.Current != null && frameworkElement.IsInVisualTree())
                {
                    frameworkElement.Dispatcher.BeginInvoke(() => AssociatedObject_Loaded(frameworkElement, null));
                }
            }

            AttachAdorners();
        }

        /// <summary>
        /// Method called when the collection is detached from a dependencyObject.
        /// </summary>
        protected void OnDetaching()
        {
            var frameworkElement = AssociatedObject as FrameworkElement;
            if (frameworkElement != null)
            {
                frameworkElement.Loaded -= AssociatedObject_Loaded;
                frameworkElement.Unloaded -= AssociatedObject_Unloaded;
            }

            DetachAdorners();
        }

        private void AssociatedObject_Loaded(Object sender, RoutedEventArgs e)
        {
            // The null check stops a repeated Loaded without an Unloaded in between from adding
            // every adorner to the layer twice.
            if (AssociatedObject != null && (_adornerLayer == null))
            {
                _adornerLayer = AdornerLayer.GetAdornerLayer(AssociatedObject);
                AttachAdorners();
            }
        }

        private void AssociatedObject_Unloaded(Object sender, RoutedEventArgs e)
        {
            DetachAdorners();
        }

        private void AttachAdorners()
        {
            if (AssociatedObject != null && (_adornerLayer != null))
            {
                // Ordering by a Boolean puts non-exclusive adorners first and exclusive ones last.
                // The sort is stable, so collection order is kept within each group.
                foreach (var item in this.OrderBy(x => x.IsExclusive))
                {
                    if (item != null)
                    {
                        item.Attach(AssociatedObject);
                        _adornerLayer.Add(item);
                    }
                }
            }
        }

        private void DetachAdorners()
        {
            // Does nothing when the collection is not attached.
            if (AssociatedObject != null)
            {
                if (_adornerLayer != null)
                {
                    foreach (var item in this)
                    {
                        if (item != null)
                        {
                            item.Detach();
                            _adornerLayer.Remove(item);
                        }
                    }
                }

                // Clearing the layer lets the next Loaded look it up again, which matters if the
                // element is placed somewhere else before reloading.
                _adornerLayer = null;
            }
        }

        #region IAttachedObject

        /// <summary>
        /// Attaches the <see cref="AdornerCollection"/> to the <see cref="DependencyObject"/>.
        /// </summary>
        /// <param name="dependencyObject"> The dependencyObject.</param>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                throw new ArgumentNullException("dependencyObject");
            }

            // A collection serves one object at a time; Detach must be called before it is
            // attached elsewhere.
            if (_associatedObject != null)
            {
                throw new InvalidOperationException("Collection is already attached to a object.");
            }

            _associatedObject = dependencyObject;

            OnAttached();
        }

        /// <summary>
        /// Method called when the AdornerCollection is detatched from the dependency object.
        /// </summary>
        public void Detach()
        {
            if (_associatedObject != null)
            {
                OnDetaching();

                // Cleared only after OnDetaching, because DetachAdorners needs AssociatedObject to
                // still be set.
                _associatedObject = null;
            }
        }

        #endregion
    }
}

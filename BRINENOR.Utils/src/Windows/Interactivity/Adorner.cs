using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using BRINENOR.Utils.Windows.Interactivity;
using System.Diagnostics.Contracts;

namespace BRINENOR.Utils.Windows.Interactivity
{
    /// <summary>
    /// Represents a behavior attached to a <see cref="FrameworkElement"/>.
    /// </summary>
    public abstract class Adorner : Control, IAttachedObject
    {
        #region Members

        /// <summary>
        /// Set while this adorner collapses itself because an exclusive sibling is visible, so the
        /// handler does not react to its own change.
        /// </summary>
        private bool _ignoreVisibilityUpdates;
        private readonly VisibilityListener _visibilityListener;

        #endregion
        #region Events

        /// <summary>
        /// Occurs when the adorner is invalidated.
        /// </summary>
        public event EventHandler Invalidated;

        /// <summary>
        /// Raises the <see cref="Invalidated"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnInvalidated(EventArgs e)
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null invocation.
            EventHandler handler = Invalidated;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when the visibility of the adorner changes.
        /// </summary>
        public event EventHandler VisibilityChanged;

        /// <summary>
        /// Raises the <see cref="VisibilityChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnVisibilityChanged(EventArgs e)
        {
            EventHandler handler = VisibilityChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Not set in this file; other code in the assembly keeps the host, last transform and last
        /// size here for layout.
        /// </summary>
        internal ContentControl Container { get; set; }

        internal Matrix PreviousMatrix { get; set; }

        internal Size PreviousSize { get; set; }

        /// <summary>
        /// Gets the object to which an <see cref="Adorner"/> is attached.
        /// </summary>
        public DependencyObject AssociatedObject
        {
            get
            {
                if (_associatedObject == null)
                {
                    // Reading this before Attach or after Detach throws rather than returning
                    // null.
                    throw new InvalidOperationException("Associated Object can only be used when the adorner is attached.");
                }

                return _associatedObject;
            }
        }
        private DependencyObject _associatedObject;

        /// <summary>
        /// Gets the <see cref="Type"/> to which the <see cref="Adorner"/> can attach to.
        /// </summary>
        public Type AssociatedType
        {
            get
            {
                return _associatedType;
            }
        }
        private readonly Type _associatedType;

        /// <summary>
        /// Indicates whether this <see cref="Adorner"/> is exclusive and no other overlay should be displayed. Default is <c>False</c>.
        /// </summary>
        /// <remarks>This dependency property supports binding.</remarks>
        public bool IsExclusive
        {
            get { return (bool)GetValue(IsExclusiveProperty); }
            set { SetValue(IsExclusiveProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsExclusive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExclusiveProperty = DependencyProperty.Register("IsExclusive", typeof(bool), typeof(Adorner), new PropertyMetadata(false));

        /// <summary>
        /// Indicates whether this <see cref="Adorner"/> should adapt its size to the transformations of underlying elements.
        /// </summary>
        /// <remarks>This dependency property supports binding.</remarks>
        public bool IsAdaptingTransformation
        {
            get { return (bool)GetValue(IsAdaptingTransformationProperty); }
            set { SetValue(IsAdaptingTransformationProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsAdaptingTransformation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAdaptingTransformationProperty = DependencyProperty.Register("IsAdaptingTransformation", typeof(bool), typeof(Adorner), new PropertyMetadata(true));

        /// <summary>
        /// indicates whether this <see cref="Adorner"/> should adapt its orientation to the transformations of underlying elements.
        /// </summary>
        /// <remarks>This dependency property supports binding.</remarks>
        public bool IsAdaptingOrientation
        {
            get { return (bool)GetValue(IsAdaptingOrientationProperty); }
            set { SetValue(IsAdaptingOrientationProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsAdaptingOrientation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAdaptingOrientationProperty = DependencyProperty.Register("IsAdaptingOrientation", typeof(bool), typeof(Adorner), new PropertyMetadata(true));

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="Adorner"/> instance.
        /// </summary>
        /// <param name="associatedType">The type of object the adorner can attach to.</param>
        protected Adorner(Type associatedType)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(associatedType != null, "Associated type cannot be null.");

            // Setup
            _visibilityListener = new VisibilityListener(this);
            // Visibility changes are only acted on while attached; the handler ignores them when
            // no object is associated.
            _visibilityListener.VisibilityChanged += visibilityListener_VisibilityChanged;
            _associatedType = associatedType;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Attaches the adorner to the specified <see cref="DependencyObject"/>.
        /// </summary>
        /// <param name="dependencyObject">The dependency object to attach to.</param>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                throw new ArgumentNullException("dependencyObject");
            }

            // An adorner hosts exactly one object; call Detach before attaching it elsewhere.
            if (_associatedObject != null)
            {
                throw new InvalidOperationException("Cannot host adorner multiple times.");
            }

            // The runtime type must derive from or equal the type given to the constructor, for
            // example a Button passes when FrameworkElement was given.
            if (!_associatedType.IsAssignableFrom(dependencyObject.GetType()))
            {
                throw new InvalidOperationException("Adorner cannot be assigned to this dependency object.");
            }

            // Set before OnAttached so overrides can read AssociatedObject, and before the type
            // check passes nothing is stored.
            _associatedObject = dependencyObject;

            FrameworkElement frameworkElement = dependencyObject as FrameworkElement;
            if (frameworkElement != null)
            {
                // Every layout pass of the host raises Invalidated, so handlers of that event run
                // often and should stay cheap.
                frameworkElement.LayoutUpdated += frameworkElement_LayoutUpdated;
            }

            OnAttached();
        }

        /// <summary>
        /// Detaches this instance from its associated <see cref="DependencyObject"/>, if there is one.
        /// </summary>
        public void Detach()
        {
            if (_associatedObject != null)
            { 
                FrameworkElement frameworkElement = _associatedObject as FrameworkElement;
                if (frameworkElement != null)
                {
                    // Unsubscribed before OnDetaching so no layout invalidation reaches an adorner
                    // that is tearing down.
                    frameworkElement.LayoutUpdated -= frameworkElement_LayoutUpdated;
                }

                // AssociatedObject is still readable inside OnDetaching and becomes unavailable
                // only after it returns.
                OnDetaching();
                _associatedObject = null;
            }
        }

        private void frameworkElement_LayoutUpdated(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Invalidates the adorner.
        /// </summary>
        protected void Invalidate()
        {
            OnInvalidated(EventArgs.Empty);
        }

        /// <summary>
        /// Called when the <see cref="Adorner"/> is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called when the <see cref="Adorner"/> is getting detached.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
        
        /// <summary>
        /// A visible non-exclusive adorner is collapsed again whenever an exclusive adorner on the
        /// same object is visible, so exclusive ones win. When the host element is collapsed the
        /// adorner is treated as collapsed even if its own Visibility is Visible.
        /// </summary>
        private void visibilityListener_VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If the adorner is hosted...
            if (_associatedObject != null)
            {
                // If the visibility updates shouldn't be ignored...
                if (!_ignoreVisibilityUpdates)
                {
                    // Get all adorners
                    AdornerCollection adorners = Interactions.GetAdorners(AssociatedObject);

                    // If transparent adorners are allowed...
                    if (!IsExclusive && Visibility == Visibility.Visible)
                    {
                        // If there is another exclusive adorner...
                        if (adorners.Any(x => x.IsExclusive && x.Visibility == Visibility.Visible))
                        {
                            // Make sure this adorner doesn't raise visibility events
                            _ignoreVisibilityUpdates = true;

                            // Collapse it
                            Visibility = Visibility.Collapsed;

                            // Re-enable visibility update handling
                            _ignoreVisibilityUpdates = false;

                            // Abort
                            return;
                        }
                    }

                    // In idle state...
                    bool idle = false;

                    FrameworkElement associatedFrameworkElement = _associatedObject as FrameworkElement;
                    if (associatedFrameworkElement != null)
                    {
                        // If the associated object is collapsed
                        idle = associatedFrameworkElement.Visibility == Visibility.Collapsed;
                    }

                    // If collapsed...
                    if (Visibility == Visibility.Collapsed || idle)
                    {
                        // Hide it
                        OnCollapsed();
                    }
                    else
                    {
                        // Let it display
                        Invalidate();
                        // Invalidate runs first so listeners recompute layout before OnVisible
                        // overrides act on the shown state.
                        OnVisible();
                    }

                    // Raise event
                    OnVisibilityChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Called when the <see cref="Adorner"/> is visible.
        /// </summary>
        protected virtual void OnVisible()
        {
        }

        /// <summary>
        /// Called when the <see cref="Adorner"/> is collapsed.
        /// </summary>
        protected virtual void OnCollapsed()
        {
        }

        #endregion
    }
}

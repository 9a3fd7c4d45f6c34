using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interactivity;
using System.Windows.Controls;
using BRINENOR.Utils.Windows.Interactivity;
using System.Windows;
using System.Diagnostics.Contracts;

namespace BRINENOR.Utils.Windows.Interactivity
{
    /// <summary>
    /// Represents an <see cref="Adorner"/> that merges multiple sub-adorners.
    /// </summary>
    [TemplatePart(Name = ContainerPart, Type = typeof(Panel))]
    public abstract class CompositeAdorner : Adorner
    {
        #region Constants

        /// <summary>
        /// The name of the template part that hosts the sub-adorners.
        /// </summary>
        public const string ContainerPart = "Container";

        #endregion
        #region Members

        /// <summary>
        /// Guards OnVisible and OnCollapsed so that syncing this composite's visibility from a
        /// child does not push that state back onto all children.
        /// </summary>
        private bool _ignoreVisibilityChanges;
        private readonly List<Adorner> _adorners;

        #endregion

        /// <summary>
        /// Gets or sets whether this adorner controls visibility of underlying adorners.
        /// </summary>
        public bool IsManagingVisibility
        {
            get { return (bool)GetValue(IsManagingVisibilityProperty); }
            set { SetValue(IsManagingVisibilityProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsManagingVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsManagingVisibilityProperty = DependencyProperty.Register("IsManagingVisibility", typeof(bool), typeof(CompositeAdorner), new PropertyMetadata(true));

        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="CompositeAdorner"/> instance.
        /// </summary>
        /// <param name="associatedType">The type of object the adorner can attach to.</param>
        /// <param name="adorners">The adorners to use.</param>
        protected CompositeAdorner(Type associatedType, params Adorner[] adorners)
            : base(associatedType)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(associatedType != null, "Associated type cannot be null.");
            // The null check below is still kept, so with contracts not enforced a null array just
            // yields no sub-adorners.
            Contract.Requires<ArgumentNullException>(adorners != null, "Adorners cannot be null.");

            // Setup
            _adorners = new List<Adorner>();

            // Setup
            DefaultStyleKey = typeof(CompositeAdorner);

            // Copy
            if (adorners != null)
            {
                foreach (var adorner in adorners)
                {
                    if (adorner != null)
                    {
                        // Sub-adorners do not adapt to transformations themselves; the composite
                        // owns placement.
                        adorner.IsAdaptingTransformation = false;

                        adorner.VisibilityChanged += adorner_VisibilityChanged;
                        adorner.Invalidated += adorner_Invalidated;
                        // Null entries are dropped here, so the list never holds null even though
                        // later loops check again.
                        _adorners.Add(adorner);
                    }
                }
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Sub-adorners are shown only if the template has a Panel named Container; otherwise
            // they are attached but not in the visual tree.
            Panel container = GetTemplateChild(ContainerPart) as Panel;

            if ((container != null) && (container.Children != null))
            {
                foreach (Adorner adorner in _adorners)
                {
                    if (adorner != null)
                    {
                        container.Children.Add(adorner);
                    }
                }
            }

            base.OnApplyTemplate();
        }

        private void adorner_VisibilityChanged(object sender, EventArgs e)
        {
            if (IsManagingVisibility)
            {
                // Ignore visibility changes to own children
                _ignoreVisibilityChanges = true;

                // The composite is visible when at least one child is visible and collapsed when
                // none are, including when there are no children.
                if (_adorners.Any(x => x.Visibility == Visibility.Visible))
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                }

                // Re-enable visibility updates
                _ignoreVisibilityChanges = false;
            }
        }

        private void adorner_Invalidated(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Called when the <see cref="Adorner"/> is attached.
        /// </summary>
        protected override void OnAttached()
        {
            foreach (Adorner adorner in _adorners)
            {
                if (adorner != null)
                {
                    // Each child attaches to the same object as the composite, so a child that is
                    // already attached elsewhere makes Attach throw.
                    adorner.Attach(AssociatedObject);
                }
            }

            base.OnAttached();
        }

        /// <summary>
        /// Called when the <see cref="Adorner"/> is getting detached.
        /// </summary>
        protected override void OnDetaching()
        {
            foreach (Adorner adorner in _adorners)
            {
                if (adorner != null)
                {
                    adorner.Detach();
                }
            }

            base.OnDetaching();
        }

        /// <summary>
        /// Called when the <see cref="Adorner"/> is visible.
        /// </summary>
        protected override void OnVisible()
        {
            if (IsManagingVisibility && !_ignoreVisibilityChanges)
            {
                foreach (Adorner adorner in _adorners)
                {
                    if (adorner != null)
                    {
                        adorner.Visibility = Visibility.Visible;
                    }
                }
            }

            base.OnVisible();
        }

        /// <summary>
        /// Called when the <see cref="Adorner"/> is collapsed.
        /// </summary>
        protected override void OnCollapsed()
        {
            if (IsManagingVisibility && !_ignoreVisibilityChanges)
            {
                foreach (Adorner adorner in _adorners)
                {
                    if (adorner != null)
                    {
                        adorner.Visibility = Visibility.Collapsed;
                    }
                }
            }

            base.OnCollapsed();
        }

        /// <summary>
        /// Raises the <see cref="Adorner.Invalidated"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInvalidated(EventArgs e)
        {
            // Invalidation is suppressed while no child is visible, so a fully collapsed composite
            // raises no layout work.
            if (_adorners.Any(x => x.Visibility == Visibility.Visible))
            {
                base.OnInvalidated(e);
            }
        }

        #endregion
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Utils.Windows.Interactivity;
using BRINENOR.Shapes.Common;
using BRINENOR.Utils.Mathematics;

namespace BRINENOR.Shapes.Common.Interactivity
{
	/// <summary>
	/// Adorner around a shape.
	/// </summary>
	public abstract class ShapeBaseAdorner<T> : Adorner<T> where T : ShapeBase
	{
		#region Fields

		/// <summary>
		/// Set only through ActivateDefaultBehavior and read in OnAttached, so it must be set
		/// before the adorner is attached, typically from a derived constructor.
		/// </summary>
		private bool _isDefaultActivationEnabled;
		private MouseThumb _mouseThumb;

		#endregion

		#region Thumbs

		/// <summary>
		/// Gets the move thumb.
		/// </summary>
		/// <value>The thumb.</value>
		protected MouseThumb MouseThumb
		{
			get
			{
				// Created lazily on first access and reused for the adorner's lifetime.
				if (_mouseThumb == null)
					_mouseThumb = new MouseThumb();
				return _mouseThumb;
			}
		}

		#endregion

		#region Common

		/// <summary>
		/// Gets the diagram.
		/// </summary>
		/// <value>The diagram.</value>
		protected IDiagram Diagram
		{
			get
			{
				// Throws rather than returning null, so every caller of Diagram or StateTracker
				// needs the shape to belong to a diagram already.
				var diagram = AssociatedObject.Diagram;
				if (diagram == null)
					throw new InvalidOperationException("The adorner can only be used when the shape has a valid diagram reference.");
				return diagram;
			}
		}

		/// <summary>
		/// Gets the state tracker.
		/// </summary>
		/// <value>The state tracker.</value>
		protected IStateTracker StateTracker
		{
			get { return Diagram.StateTracker; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeBaseAdorner&lt;T&gt;"/> class.
		/// </summary>
		protected ShapeBaseAdorner()
		{
			// Starts hidden. Unless default behavior is activated, nothing in this class ever
			// makes it visible.
			Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Activates the default behaviors.
		/// </summary>
		protected void ActivateDefaultBehavior()
		{
			_isDefaultActivationEnabled = true;
		}

		/// <summary>
		/// Called when this behavior is attached to an AssociatedObject.
		/// </summary>
		protected override void OnAttached()
		{
			// Handlers are hooked only when default behavior was activated. OnDetaching unhooks
			// them regardless, and removing a handler that was never added is harmless.
			if (_isDefaultActivationEnabled)
			{
				AssociatedObject.IsEditableChanged += AssociatedObject_IsEditableChanged;
				AssociatedObject.IsEnabledChanged += AssociatedObject_IsEnabledChanged;
				AssociatedObject.Selected += AssociatedObject_Selected;
				AssociatedObject.Unselected += AssociatedObject_Unselected;

				// Applies the current state at once, because a shape that is already selected
				// raises no Selected event afterwards.
				ChangeVisibility();
				// Must be called here in order to avoid a problem with the layout
				if (Visibility == Visibility.Visible)
					UpdateLayout();
			}

			base.OnAttached();
		}

		/// <summary>
		/// Called when the behavior is getting detached from its AssociatedObject, but before it has actually occurred.
		/// </summary>
		protected override void OnDetaching()
		{
			AssociatedObject.IsEditableChanged -= AssociatedObject_IsEditableChanged;
			AssociatedObject.IsEnabledChanged -= AssociatedObject_IsEnabledChanged;
			AssociatedObject.Selected -= AssociatedObject_Selected;
			AssociatedObject.Unselected -= AssociatedObject_Unselected;

			base.OnDetaching();
		}

		private void AssociatedObject_Selected(object sender, EventArgs e)
		{
			ChangeVisibility();
		}

		private void AssociatedObject_Unselected(object sender, EventArgs e)
		{
			ChangeVisibility();
		}

		private void AssociatedObject_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			ChangeVisibility();
		}

		private void AssociatedObject_IsEditableChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			ChangeVisibility();
		}

		private void ChangeVisibility()
		{
			// All three flags must be true for the adorner to show. A null nullable value compares
			// unequal to true and therefore hides it.
			if (AssociatedObject.IsSelected == true &&
				AssociatedObject.IsEnabled == true &&
				AssociatedObject.IsEditable == true)
				Visibility = Visibility.Visible;
			else
				Visibility = Visibility.Collapsed;
		}

		#endregion
	}	
}

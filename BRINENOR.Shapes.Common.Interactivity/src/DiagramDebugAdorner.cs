using System.Collections.ObjectModel;
using BRINENOR.Utils.Windows;
using BRINENOR.Utils.Windows.Interactivity;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Input;

namespace BRINENOR.Shapes.Common.Interactivity {
	/// <summary>
	/// Represents a diagram debug adorner, that shows debugging information for a <see cref="Diagram"/>.
	/// </summary>
	public sealed class DiagramDebugAdorner : Adorner<Diagram> {


		#region Fields

		private FrameworkElement _targetRootElement;
		private readonly ObservableCollection<string> _actionLog = new ObservableCollection<string>();
		private ReadOnlyObservableCollection<string> _actionLogCollection;

		#endregion


		#region Dependency Properties

		/// <summary>
		/// Holds the ActivateKey dependency property.
		/// </summary>
		public static readonly DependencyProperty ActivateKeyProperty = DependencyProperty.Register("ActivateKey", typeof(Key), typeof(DiagramDebugAdorner), new PropertyMetadata(Key.F12));

		/// <summary>
		/// Gets or sets the key used to activate this adorner.
		/// </summary>
		public Key ActivateKey {
			[ContractVerification(false)]
			get { return (Key)GetValue(ActivateKeyProperty); }
			set { SetValue(ActivateKeyProperty, value); }
		}

		#endregion


		#region Information

		/// <summary>
		/// Gets a read-only collection of the user actions logged by this adorner.
		/// </summary>
		public ReadOnlyObservableCollection<string> ActionLog {
			get {
				// The read-only wrapper is created lazily and reused, so every caller observes the
				// same live log.
				if (this._actionLogCollection == null) {
					this._actionLogCollection = new ReadOnlyObservableCollection<string>(this._actionLog);
				}
				return this._actionLogCollection;
			}
		}

		#endregion


		#region Initialization

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagramDebugAdorner"/> class.
		/// </summary>
		public DiagramDebugAdorner() {
			this.DefaultStyleKey = typeof(DiagramDebugAdorner);
		}

		/// <summary>
		/// Called after the adorner is attached to an AssociatedObject.
		/// </summary>
		protected override void OnAttached() {
			this.AssociatedObject.StateTracker.ChangesCommitted += this.StateTracker_ChangesCommitted;

			// Key presses are caught at the visual root, so the toggle works wherever focus is,
			// not only over the diagram. This assumes the adorner is already in the visual tree
			// when it is attached.
			this._targetRootElement = VisualTree.GetRoot(this);
			this._targetRootElement.KeyUp += this.rootElement_KeyUp;

			// Default visibility is hidden
			this.Visibility = Visibility.Collapsed;

			base.OnAttached();
		}

		/// <summary>
		/// Called when the adorner is detached from its AssociatedObject.
		/// </summary>
		protected override void OnDetaching() {
			this.AssociatedObject.StateTracker.ChangesCommitted -= this.StateTracker_ChangesCommitted;

			// The root is set only in OnAttached, so it is null if the adorner is detached without
			// having been attached.
			if (this._targetRootElement != null) {
				this._targetRootElement.KeyUp -= this.rootElement_KeyUp;
			}

			base.OnDetaching();
		}

		#endregion


		#region Activation

		private void rootElement_KeyUp(object sender, KeyEventArgs e) {
			// The toggle is ignored while either the adorner or the diagram is disabled, and each
			// key release flips visibility once.
			if (this.IsEnabled && this.AssociatedObject.IsEnabled) {
				if (e.Key == this.ActivateKey) {
					if (this.Visibility == Visibility.Visible) {
						this.Visibility = Visibility.Collapsed;
					}
					else {
						this.Visibility = Visibility.Visible;
					}
				}
			}
		}

		#endregion


		#region Logging

		private void StateTracker_ChangesCommitted(object sender, ChangesCommittedEventArgs e) {
			// One description is recorded per committed change set; entries are never removed.
			this._actionLog.Add(e.State.Description);
		}
		#endregion


	}
}

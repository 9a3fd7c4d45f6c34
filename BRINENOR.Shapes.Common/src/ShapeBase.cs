using System;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BRINENOR.Utils;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common
{
	/// <summary>
	/// Defines a base implementation of the IShape interface.
	/// </summary>
	[TemplateVisualState(Name = SelectedState, GroupName = "SelectionStates")]
	[TemplateVisualState(Name = UnselectedState, GroupName = "SelectionStates")]
	public abstract class ShapeBase : ContentControl, IShape, ICloneable<IShape>, ISelectable
	{
		#region Fields (11) 

		public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
			"IsEditable",
			typeof(bool),
			typeof(ShapeBase),
			new PropertyMetadata(true, OnIsEditableChanged));

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text",
			typeof(string),
			typeof(ShapeBase),
			new PropertyMetadata(null, OnTextChanged));

		public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(
			"TextWrapping",
			typeof(TextWrapping),
			typeof(ShapeBase),
			new PropertyMetadata(TextWrapping.Wrap, null));

		public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
			"TextAlignment",
			typeof(TextAlignment),
			typeof(ShapeBase),
			new PropertyMetadata(TextAlignment.Center));

		public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register(
			"TextDecorations",
			typeof(TextDecorationCollection),
			typeof(ShapeBase),
			new PropertyMetadata(null));

		public static readonly DependencyProperty BorderDashArrayProperty = DependencyProperty.Register(
			"BorderDashArray",
			typeof(DoubleCollection),
			typeof(ShapeBase),
			null);

		public static readonly DependencyProperty OrderIndexProperty = DependencyProperty.Register(
			"OrderIndex",
			typeof(int),
			typeof(ShapeBase),
			new PropertyMetadata(OnOrderIndexChanged));

		public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.Register(
			"IsSelectable",
			typeof(bool),
			typeof(ShapeBase),
			new PropertyMetadata(true));

		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
			"IsSelected",
			typeof(bool),
			typeof(ShapeBase),
			new PropertyMetadata(false, OnIsSelectedChanged));

		public const string SelectedState = "Selected";
		public const string UnselectedState = "Unselected";

		private readonly VisibilityListener _visibilityListener;
		private readonly AppearanceListener _appearanceListener;
		/// <summary>
		/// Together with _isFirstClicked, this marks the start of a possible double click; the
		/// field's starting value only matters once a first click has been recorded.
		/// </summary>
		private DateTime _lastClickTime = DateTime.Now;
		private Point _lastClickPosition;
		private bool _isFirstClicked;
		
		#endregion Fields 

		#region Properties (26) 

		public abstract Rect Bounds { get; }

		/// <summary>
		/// Gets and sets the double click time span constant.
		/// </summary>	
		public static TimeSpan DoubleClickTimeSpan { get; set; }

		/// <summary>
		/// Gets or sets identifier of the shape.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Gets the <see cref="IDiagram"/> that contains this shape.
		/// </summary>
		public IDiagram Diagram { get; set; }

		/// <summary>
		/// Gets a value indicating if this shpe is loaded.
		/// </summary>
		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Gets a value indicating if the shape can be edited or not. This is a dependency property.
		/// </summary>
		/// <remarks>Return true by default.</remarks>
		public bool IsEditable
		{
			[ContractVerification(false)]
			get { return (bool)GetValue(IsEditableProperty); }
			set { SetValue(IsEditableProperty, value); }
		}
		private static void OnIsEditableChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var shape = o as ShapeBase;

			if (shape != null)
			{
				shape.OnIsEditableChanged(e);
			}
		}
		
		/// <summary>
		/// Gets or sets the text associated with the shape. This is a dependency property.
		/// </summary>
		/// <remarks>Returns null by default.</remarks>
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		private static void OnTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var shape = o as ShapeBase;

			if (shape != null)
			{
				shape.OnTextChanged(e);
			}
		}
		private void OnTextChanged(DependencyPropertyChangedEventArgs e)
		{
			// Only the old text is passed on; the new value is available from Text.
			OnTextChanged(new ValueChangedEventArgs<IShape, string>(this, e.OldValue.To<string>()));
		}
		
		/// <summary>
		/// Gets or sets the <see cref="System.Windows.TextWrapping"/> property. This is a dependency property.
		/// </summary>
		/// <remarks>Return TextWrapping.Wrap by default.</remarks>
		public TextWrapping TextWrapping
		{
			[ContractVerification(false)]
			get { return (TextWrapping)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="System.Windows.TextAlignment"/> property. This is a dependency property. The default value is Center.
		/// </summary>
		public TextAlignment TextAlignment
		{
			[ContractVerification(false)]
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the <see cref="System.Windows.TextDecorationCollection"/> used on the text.
		/// This is a dependency property. The default value is null.
		/// </summary>
		public TextDecorationCollection TextDecorations
		{
			get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
			set { SetValue(TextDecorationsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the dash array used to render shape border.
		/// </summary>
		public DoubleCollection BorderDashArray
		{
			get { return (DoubleCollection)GetValue(BorderDashArrayProperty); }
			set { SetValue(BorderDashArrayProperty, value); }
		}

		/// <summary>
		/// Gets or sets the order of this shape in drawing process, i.e. in relation to other shapes.
		/// </summary>
		public int OrderIndex
		{
			[ContractVerification(false)]
			get { return (int)GetValue(OrderIndexProperty); }
			set { SetValue(OrderIndexProperty, value); }
		}
		private static void OnOrderIndexChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var shape = o as ShapeBase;

			if (shape != null)
			{
				shape.OnOrderIndexChanged(e);
			}
		}
		private void OnOrderIndexChanged(DependencyPropertyChangedEventArgs e)
		{
			// Mirrors OrderIndex into Canvas.ZIndex so the order takes effect when the shape sits
			// on a Canvas. OrderIndex has no explicit default, so it starts at 0 and this callback
			// does not run until the value is changed.
			SetValue(Canvas.ZIndexProperty, OrderIndex);
			OnOrderingChanged(new ValueChangedEventArgs<IShape, int>(this, e.OldValue.To<int>()));
		}
		
		/// <summary>
		/// Gets or sets a value indicating if this shape can be selected.
		/// </summary>
		public bool IsSelectable
		{
			[ContractVerification(false)]
			get { return (bool)GetValue(IsSelectableProperty); }
			set { SetValue(IsSelectableProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating if this shape is selected.
		/// </summary>
		public bool IsSelected
		{
			[ContractVerification(false)]
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}
		private static void OnIsSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var shape = o as ShapeBase;

			if (shape != null)
			{
				shape.OnIsSelectedChanged();
			}
		}
		private void OnIsSelectedChanged()
		{
			if (IsSelected)
			{
				// Selecting a shape that cannot be selected throws after the value has already
				// been stored, so IsSelected reads true even though the exception was raised.
				if (!IsSelectable)
				{
					throw new InvalidOperationException("Shape cannot be selected.");
				}

				// The visual state changes before the Selected event, so handlers see the shape
				// already in its selected look. Focus comes last and is requested on every
				// selection.
				VisualStateManager.GoToState(this, SelectedState, true);
				OnSelected(EventArgs.Empty);
				Focus();
			}
			else
			{
				VisualStateManager.GoToState(this, UnselectedState, true);
				OnUnselected(EventArgs.Empty);
			}
		}
		
		#endregion Properties 

		#region Events (21) 

		/// <summary>
		/// Occurs when <see cref="IsEditable"/> property changes.
		/// </summary>
		public event DependencyPropertyChangedEventHandler IsEditableChanged;
		/// <summary>
		/// A virtual method that informs a derived class when the value of the <see cref="IsEditable"/> property changes.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnIsEditableChanged(DependencyPropertyChangedEventArgs e)
		{
			var handler = IsEditableChanged;

			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs when <see cref="Text"/> property changes.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<IShape, string>> TextChanged;
		/// <summary>
		/// A virtual method that informs a derived class when the value of the <see cref="Text"/> property changes.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnTextChanged(ValueChangedEventArgs<IShape, string> e)
		{
			var handler = TextChanged;

			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs when the ordering of the shape changes (through the call to the
		/// <see cref="IShape.Reorder"/> method).
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<IShape, int>> Reordered;
		/// <summary>
		/// A virtual method that informs a derived class when the ordering of this <see cref="IShape"/> is changed.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnOrderingChanged(ValueChangedEventArgs<IShape, int> e)
		{
			var handler = Reordered;

			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs when the <see cref="FrameworkElement.Visibility"/> (of this <see cref="IShape"/>) changes.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<IShape, Visibility>> VisibilityChanged;
		/// <summary>
		/// A virtual method that informs a derived class when the <see cref="FrameworkElement.Visibility"/> of this <see cref="IShape"/> changes.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnVisibilityChanged(ValueChangedEventArgs<IShape, Visibility> e)
		{
			var handler = VisibilityChanged;

			if (handler != null)
			{
				handler(this, e);
			}
		}
		
		/// <summary>
		/// Occurs when mouse's left button is double clicked on this shape.
		/// </summary>
		public event EventHandler<MouseButtonEventArgs> DoubleClick;

		protected virtual void OnDoubleClick(MouseButtonEventArgs e)
		{
			var handler = DoubleClick;

			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs after this <see cref="IShape"/> has been selected.
		/// </summary>
		public event EventHandler Selected;
		/// <summary>
		/// A virtual method that informs a derived class when this <see cref="IShape"/> was selected.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnSelected(EventArgs e)
		{
			var handler = Selected;

			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs after this <see cref="IShape"/> has been unselected.
		/// </summary>
		public event EventHandler Unselected;
		/// <summary>
		/// A virtual method that informs a derived class when this <see cref="IShape"/> was unselected.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnUnselected(EventArgs e)
		{
			var handler = Unselected;

			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs when shape's appearance changes.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<IShape, Appearance>> AppearanceChanged;
		/// <summary>
		/// A virtual method that informs a derived class when this <see cref="IShape"/>'s appearance changes.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnAppearanceChanged(ValueChangedEventArgs<IShape, Appearance> e)
		{
			var handler = AppearanceChanged;

			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs when this <see cref="IShape"/> is dropped onto the diagram.
		/// </summary>
		public event EventHandler Dropped;
		/// <summary>
		/// A virtual method that informs a derived class when this <see cref="IShape"/> is dropped on the diagram.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnDropped(EventArgs e)
		{
			var handler = Dropped;

			if (handler != null)
			{
				handler(this, e);
			}
		}
		 
		#endregion Events 

		#region Constructors (2) 

		static ShapeBase()
		{
			// The default double-click window is 300 ms. Changing this static value affects every
			// shape.
			DoubleClickTimeSpan = TimeSpan.FromMilliseconds(300);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeBase"/> class.
		/// </summary>
		protected ShapeBase()
		{
			// Every instance gets a fresh Id, including clones, which do not copy Id.
			Id = Guid.NewGuid();

			Loaded += ShapeBase_Loaded;
			Unloaded += ShapeBase_Unloaded;
			
			// Both listeners are created once per shape and hold this instance. Their events are
			// turned into this class's Appearance and Visibility change events.
			_appearanceListener = new AppearanceListener(this);
			_appearanceListener.AppearanceChanged += (sender, e) => OnAppearanceChanged(e);

			_visibilityListener = new VisibilityListener(this);
			// The event arguments carry the old visibility only. The new value can be read from
			// the shape itself.
			_visibilityListener.VisibilityChanged += (sender, e) => OnVisibilityChanged(new ValueChangedEventArgs<IShape, Visibility>(this, e.OldValue.To<Visibility>()));
		}

		#endregion Constructors 

		#region Methods (12) 

		// Public Methods (6) 
		/// <summary>
		/// Builds the control's visual tree when a new template is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// A template applied after IsSelected was set would otherwise start in its default
			// state. This call brings it in line with the current value.
			if (IsSelected)
			{
				VisualStateManager.GoToState(this, SelectedState, true);
			}
			else
			{
				VisualStateManager.GoToState(this, UnselectedState, true);
			}

			base.OnApplyTemplate();
		}

		/// <summary>
		/// Notify this instance that it has been dropped on <see cref="IDiagram"/> surface.
		/// </summary>
		public void NotifyDropped()
		{
			// Drop notifications are ignored while the shape is disabled.
			if (IsEnabled)
			{
				OnDropped(EventArgs.Empty);
			}
		}
		 
		public abstract void Move(Point position);
		public abstract void MoveBy(Point offset);
		public abstract void Rotate(double offset);
		public virtual IShape Clone()
		{
			// Activator.CreateInstance needs a public parameterless constructor on the concrete
			// type; a derived shape without one throws here instead of reaching the null check
			// below.
			var shape = (ShapeBase)Activator.CreateInstance(GetType());
			// This applies the template of the source shape, not of the new copy.
			ApplyTemplate();

			if (shape != null)
			{
				shape.Background = Background;
				shape.BorderBrush = BorderBrush;
				shape.BorderThickness = BorderThickness;
				shape.FontFamily = FontFamily;
				shape.FontSize = FontSize;
				shape.FontStretch = FontStretch;
				shape.FontStyle = FontStyle;
				shape.FontWeight = FontWeight;
				shape.Foreground = Foreground;
				shape.Height = Height;
				shape.Width = Width;
				shape.IsEnabled = IsEnabled;
				// Setting IsSelected to true on the copy runs the selection handler, which throws
				// when IsSelectable is still true by default but only if the copy is not
				// selectable. IsSelectable is copied on the next line, so a source that is
				// selected is always selectable and the copy keeps its default of true at this
				// point.
				shape.IsSelected = IsSelected;
				shape.IsSelectable = IsSelectable;
				shape.OrderIndex = OrderIndex;
				shape.Text = Text;
				shape.TextAlignment = TextAlignment;
				shape.TextDecorations = TextDecorations;
				shape.TextWrapping = TextWrapping;

				if (BorderDashArray != null)
				{
					// The dash collection is cloned so that editing the copy's dashes does not
					// change the source's border. TextDecorations above is assigned by reference.
					shape.BorderDashArray = BorderDashArray.Clone();
				}
				
				// Derived classes copy their own settings here, after the base values are in
				// place, so they can read or override them.
				shape.CopyPropertiesFrom(this);
			}
			
			if (shape == null)
			{
				throw new InvalidOperationException("Internal error, shape could not be created.");
			}

			return shape;
		}

		// Protected Methods (4) 
		
		/// <summary>
		/// Provides a handler for the Loaded event.
		/// </summary>
		protected virtual void OnLoaded()
		{}

		/// <summary>
		/// Provides a handler for the Unloaded event.
		/// </summary>
		protected virtual void OnUnloaded()
		{}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			var now = DateTime.Now;
			TimeSpan timeSinceLastClick = now - _lastClickTime;

			// A click starts a new pair when the previous click is older than DoubleClickTimeSpan
			// or when no first click is pending. With the default 300 ms, clicks at 0 ms and 250
			// ms form a double click; clicks at 0 ms and 350 ms do not, and the second one becomes
			// the new first click.
			if (timeSinceLastClick > DoubleClickTimeSpan || !_isFirstClicked)
			{
				_lastClickPosition = e.GetPosition(this);
				_lastClickTime = now;
				_isFirstClicked = true;
			}
			else
			{
				var clickPosition = e.GetPosition(this);

				// Both clicks must land within 4 units of each other on each axis, measured
				// relative to this shape. For example, (10, 10) and (13, 12) count as a double
				// click, but (10, 10) and (14, 10) do not.
				if (Math.Abs(_lastClickPosition.X - clickPosition.X) < 4
					&& Math.Abs(_lastClickPosition.Y - clickPosition.Y) < 4)
				{
					// The event is marked handled before the handlers are raised, so DoubleClick
					// handlers can clear the flag again.
					e.Handled = true;
					OnDoubleClick(e);
				}

				// The pending first click is cleared even when the position check fails, so a
				// third quick click starts a new pair and does not pair with the second.
				_isFirstClicked = false;
			}
			
			// The base handler always runs, for single clicks and double clicks alike.
			base.OnMouseLeftButtonDown(e);
		}

		// Private Methods (2) 
	
		private void ShapeBase_Loaded(object sender, RoutedEventArgs e)
		{
			// IsLoaded is set before OnLoaded runs, so overrides observe the new state. The same
			// order applies on unload.
			IsLoaded = true;
			OnLoaded();
		}
		
		private void ShapeBase_Unloaded(object sender, RoutedEventArgs e)
		{
			IsLoaded = false;
			OnUnloaded();
		}

		#endregion Methods 

		#region Explicit IShape implementation (10) 

		Brush IShape.Background
		{
			get
			{
				return Background;
			}
			set
			{
				Background = value;
			}
		}

		Brush IShape.BorderBrush
		{
			get
			{
				return BorderBrush;
			}
			set
			{
				BorderBrush = value;
			}
		}

		Thickness IShape.BorderThickness
		{
			get
			{
				return BorderThickness;
			}
			set
			{
				BorderThickness = value;
			}
		}

		event DependencyPropertyChangedEventHandler IShape.IsEnabledChanged
		{
			add
			{
				IsEnabledChanged += value;
			}
			remove
			{
				IsEnabledChanged -= value;
			}
		}

		event RoutedEventHandler IShape.Loaded
		{
			add
			{
				Loaded += value;
			}
			remove
			{
				Loaded -= value;
			}
		}

		event RoutedEventHandler IShape.Unloaded
		{
			add
			{
				Unloaded += value;
			}
			remove
			{
				Unloaded -= value;
			}
		}

		Brush IShape.Foreground
		{
			get
			{
				return Foreground;
			}
			set
			{
				Foreground = value;
			}
		}

		FontFamily IShape.FontFamily
		{
			get
			{
				return FontFamily;
			}
			set
			{
				FontFamily = value;
			}
		}

		double IShape.FontSize
		{
			get
			{
				return FontSize;
			}
			set
			{
				FontSize = value;
			}
		}

		FontStretch IShape.FontStretch
		{
			get
			{
				return FontStretch;
			}
			set
			{
				FontStretch = value;
			}
		}

		FontStyle IShape.FontStyle
		{
			get
			{
				return FontStyle;
			}
			set
			{
				FontStyle = value;
			}
		}

		FontWeight IShape.FontWeight
		{
			get
			{
				return FontWeight;
			}
			set
			{
				FontWeight = value;
			}
		}

		bool IShape.IsEnabled
		{
			get
			{
				return IsEnabled;
			}
			set
			{
				IsEnabled = value;
			}
		}

		Visibility IShape.Visibility
		{
			get
			{
				return Visibility;
			}
			set
			{
				Visibility = value;
			}
		}

		string IShape.Name
		{
			get
			{
				return Name;
			}
			set
			{
				Name = value;
			}
		}
		
		#endregion Explicit IShape implementation 
	}
}

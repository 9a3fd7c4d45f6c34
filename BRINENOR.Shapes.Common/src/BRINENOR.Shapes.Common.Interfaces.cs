using System;
using System.Windows;
using System.Windows.Media;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common
{
		#region INode
	/// <summary>
	/// Defines a common interface for every node that can be attached to a diagram.
	/// </summary>
	public interface INode : IShape, ICloneable<IShape>, ISelectable
	{
		#region Properties

		/// <summary>
		/// Gets the collection of connectors.
		/// </summary>
		/// <value>The connectors.</value>
		ConnectorCollection Connectors { get; }

		/// <summary>
		/// Retrieves the parent of the current node.
		/// </summary>
		/// <value>The parent.</value>
		INode ParentNode { get; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is connectable.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is connectable; otherwise, <c>false</c>.
		/// </value>
		bool IsConnectable { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is connectors template loaded.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is connectors template loaded; otherwise, <c>false</c>.
		/// </value>
		bool IsConnectorsLoaded { get; }

		/// <summary>
		/// Gets a value indicating whether this instance can be flipped.
		/// </summary>
		/// <value><c>true</c> if this instance can be flipped; otherwise, <c>false</c>.</value>
		bool CanFlip { get; }
		/// <summary>
		/// Gets a value indicating whether this instance can be resized.
		/// </summary>
		/// <value><c>true</c> if this instance can be resized; otherwise, <c>false</c>.</value>
		bool CanResize { get; }
		
		/// <summary>
		/// Gets or sets the absolute position of the current node.
		/// </summary>
		/// <value>The relative position to its parent</value>
		Point Position { get; set;}
		/// <summary>
		/// Gets or sets a value indicating whether is flipped at X axis.
		/// </summary>
		/// <value><c>true</c> if is flipped at the X axis; otherwise, <c>false</c>.</value>
		bool IsFlippedAtXAxis { get; set;}
		
		/// <summary>
		/// Gets or sets a value indicating whether is flipped at Y axis.
		/// </summary>
		/// <value><c>true</c> if is flipped at the Y axis; otherwise, <c>false</c>.</value>
		bool IsFlippedAtYAxis { get; set;}
		
		/// <summary>
		/// Gets or sets the rotation angle.
		/// </summary>
		/// <value>The rotation angle in degrees.</value>
		double Rotation { get; set;}

		/// <summary>
		/// Gets the actual width.
		/// </summary>
		/// <value>The width.</value>
		double ActualWidth { get;}

		/// <summary>
		/// Gets the actual height.
		/// </summary>
		/// <value>The height.</value>
		double ActualHeight { get;}
		
		/// <summary>
		/// Gets or sets the desired width.
		/// </summary>
		/// <value>The desired width.</value>
		double Width { get; set;}
		/// <summary>
		/// Gets or sets the desired height.
		/// </summary>
		/// <value>The desired height.</value>
		double Height { get; set;}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when connectors are loaded.
		/// </summary>
		event EventHandler ConnectorsLoaded;

		/// <summary>
		/// Occurs when node has been transformed.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<INode, Transformation>> Transformed; 

		#endregion
	}
	#endregion

	#region IShape
	/// <summary>
	/// Represents a common shape interface.
	/// </summary>
	public interface IShape : ICloneable<IShape>, ISelectable
	{
		#region Properties

		/// <summary>
		/// Retrieves the shape's current <see cref="Rect">bounds</see>.
		/// </summary>
		/// <value>The bounding rectangle.</value>
		Rect Bounds { get; }

		/// <summary>
		/// Gets or sets the index in the <tt>z-order</tt>.
		/// </summary>
		/// <value>The index to which this shape is rendered.</value>
		int OrderIndex { get; set;}

		/// <summary>
		/// Gets or sets the background.
		/// </summary>
		/// <value>The background.</value>
		Brush Background { get; set; }

		/// <summary>
		/// Gets or sets the border brush.
		/// </summary>
		/// <value>The border brush.</value>
		Brush BorderBrush { get; set; }

		/// <summary>
		/// Gets or sets the border thickness.
		/// </summary>
		/// <value>The border thickness.</value>
		Thickness BorderThickness { get; set; }

		/// <summary>
		/// Gets or sets the border dash array.
		/// </summary>
		/// <value>The border dash array.</value>
		DoubleCollection BorderDashArray { get; set; }

		/// <summary>
		/// Gets or sets the foreground.
		/// </summary>
		/// <value>The foreground.</value>
		Brush Foreground { get; set; }

		/// <summary>
		/// Gets or sets the font family.
		/// </summary>
		/// <value>The font family.</value>
		FontFamily FontFamily { get; set; }

		/// <summary>
		/// Gets or sets the size of the font.
		/// </summary>
		/// <value>The size of the font.</value>
		double FontSize { get; set; }

		/// <summary>
		/// Gets or sets the font stretch.
		/// </summary>
		/// <value>The font stretch.</value>
		FontStretch FontStretch { get; set; }

		/// <summary>
		/// Gets or sets the font style.
		/// </summary>
		/// <value>The font style.</value>
		FontStyle FontStyle { get; set; }

		/// <summary>
		/// Gets or sets the font weight.
		/// </summary>
		/// <value>The font weight.</value>
		FontWeight FontWeight { get; set; }

		/// <summary>
		/// Gets or sets a string value of text.
		/// </summary>
		/// <value>The text.</value>
		string Text { get; set; }

		/// <summary>
		/// Gets or sets the text alignment.
		/// </summary>
		/// <value>The text alignment.</value>
		TextAlignment TextAlignment { get; set; }

		/// <summary>
		/// Gets or sets the text wrapping.
		/// </summary>
		/// <value>The text wrapping.</value>
		TextWrapping TextWrapping { get; set; }

		/// <summary>
		/// Gets or sets the text decorations.
		/// </summary>
		/// <value>The text decorations.</value>
		TextDecorationCollection TextDecorations { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is enabled.
		/// </summary>
		/// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
		bool IsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is editable.
		/// </summary>
		/// <value><c>true</c> if this instance is editable; otherwise, <c>false</c>.</value>
		bool IsEditable { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is loaded.
		/// </summary>
		/// <value><c>true</c> if this instance is loaded; otherwise, <c>false</c>.</value>
		bool IsLoaded { get; }

		/// <summary>
		/// Gets or sets the visibility.
		/// </summary>
		/// <value>The visibility.</value>
		Visibility Visibility { get; set; }


		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		string Name { get; set; }

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		Guid Id { get; set;}

		/// <summary>
		/// Gets or sets the hosting diagram.
		/// </summary>
		/// <value>The hosting diagram.</value>
		IDiagram Diagram { get; set; }

		#endregion

		#region Events

		/// <summary>
		/// Occurs when <see cref="IsEnabled"/> has changed.
		/// </summary>
		event DependencyPropertyChangedEventHandler IsEnabledChanged;

		/// <summary>
		/// Occurs when <see cref="IsEditable"/> has changed.
		/// </summary>
		event DependencyPropertyChangedEventHandler IsEditableChanged;

		/// <summary>
		/// Occurs when this instance is loaded.
		/// </summary>
		event RoutedEventHandler Loaded;

		/// <summary>
		/// Occurs when this instance is unloaded.
		/// </summary>
		event RoutedEventHandler Unloaded;

		/// <summary>
		/// Occurs when a member of the shape's appearance was changed.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<IShape, Appearance>> AppearanceChanged;

		/// <summary>
		/// Occurs when the shape has be been loaded and reordered.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<IShape, int>> Reordered;

		/// <summary>
		/// Occurs when visibility has changed.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<IShape, Visibility>> VisibilityChanged;

		/// <summary>
		/// Occurs when text has been changed.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<IShape, string>> TextChanged;

		/// <summary>
		/// Occurs when a shape has been dropped on a diagram.
		/// </summary>
		event EventHandler Dropped;
		#endregion

		#region Methods

		/// <summary>
		/// Notifies <see cref="Dropped"/> event when a node has been dropped at a diagrams.
		/// </summary>
		void NotifyDropped();

		/// <summary>
		/// Moves this instance to the specified position.
		/// </summary>
		/// <param name="position">The position with relative coordinates.</param>
		void Move(Point position);

		/// <summary>
		/// Moves this instance by a specified offset.
		/// </summary>
		/// <param name="offset">The offsets with relative coordinates.</param>
		void MoveBy(Point offset);
		
		/// <summary>
		/// Rotates this instance by the specified offset.
		/// </summary>
		/// <param name="offset">The rotation offset.</param>
		void Rotate(double offset);
		#endregion
	}
	#endregion

	#region IStateAction

	/// <summary>
	/// Represents an tracked action that allows state change and state reset
	/// </summary>
	public interface IStateAction
	{
		/// <summary>
		/// Apply state change
		/// </summary>
		void Apply();
		/// <summary>
		/// Reset state to its initial value
		/// </summary>
		void ResetChanges();
	}
	#endregion

	#region IStateTracker

	/// <summary>
	///  Represents an object that tracks the state of an underlying element
	/// </summary>
	public interface IStateTracker
    {
		/// <summary>
		/// Occurs when changes have been committed;
		/// </summary>
		event EventHandler<ChangesCommittedEventArgs> ChangesCommitted;

    		/// <summary>
		/// Returns the number of nested transactions
		/// </summary>
		int TransactionLevel
		{
			// Read-only in the contract: the level changes only through StartTransaction and
			// CommitTransaction, so a caller can compare it before and after its own calls to
			// check that every start was matched by a commit.
			get;
		}

		/// <summary>
		/// Returns or sets whether state changes should be registered or not.
		/// </summary>
		bool IsEnabled
		{
			// Read this before registering actions, since the summary says changes are not meant
			// to be registered while it is false.
			get;
			// The setter lets callers switch registration off for a stretch of work and on again,
			// so restore the previous value afterwards rather than forcing it to true.
			set;
		}

    		/// <summary>
    		/// Clears internal transaction log.
    		/// </summary>
    	void ClearTransactionLog();

    		/// <summary>
    		/// Starts a new transaction
    		/// </summary>
    		/// <param name="description">A description of the state changes that occur within the transaction</param>
    	void StartTransaction(string description);

    		/// <summary>
    		/// Commits changes registered during current transaction
    		/// </summary>
    	void CommitTransaction();

		/// <summary>
		/// Registers a <see cref="IStateAction"/>
		/// </summary>
		/// <param name="action">The action.</param>
		void RegisterAction(IStateAction action);

		/// <summary>
		/// Registers a <see cref="IStateAction"/>
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="description">The description.</param>
		void RegisterAction(IStateAction action, string description);
	}
	#endregion

	#region SimpleTransformation
	/// <summary>
	/// Defines a set of default transformations used to rotate or flip the elements on a diagram.
	/// </summary>
	public enum SimpleTransformation
	{
		/// <summary>
		/// Rotates the elements 90 degrees to the left.
		/// </summary>
		RotateLeft,
		/// <summary>
		/// Rotates the elements 90 degrees to the right.
		/// </summary>
		RotateRight,
		/// <summary>
		/// Flips the elements at X axis.
		/// </summary>
		FlipX,
		/// <summary>
		/// Flips the elements at Y axis.
		/// </summary>
		FlipY
	}
	#endregion
}

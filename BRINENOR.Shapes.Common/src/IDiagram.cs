/*
 * Contract for a diagram holding shapes, nodes and connections, with selection, grouping, adding,
 * removing and a state tracker. Change events carry the affected object and its previous value
 * through ValueChangedEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using BRINENOR.Shapes.Common.Connections;

namespace BRINENOR.Shapes.Common
{    
    public interface IDiagram
    {
        #region Public properties

        /// <summary>
        /// Exposed as read-only collections, so changes go through AddShape, RemoveShape and the
        /// grouping methods.
        /// </summary>
        ReadOnlyCollection<IShape> Shapes { get; }
        ReadOnlyCollection<IShape> SelectedShapes { get; }
        ReadOnlyCollection<INode> Nodes { get; }
        ReadOnlyCollection<IConnection> Connections { get; }
        IStateTracker StateTracker { get; set; }
        double TransformationStep { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// T needs a public parameterless constructor so an implementation can create the group
        /// node itself; the Type overload covers a type known only at run time.
        /// </summary>
        ICompositeNode GroupSelectedShapes<T>()
            where T : ICompositeNode, new();

        ICompositeNode GroupShapes<T>(IEnumerable<IShape> shapes)
            where T : ICompositeNode, new();

        ICompositeNode GroupShapes(IEnumerable<IShape> shapes, Type compositeType);

        IEnumerable<IShape> UngroupSelectedShapes();

        IEnumerable<IShape> UngroupShape(ICompositeNode composition);

        void AddShape(IShape shape);

        void RemoveShape(IShape shape);

        void SelectAll();

        void UnselectAll();

        #endregion

        #region Public events

        event EventHandler<ShapesGroupingEventArgs> Ungrouped;

        event EventHandler<ShapesGroupingEventArgs> Grouped;

        event EventHandler<ShapeEventArgs> ShapeAdded;

        event EventHandler<ShapeEventArgs> ShapeRemoved;

        event EventHandler<ValueChangedEventArgs<IShape, Appearance>> ShapeAppearanceChanged;

        event EventHandler<ValueChangedEventArgs<IShape, int>> ShapeReordered;

        event EventHandler<ValueChangedEventArgs<INode, Transformation>> NodeTransformed;

        event EventHandler<ValueChangedEventArgs<IShape, string>> ShapeTextChanged;

        event EventHandler<ValueChangedEventArgs<IShape, Visibility>> ShapeVisibilityChanged;

        event EventHandler<ValueChangedEventArgs<IConnectionPoint, ConnectionPointState>> ConnectionRelinked;

        event EventHandler<ValueChangedEventArgs<IConnection, ConnectionState>> ConnectionStateChanged;

        /// <summary>
        /// Carries no data; the current selection is read from SelectedShapes.
        /// </summary>
        event EventHandler SelectionChanged;

        #endregion
    }
}

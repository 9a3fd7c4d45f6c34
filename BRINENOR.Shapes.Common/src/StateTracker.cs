/*
 * Records undoable changes made to a diagram's shapes and groups them into transactions. The
 * constructor subscribes to the diagram's change events. While a transaction is open and tracking
 * is enabled, value-change events keep only the first old value for each target in a keyed
 * collection, and add, remove, group and ungroup events register undo/redo delegate actions at
 * once. Transactions nest by counting a level: only the outermost StartTransaction creates a new
 * State, and only the commit that brings the level back to zero turns each stored old value into
 * property actions, reading current values through reflection. If that State ends up with actions,
 * the tracker relays its Applied and Reset events and raises ChangesCommitted.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Utils;

#endregion

namespace BRINENOR.Shapes.Common
{
    /// <summary>
    /// Implements a shape state tracker, which can detect changes of shapes.
    /// </summary>
    public class StateTracker : IStateTracker {
        #region Fields

        private const int DefaultHistoryLimit = 20;
        /// <summary>
        /// The State that registered actions go into. It is replaced only when an outermost
        /// transaction starts, so between transactions it still refers to the last committed State
        /// (or the initial "Empty" one), and RegisterAction calls made then add to that State.
        /// </summary>
        private State _currentState;
        private readonly Diagram _diagram;
        /// <summary>
        /// Holds one ShapeInfo per changed target object, keyed by the target itself. It is filled
        /// during a transaction and emptied at the end of the outermost commit.
        /// </summary>
        private readonly ShapeInfoCollection _shapeInfos;
        /// <summary>
        /// Composites that are currently grouped through tracked actions. The undo and redo
        /// closures of every group and ungroup action share this stack and the ungrouped stack
        /// below and move composites between them.
        /// </summary>
        private readonly Stack<ICompositeNode> _transactionalShapesGrouped;
        private readonly Stack<ICompositeNode> _transactionalShapesUngrouped;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the transaction level.
        /// </summary>
        /// <value>The transaction level.</value>
        public Int32 TransactionLevel {
            // Counts open StartTransaction calls. Nested starts raise it, and each commit lowers
            // it; VerifyTransactionStarted keeps it from going below zero.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether state tracking is enabled.
        /// </summary>
        /// <value><see langword="true"/> if state tracking is enabled; otherwise, <see langword="false"/>.</value>
        public Boolean IsEnabled {
            // When false, every diagram event handler ignores changes even inside a transaction.
            // RegisterAction still adds actions regardless of this flag.
            get;
            set;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the state tracker has been resetted.
        /// </summary>
        public event EventHandler Reset;

        /// <summary>
        /// Notifies that the state tracker has been resetted.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnResetted(EventArgs e) {
            // The delegate is copied to a local first, so a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation. The other raisers follow the
            // same pattern.
            var handler = Reset;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Occurs when a set of changes have been committed.
        /// </summary>
        public event EventHandler<ChangesCommittedEventArgs> ChangesCommitted;

        /// <summary>
        /// Raises the <see cref="E:ChangesCommitted"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnChangesCommitted(ChangesCommittedEventArgs e) {
            var handler = ChangesCommitted;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Occurs when a state has been resetted.
        /// </summary>
        public event EventHandler<StateEventArgs> StateReset;

        /// <summary>
        /// Raises the <see cref="E:StateReset"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnStateReset(StateEventArgs e) {
            var handler = StateReset;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Occurs when a state has been applied.
        /// </summary>
        public event EventHandler<StateEventArgs> StateApplied;

        /// <summary>
        /// Raises the <see cref="E:StateApplied"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnStateApplied(StateEventArgs e) {
            var handler = StateApplied;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StateTracker"/> class.
        /// </summary>
        /// <param name="diagram">The diagram associated with this state tracker.</param>
        public StateTracker(Diagram diagram) {
            Contract.Requires<ArgumentNullException>(diagram != null, "Diagram cannot be null.");

            // Starting with a non-null State lets RegisterAction and ClearTransactionLog work
            // before any transaction has been started.
            _currentState = new State("Empty");
            _shapeInfos = new ShapeInfoCollection();
            _transactionalShapesGrouped = new Stack<ICompositeNode>();
            _transactionalShapesUngrouped = new Stack<ICompositeNode>();
            IsEnabled = true;

            _diagram = diagram;
            // These subscriptions are how the tracker learns about changes. Nothing is recorded
            // for edits that bypass these diagram events.
            _diagram.CompositeNodeIsCollapsedChanged += diagram_CompositeNodeIsCollapsedChanged;
            _diagram.ConnectionRelinked += diagram_ConnectionRelinked;
            _diagram.ConnectionStateChanged += diagram_ConnectionStateChanged;
            _diagram.NodeTransformed += diagram_NodeTransformed;
            _diagram.ShapeAppearanceChanged += diagram_ShapeAppearanceChanged;
            _diagram.ShapeReordered += diagram_ShapeReordered;
            _diagram.ShapeTextChanged += diagram_ShapeTextChanged;
            _diagram.ShapeVisibilityChanged += diagram_ShapeVisibilityChanged;
            _diagram.ShapeAdded += diagram_ShapeAdded;
            _diagram.ShapeRemoved += diagram_ShapeRemoved;
            _diagram.Grouped += diagram_Grouped;
            _diagram.Ungrouped += diagram_Ungrouped;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Each diagram_ handler forwards to an On... method that a subclass can override. The
        /// visibility handler applies the same first-old-value rule inline.
        /// </summary>
        void diagram_CompositeNodeIsCollapsedChanged(object sender, ValueChangedEventArgs<ICompositeNode, Boolean> e) {
            OnCompositeNodeIsCollapsedChanged(e);
        }

        void diagram_ConnectionRelinked(object sender, ValueChangedEventArgs<IConnectionPoint, ConnectionPointState> e) {
            OnDiagramConnectionRelinked(e);
        }

        void diagram_ConnectionStateChanged(object sender, ValueChangedEventArgs<IConnection, ConnectionState> e) {
            OnDiagramConnectionStateChanged(e);
        }

        void diagram_NodeTransformed(object sender, ValueChangedEventArgs<INode, Transformation> e) {
            OnDiagramNodeTransformed(e);
        }

        void diagram_ShapeAppearanceChanged(object sender, ValueChangedEventArgs<IShape, Appearance> e) {
            OnDiagramShapeAppearanceChanged(e);
        }

        void diagram_ShapeTextChanged(object sender, ValueChangedEventArgs<IShape, String> e) {
            OnDiagramShapeTextChanged(e);
        }

        void diagram_ShapeReordered(object sender, ValueChangedEventArgs<IShape, Int32> e) {
            OnDiagramShapeReordered(e);
        }

        void diagram_ShapeVisibilityChanged(object sender, ValueChangedEventArgs<IShape, Visibility> e) {
            if (TransactionLevel > 0 && IsEnabled == true) {
                var info = GetShapeInfo(e.Target);

                // Only the first visibility change in a transaction is kept. For example,
                // Visible→Hidden→Collapsed stores Visible, and the commit compares Collapsed
                // against it.
                if (info.Visibility.HasValue == false) {
                    info.Visibility = e.OldValue;
                }
            }
        }

        void diagram_ShapeAdded(object sender, ShapeEventArgs e) {
            OnDiagramShapeAdded(e);
        }

        void diagram_ShapeRemoved(object sender, ShapeEventArgs e) {
            OnDiagramShapeRemoved(e);
        }

        void diagram_Grouped(object sender, ShapesGroupingEventArgs e) {
            OnDiagramGrouped(e);
        }

        void diagram_Ungrouped(object sender, ShapesGroupingEventArgs e) {
            OnDiagramUngrouped(e);
        }

        #endregion

        #region Private & Protected Methods

        /// <summary>
        /// Handles the case when the connection state of a connection has changed.
        /// </summary>
        /// <param name="e">The <see cref="BRINENOR.Shapes.Common.ValueChangedEventArgs`2"/> instance containing the event data.</param>
        protected virtual void OnDiagramConnectionStateChanged(ValueChangedEventArgs<IConnection, ConnectionState> e) {
            // Like the other value-change handlers, this one does nothing outside a transaction,
            // so changes made then are never undoable.
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                var info = GetShapeInfo(e.Target);

                // Keeping only the first old value means that repeated changes inside one
                // transaction collapse into a single undo step back to the value from before the
                // transaction.
                if (info.ConnectionState.HasValue == false) {
                    info.ConnectionState = e.OldValue;
                }
            }
        }

        private void OnDiagramShapeAppearanceChanged(ValueChangedEventArgs<IShape, Appearance> e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                var info = GetShapeInfo(e.Target);

                if (info.Appearance.HasValue == false) {
                    info.Appearance = e.OldValue;
                }
            }
        }

        /// <summary>
        /// Handles the case when a connection point has been relinked.
        /// </summary>
        /// <param name="e">The <see cref="BRINENOR.Shapes.Common.ValueChangedEventArgs`2"/> instance containing the event data.</param>
        protected virtual void OnDiagramConnectionRelinked(ValueChangedEventArgs<IConnectionPoint, ConnectionPointState> e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                var info = GetShapeInfo(e.Target);

                if (info.ConnectionPointState.HasValue == false) {
                    info.ConnectionPointState = e.OldValue;
                }
            }
        }

        private void OnDiagramNodeTransformed(ValueChangedEventArgs<INode, Transformation> e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                var info = GetShapeInfo(e.Target);

                // For example, if a node is moved twice in one transaction with widths 10→20→30,
                // the stored Transformation keeps width 10. At commit, the current width 30 is
                // read and one action is registered that sets 10 on undo and 30 on redo.
                if (info.Transformation.HasValue == false) {
                    info.Transformation = e.OldValue;
                }
            }
        }

        private void OnCompositeNodeIsCollapsedChanged(ValueChangedEventArgs<ICompositeNode, Boolean> e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                var info = GetShapeInfo(e.Target);

                if (info.IsCollapsed.HasValue == false) {
                    info.IsCollapsed = e.OldValue;
                }
            }
        }

        protected virtual void OnDiagramShapeTextChanged(ValueChangedEventArgs<IShape, String> e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                var info = GetShapeInfo(e.Target);

                if (info.Text.HasValue == false) {
                    info.Text = e.OldValue;
                }
            }
        }

        protected virtual void OnDiagramShapeReordered(ValueChangedEventArgs<IShape, Int32> e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                var info = GetShapeInfo(e.Target);

                if (info.OrderIndex.HasValue == false) {
                    info.OrderIndex = e.OldValue;
                }
            }
        }

        [ContractVerification(false)]
        private ShapeInfo GetShapeInfo(Object target) {
            // Fetches the target's record from the keyed collection; the lambda supplies a fresh
            // ShapeInfo with all stores empty when one is needed.
            return _shapeInfos.GetOrCreateDefault(target, () => new ShapeInfo(target));
        }

        protected virtual void OnDiagramShapeAdded(ShapeEventArgs e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                // The closures capture the same shape instance, so undo and redo remove and re-add
                // that object instead of a copy. The action is registered immediately, so it sits
                // in the State before the property actions created at commit.
                Action undoAction = () => _diagram.RemoveShape(e.Shape);
                Action redoAction = () => _diagram.AddShape(e.Shape);
                RegisterAction(new DelegateAction(undoAction, redoAction));
                // Connection point settings are recorded too, so that undoing or redoing the add
                // or remove also puts the points' links and positions back.
                RegisterConnectionPointActions(e.Shape);
            }
        }

        protected virtual void OnDiagramShapeRemoved(ShapeEventArgs e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                Action undoAction = () => _diagram.AddShape(e.Shape);
                Action redoAction = () => _diagram.RemoveShape(e.Shape);
                RegisterAction(new DelegateAction(undoAction, redoAction));
                RegisterConnectionPointActions(e.Shape);
            }
        }

        private void RegisterConnectionPointActions(IShape shape) {
            // Each point passes its current value as the old value. Because
            // RegisterPropertyChangedAction reads the same property again, the values would
            // normally compare equal and be skipped, so force is set to true. Both delegates then
            // write back the value captured here. Null entries in the point list are skipped.
            foreach (var point in shape.GetConnectionPoints()) {
                if (point != null) {
                    RegisterPropertyChangedAction(point, "ConnectedNode", point.ConnectedNode, true);
                    RegisterPropertyChangedAction(point, "ConnectorIndex", point.ConnectorIndex, true);
                    RegisterPropertyChangedAction(point, "Position", point.Position, true);
                }
            }
        }

        protected virtual void OnDiagramGrouped(ShapesGroupingEventArgs e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                // The composite is pushed so that this action's undo can pop it. This pairing
                // holds only while tracked actions are undone and redone in reverse order of
                // registration.
                _transactionalShapesGrouped.Push(e.CompositeNode);

                Action undoAction = () => {
                    // Undo moves the composite from the grouped stack to the ungrouped stack, and
                    // redo moves it back. With groups A then B, the grouped stack is [A, B], and
                    // undoing B's action pops B from the top.
                    var composite = _transactionalShapesGrouped.Pop();
                    _diagram.RemoveComposite(composite);
                    _transactionalShapesUngrouped.Push(composite);
                };
                Action redoAction = () => {
                    var composite = _transactionalShapesUngrouped.Pop();
                    _diagram.AddComposite(composite);
                    _transactionalShapesGrouped.Push(composite);
                };
                RegisterAction(new DelegateAction(undoAction, redoAction));
            }
        }

        protected virtual void OnDiagramUngrouped(ShapesGroupingEventArgs e) {
            Contract.Requires<ArgumentNullException>(e != null, "Event arguments cannot be null.");

            if (TransactionLevel > 0 && IsEnabled == true) {
                // Ungrouping mirrors grouping with the roles of the two stacks swapped: undo
                // re-adds the composite and moves it back to the grouped stack.
                _transactionalShapesUngrouped.Push(e.CompositeNode);

                Action undoAction = () => {
                    var composite = _transactionalShapesUngrouped.Pop();
                    _diagram.AddComposite(composite);
                    _transactionalShapesGrouped.Push(composite);
                };
                Action redoAction = () => {
                    var composite = _transactionalShapesGrouped.Pop();
                    _diagram.RemoveComposite(composite);
                    _transactionalShapesUngrouped.Push(composite);
                };
                RegisterAction(new DelegateAction(undoAction, redoAction));
            }
            else {
                // An untracked ungroup empties both stacks, because the ungrouped composite may be
                // one that a later undo or redo would pop.
                ClearGrouping();
            }
        }

        /// <summary>
        /// Registers a property changed action.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="targetProperty">The target property.</param>
        /// <param name="oldValue">The old value.</param>
        protected void RegisterPropertyChangedAction(Object target, String targetProperty, Object oldValue) {
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null.");
            Contract.Requires<ArgumentException>(String.IsNullOrEmpty(targetProperty) == false, "Target property cannot be null or empty.");

            // Without force, the action is registered only when the property's value has changed.
            RegisterPropertyChangedAction(target, targetProperty, oldValue, false);
        }

        /// <summary>
        /// Registers a property changed action.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="targetProperty">The target property.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="force"><see langword="true" /> to force the registration; otherwise, <see langword="false" />.</param>
        protected void RegisterPropertyChangedAction(Object target, String targetProperty, Object oldValue, Boolean force) {
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null.");
            Contract.Requires<ArgumentException>(String.IsNullOrEmpty(targetProperty) == false, "Target property cannot be null or empty.");

            // The property is looked up by name on the target's runtime type. If the type has no
            // such public property, nothing is registered and no error is raised.
            var property = target.GetType().GetProperty(targetProperty);
            if (property != null) {
                // The new value is read now, at registration time, and captured together with the
                // old value. Redo therefore restores the value as it was when this method ran, not
                // the value at the moment redo runs.
                var newValue = property.GetValue(target, null);
                // An action is added only when the comparer reports the values differ, unless
                // force is set, so unchanged properties leave no empty undo steps.
                if (AdvancedObjectComparer.AreEquals(newValue, oldValue) == false || force == true) {
                    Action undoAction = () => property.SetValue(target, oldValue, null);
                    Action redoAction = () => property.SetValue(target, newValue, null);
                    RegisterAction(new DelegateAction(undoAction, redoAction));
                }
            }
        }

        #endregion

        #region ITransactional Members

        /// <summary>
        /// Resets the <see cref="StateTracker"/>.
        /// </summary>
        public void ResetStateTracker() {
            // Resetting during a transaction is refused. Otherwise the pending State and the
            // stored old values would be left behind while the level dropped to zero.
            if (TransactionLevel > 0) {
                throw new InvalidOperationException("The state tracker is in a transaction.");
            }

            // The guard above already ensures the level is zero here, and the assignment keeps it
            // that way before the Reset event is raised.
            TransactionLevel = 0;

            OnResetted(EventArgs.Empty);
        }

        /// <summary>
        /// Clears the whole log of the current transaction.
        /// </summary>
        public void ClearTransactionLog() {
            // Only the current State is cleared. Old values already stored in _shapeInfos stay and
            // are still turned into actions by the outermost commit.
            _currentState.Clear();
        }

        /// <summary>
        /// Starts the transaction.
        /// </summary>
        /// <param name="description">A description for this transaction status.</param>
        public void StartTransaction(String description) {
            Contract.Requires<ArgumentException>(String.IsNullOrEmpty(description) == false, "Description cannot be null or empty.");

            // Nested starts only raise the level, so every change inside nested transactions lands
            // in the State created by the outermost start, under its description.
            if (TransactionLevel == 0) {
                _currentState = new State(description);
            }

            TransactionLevel++;
        }

        /// <summary>
        /// Commits the transaction.
        /// </summary>
        public void CommitTransaction() {
            // Throws if no transaction is open, which stops the level from becoming negative.
            VerifyTransactionStarted();

            TransactionLevel--;

            // Once the level is equal to zero, it means that all transactions are now finished.
            if (TransactionLevel == 0) {
                // This hook runs before the stored old values become actions, so an override can
                // still change shapes or register actions that end up in the same State.
                OnChangesCommitting();

                foreach (var info in _shapeInfos) {
                    // Only targets that are IShape are added to the affected shapes. Other
                    // targets, such as connection points, still get their property actions below.
                    var shape = info.Target as IShape;
                    if (shape != null) {
                        _currentState.AffectedShapes.Add(shape);
                    }

                    if (info.Transformation.HasValue == true) {
                        var t = info.Transformation.Value;
                        // Each component of the stored transformation becomes its own action, and
                        // only components whose current value differs are registered. A move that
                        // leaves the size alone adds only the Position action.
                        RegisterPropertyChangedAction(info.Target, "Width", t.Width);
                        RegisterPropertyChangedAction(info.Target, "Height", t.Height);
                        RegisterPropertyChangedAction(info.Target, "Position", t.Position);
                        RegisterPropertyChangedAction(info.Target, "Rotation", t.Rotation);
                        RegisterPropertyChangedAction(info.Target, "IsFlippedAtXAxis", t.IsFlippedAtXAxis);
                        RegisterPropertyChangedAction(info.Target, "IsFlippedAtYAxis", t.IsFlippedAtYAxis);
                    }

                    if (info.Appearance.HasValue == true) {
                        var a = info.Appearance.Value;
                        RegisterPropertyChangedAction(info.Target, "Background", a.Background);
                        RegisterPropertyChangedAction(info.Target, "BorderBrush", a.BorderBrush);
                        RegisterPropertyChangedAction(info.Target, "BorderDashArray", a.BorderDashArray);
                        RegisterPropertyChangedAction(info.Target, "BorderThickness", a.BorderThickness);
                        RegisterPropertyChangedAction(info.Target, "FontFamily", a.FontFamily);
                        RegisterPropertyChangedAction(info.Target, "FontSize", a.FontSize);
                        RegisterPropertyChangedAction(info.Target, "FontStretch", a.FontStretch);
                        RegisterPropertyChangedAction(info.Target, "FontStyle", a.FontStyle);
                        RegisterPropertyChangedAction(info.Target, "FontWeight", a.FontWeight);
                        RegisterPropertyChangedAction(info.Target, "Foreground", a.Foreground);
                        RegisterPropertyChangedAction(info.Target, "TextAlignment", a.TextAlignment);
                        RegisterPropertyChangedAction(info.Target, "TextDecorations", a.TextDecorations);
                        RegisterPropertyChangedAction(info.Target, "TextWrapping", a.TextWrapping);
                    }

                    if (info.ConnectionState.HasValue == true) {
                        var con = info.ConnectionState.Value;
                        // These five values are registered only when their stored old value is not
                        // null, so a null old value is never restored for them. The decorators,
                        // dash array and thickness are always compared.
                        if (con.Path != null) {
                            RegisterPropertyChangedAction(info.Target, "Path", con.Path);
                        }
                        if (con.PathCalculator != null) {
                            RegisterPropertyChangedAction(info.Target, "PathCalculator", con.PathCalculator);
                        }
                        if (con.PathRenderer != null) {
                            RegisterPropertyChangedAction(info.Target, "PathRenderer", con.PathRenderer);
                        }
                        if (con.Sink != null) {
                            RegisterPropertyChangedAction(info.Target, "Sink", con.Sink);
                        }
                        if (con.Source != null) {
                            RegisterPropertyChangedAction(info.Target, "Source", con.Source);
                        }
                        RegisterPropertyChangedAction(info.Target, "SinkDecorator", con.SinkDecorator);
                        RegisterPropertyChangedAction(info.Target, "SourceDecorator", con.SourceDecorator);
                        RegisterPropertyChangedAction(info.Target, "DashArray", con.DashArray);
                        RegisterPropertyChangedAction(info.Target, "Thickness", con.Thickness);
                    }

                    if (info.ConnectionPointState.HasValue == true) {
                        var con = info.ConnectionPointState.Value;
                        RegisterPropertyChangedAction(info.Target, "ConnectorIndex", con.ConnectorIndex);
                        RegisterPropertyChangedAction(info.Target, "ConnectedNode", con.ConnectedNode);
                        RegisterPropertyChangedAction(info.Target, "Position", con.Position);
                    }

                    if (info.OrderIndex.HasValue == true) {
                        RegisterPropertyChangedAction(info.Target, "OrderIndex", info.OrderIndex.Value);
                    }

                    if (info.Visibility.HasValue == true) {
                        RegisterPropertyChangedAction(info.Target, "Visibility", info.Visibility.Value);
                    }

                    if (info.Text.HasValue == true) {
                        RegisterPropertyChangedAction(info.Target, "Text", info.Text.Value);
                    }

                    if (info.IsCollapsed.HasValue == true) {
                        RegisterPropertyChangedAction(info.Target, "IsCollapsed", info.IsCollapsed.Value);
                    }
                }

                // Only notify state change if we actually did changes.
                if (_currentState.Actions.Count > 0) {
                    _currentState.Applied += currentState_Applied;
                    _currentState.Reset += currentState_Reset;

                    OnChangesCommitted(new ChangesCommittedEventArgs(_currentState));
                }

                // Clearing after every outermost commit makes the next transaction start with
                // empty stores. Otherwise it would capture stale old values instead of its own
                // first ones.
                _shapeInfos.Clear();
            }
        }

        private void currentState_Reset(object sender, EventArgs e) {
            // Senders that are not a State are ignored, and the tracker's StateReset event carries
            // the State that raised the reset.
            var state = sender as State;
            if (state != null) {
                OnStateReset(new StateEventArgs(state));
            }
        }

        /// <summary>
        /// Relays a State's Applied event as the tracker's StateApplied event, with the State as
        /// argument.
        /// </summary>
        private void currentState_Applied(object sender, EventArgs e) {
            var state = sender as State;
            if (state != null) {
                OnStateApplied(new StateEventArgs(state));
            }
        }

        private void ClearGrouping() {
            _transactionalShapesGrouped.Clear();
            _transactionalShapesUngrouped.Clear();
        }

        /// <summary>
        /// Notifies that the changes are being committed.
        /// </summary>
        protected virtual void OnChangesCommitting() {
        }

        #endregion

        #region IStateTracker Members

        /// <summary>
        /// Registers an action.
        /// </summary>
        /// <param name="action">The action.</param>
        public void RegisterAction(IStateAction action) {
            Contract.Requires<ArgumentNullException>(action != null, "Action cannot be null.");

            // The action goes into whatever State is current, inside or outside a transaction, and
            // nothing is added to the action log.
            _currentState.Actions.Add(action);
        }

        /// <summary>
        /// Registers an action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="description">The description of the action.</param>
        public void RegisterAction(IStateAction action, String description) {
            Contract.Requires<ArgumentNullException>(action != null, "Action cannot be null.");
            Contract.Requires<ArgumentException>(String.IsNullOrEmpty(description) == false, "Description cannot be null or empty.");

            // This overload also logs the description, so ActionLog and Actions can have different
            // counts when both overloads are used.
            _currentState.Actions.Add(action);
            _currentState.ActionLog.Add(description);
        }

        private void VerifyTransactionStarted() {
            if (TransactionLevel <= 0) {
                throw new InvalidOperationException("A transaction must be started first.");
            }
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Stores, for one target, the old value of each tracked kind of change; an empty store
        /// means that kind has not changed in the current transaction. Every commit clears the
        /// collection holding these records.
        /// </summary>
        private sealed class ShapeInfo {
            public ShapeInfo(Object target) {
                Target = target;
            }

            public Object Target { get; set; }

            public Store<Visibility> Visibility { get; set; }

            public Store<String> Text { get; set; }

            public Store<Int32> OrderIndex { get; set; }

            public Store<Boolean> IsCollapsed { get; set; }

            public Transformation? Transformation { get; set; }

            public ConnectionPointState? ConnectionPointState { get; set; }

            public ConnectionState? ConnectionState { get; set; }

            public Appearance? Appearance { get; set; }
        }
        private sealed class ShapeInfoCollection : KeyedCollection<Object, ShapeInfo> {
            /// <summary>
            /// Each record is keyed by its target, so the collection is looked up by the changed
            /// object and holds at most one record per target. A null item yields a null key.
            /// </summary>
            protected override Object GetKeyForItem(ShapeInfo item) {
                if (item != null) {
                    return item.Target;
                }
                return null;
            }
        }

        #endregion
    }
}

/*
 * A named batch of state actions that can be applied or reset together, kept alongside a set of
 * affected shapes and a text log. Apply and ResetChanges walk Actions in insertion order, skip
 * null entries and then raise Applied or Reset once, but only when the list was non-empty. Clear
 * empties the actions and the log and leaves AffectedShapes unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common
{
    public sealed class State
    {
        #region Private fields

        /// <summary>
        /// ShapeHashSet keeps each affected shape once, however often it is offered through TryAdd.
        /// </summary>
        private readonly ShapeHashSet _affectedShapes;
        private readonly Collection<IStateAction> _actions;
        private readonly Collection<String> _actionLog;
        private readonly String _description;
        
        #endregion

        #region Public properties

        public event EventHandler Reset;

        private void OnReset(EventArgs e)
        {
            // Copied to a local so a handler that unsubscribes between the null check and the call
            // cannot cause a null invocation.
            var handler = Reset;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler Applied;

        private void OnApplied(EventArgs e)
        {
            var handler = Applied;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public ShapeHashSet AffectedShapes
        {
            get { return _affectedShapes; }
        }

        public Collection<IStateAction> Actions
        {
            get { return _actions; }
        }

        public Collection<string> ActionLog
        {
            get { return _actionLog; }
        }

        public String Description
        {
            get { return _description; }
        }
        
        #endregion

        #region Public methods

        public void ResetChanges()
        {
            if (Actions.Count > 0)
            {
                foreach (IStateAction stateAction in Actions)
                {
                    if (stateAction != null)
                    {
                        stateAction.ResetChanges();
                    }
                }

                OnReset(EventArgs.Empty);
            }
        }

        public void Apply()
        {
            if (Actions.Count > 0)
            {
                foreach (IStateAction stateAction in Actions)
                {
                    if (stateAction != null)
                    {
                        stateAction.Apply();
                    }
                }

                OnApplied(EventArgs.Empty);
            }
        }

        public void Clear()
        {
            Actions.Clear();
            ActionLog.Clear();
        }

        #endregion

        #region Constructor

        public State(String description)
        {
            // A null or empty description is rejected with ArgumentException, so every State has a
            // label.
            Contract.Requires<ArgumentException>(!String.IsNullOrEmpty(description),
                                                 "Description cannot be null or empty.");

            _affectedShapes = new ShapeHashSet();
            _actions = new Collection<IStateAction>();
            _actionLog = new Collection<string>();
            _description = description;
        }

        #endregion
    }
}

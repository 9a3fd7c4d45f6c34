/*
 * Wraps a pair of undo and redo delegates as an IStateAction, where ResetChanges runs the undo and
 * Apply the redo. The generic form chains values: each undo receives the last redo result and each
 * redo receives the last undo result. ResetChanges and Apply must therefore alternate for each
 * call to see the value from the other. The non-generic form just calls its two actions and keeps
 * no state.
 */
using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common
{
    [ContractVerification(true)]
    public sealed class DelegateAction<TUndoResult, TRedoResult> : IStateAction
    {
        private readonly Func<TUndoResult, TRedoResult> _redoAction;
        private TRedoResult _redoActionResult;
        private readonly Func<TRedoResult, TUndoResult> _undoAction;
        private TUndoResult _undoActionResult;

        public DelegateAction(TRedoResult operationResult, Func<TRedoResult, TUndoResult> undoAction,
                              Func<TUndoResult, TRedoResult> redoAction)
        {
            Contract.Requires<ArgumentNullException>(undoAction != null, "UndoAction cannot be null.");
            Contract.Requires<ArgumentNullException>(redoAction != null, "RedoAction cannot be null.");
            _undoAction = undoAction;
            _undoActionResult = default(TUndoResult);
            _redoAction = redoAction;
            // The result of the original operation seeds the first undo, so ResetChanges must run
            // before the first Apply sees anything but default(TUndoResult).
            _redoActionResult = operationResult;
        }

        public void ResetChanges()
        {
            // The undo result is stored only so the next Apply can hand it to the redo delegate.
            // Calling this twice in a row feeds the same redo result to undo both times.
            _undoActionResult = _undoAction(_redoActionResult);
        }

        public void Apply()
        {
            // This overwrites the seed from the constructor, so a later ResetChanges undoes the
            // most recent redo.
            _redoActionResult = _redoAction(_undoActionResult);
        }
    }

    [ContractVerification(true)]
    public sealed class DelegateAction : IStateAction
    {
        private readonly Action _redoAction;

        private readonly Action _undoAction;

        public DelegateAction(Action undoAction, Action redoAction)
        {
            Contract.Requires<ArgumentNullException>(undoAction != null, "UndoAction cannot be null.");
            Contract.Requires<ArgumentNullException>(redoAction != null, "RedoAction cannot be null.");
            _undoAction = undoAction;
            _redoAction = redoAction;
        }

        public void ResetChanges()
        {
            // No result is kept between calls, so any state the two actions share has to live in
            // their closures.
            _undoAction();
        }

        public void Apply()
        {
            _redoAction();
        }
    }
}

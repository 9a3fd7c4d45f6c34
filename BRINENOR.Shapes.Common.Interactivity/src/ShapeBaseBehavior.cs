/*
 * Base class for behaviors on ShapeBase shapes. It hides Behavior<T>.AssociatedObject with a
 * getter that throws InvalidOperationException when the behavior is not attached. It creates one
 * MouseThumb per behavior instance on first use. It exposes the shape's diagram, throwing when
 * there is none, and that diagram's StateTracker, which derived behaviors use to open and commit
 * undo transactions.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Interactivity;
using BRINENOR.Shapes.Common.Interactivity.Utils;

namespace BRINENOR.Shapes.Common.Interactivity {
    public class ShapeBaseBehavior<T> : Behavior<T> where T : ShapeBase {
        public new T AssociatedObject {
            [Pure]
            get {
                T associatedObject = base.AssociatedObject;
                if (associatedObject == null) {
                    throw new InvalidOperationException("This property can only be used when the behavior is attached.");
                }
                return associatedObject;
            }
        }

        protected MouseThumb MouseThumb {
            [Pure]
            get {
                // Created on first access and then reused, so the thumb a constructor subscribes
                // to is the same one later bound and unbound.
                if (_mouseThumb == null) {
                    _mouseThumb = new MouseThumb();
                }
                return _mouseThumb;
            }
        }

        protected IDiagram Diagram {
            [Pure]
            get {
                IDiagram diagram = null;
                if (AssociatedObject != null) {
                    diagram = AssociatedObject.Diagram;
                }
                if (diagram == null) {
                    throw new InvalidOperationException("The adorner can only be used when the shape has a valid diagram reference.");
                }
                return diagram;
            }
        }

        protected IStateTracker StateTracker {
            [Pure]
            get {
                return Diagram.StateTracker;
            }
        }

        private MouseThumb _mouseThumb;
    }
}

// Stands in for the Blend SDK's System.Windows.Interactivity (behaviors attached to elements).
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    public abstract class Behavior : DependencyObject, IAttachedObject
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal Behavior(Type associatedType) { _associatedType = associatedType; }

        protected Type AssociatedType { get { return _associatedType; } }
        protected DependencyObject AssociatedObject { get { return _associatedObject; } }
        DependencyObject IAttachedObject.AssociatedObject { get { return _associatedObject; } }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject) return;
            if (_associatedObject != null) throw new InvalidOperationException("The behavior is already attached to another object.");
            if (dependencyObject != null && !_associatedType.IsAssignableFrom(dependencyObject.GetType())) throw new InvalidOperationException("The behavior cannot be attached to an object of type " + dependencyObject.GetType().Name + ".");
            _associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (_associatedObject == null) return;
            OnDetaching();
            _associatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected new T AssociatedObject { get { return (T)base.AssociatedObject; } }
    }

    /// <summary>The behaviors of one object: each is attached to it as it is added.</summary>
    public sealed class BehaviorCollection : Collection<Behavior>, IAttachedObject
    {
        private DependencyObject _associatedObject;
        public DependencyObject AssociatedObject { get { return _associatedObject; } }

        public void Attach(DependencyObject dependencyObject)
        {
            if (_associatedObject != null) throw new InvalidOperationException("The collection is already attached.");
            _associatedObject = dependencyObject;
            foreach (var behavior in this) behavior.Attach(dependencyObject);
        }

        public void Detach()
        {
            foreach (var behavior in this) behavior.Detach();
            _associatedObject = null;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            if (_associatedObject != null) item.Attach(_associatedObject);
        }

        protected override void RemoveItem(int index)
        {
            Behavior item = this[index];
            base.RemoveItem(index);
            item.Detach();
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
                triggers.Attach(obj);
            }
            return triggers;
        }

        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }

    /// <summary>Something done when a trigger fires.</summary>
    public abstract class TriggerAction : DependencyObject, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            // Bindings on the action read the DataContext of the element it is attached to.
            RebindAll();
        }

        public void Detach() { AssociatedObject = null; }

        internal void CallInvoke(object parameter) { Invoke(parameter); }

        protected abstract void Invoke(object parameter);
    }

    /// <summary>
    /// Actions added after their trigger is attached are never attached in this stub; the Blend SDK
    /// attaches them as they are added.
    /// </summary>
    public sealed class TriggerActionCollection : Collection<TriggerAction> { }

    /// <summary>Runs its actions when it fires.</summary>
    public abstract class TriggerBase : DependencyObject, IAttachedObject
    {
        private readonly TriggerActionCollection _actions = new TriggerActionCollection();
        public TriggerActionCollection Actions { get { return _actions; } }
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (var action in _actions) action.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            foreach (var action in _actions) action.Detach();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in _actions) action.CallInvoke(parameter);
        }
    }

    /// <summary>Fires when the element it is attached to raises the named event.</summary>
    public class EventTrigger : TriggerBase
    {
        private Delegate _handler;
        private EventInfo _event;

        /// <summary>
        /// A trigger with no EventName throws when attached here, since the name is null; the Blend
        /// SDK's EventTrigger uses Loaded by default.
        /// </summary>
        public string EventName { get; set; }

        protected override void OnAttached()
        {
            _event = AssociatedObject.GetType().GetEvent(EventName);
            if (_event == null) throw new ArgumentException("Cannot find an event named " + EventName + " on type " + AssociatedObject.GetType().Name + ".");
            MethodInfo invoke = _event.EventHandlerType.GetMethod("Invoke");
            var parameters = Array.ConvertAll(invoke.GetParameters(), p => System.Linq.Expressions.Expression.Parameter(p.ParameterType, p.Name));
            var call = System.Linq.Expressions.Expression.Call(System.Linq.Expressions.Expression.Constant(this), typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance), System.Linq.Expressions.Expression.Convert(parameters[1], typeof(object)));
            _handler = System.Linq.Expressions.Expression.Lambda(_event.EventHandlerType, call, parameters).Compile();
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching()
        {
            if (_event != null) _event.RemoveEventHandler(AssociatedObject, _handler);
        }

        private void OnEvent(object eventArgs) { InvokeActions(eventArgs); }
    }

    /// <summary>
    /// Removing a trigger does not detach it in this stub; the Blend SDK detaches removed triggers.
    /// </summary>
    public sealed class TriggerCollection : Collection<TriggerBase>, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (var trigger in this) trigger.Attach(dependencyObject);
        }

        public void Detach() { foreach (var trigger in this) trigger.Detach(); AssociatedObject = null; }

        protected override void InsertItem(int index, TriggerBase item)
        {
            base.InsertItem(index, item);
            if (AssociatedObject != null) item.Attach(AssociatedObject);
        }
    }

    /// <summary>Runs a command, if it can run, when its trigger fires.</summary>
    public sealed class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }

        protected override void Invoke(object parameter)
        {
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    using System;
    using System.Windows;
    using System.Windows.Interactivity;

    /// <summary>Stands in for the Blend SDK's CallMethodAction: calls a method of the target with (sender, event args) or none.</summary>
    public sealed class CallMethodAction : TriggerAction
    {
        public static readonly DependencyProperty TargetObjectProperty = DependencyProperty.Register("TargetObject", typeof(object), typeof(CallMethodAction), new PropertyMetadata(null));
        public object TargetObject { get { return GetValue(TargetObjectProperty); } set { SetValue(TargetObjectProperty, value); } }
        public string MethodName { get; set; }

        protected override void Invoke(object parameter)
        {
            object target = TargetObject ?? AssociatedObject;
            if (target == null) return;
            // When no method matches, nothing happens in this stub; the Blend SDK's
            // CallMethodAction throws an ArgumentException.
            foreach (var method in target.GetType().GetMethods())
            {
                if (method.Name != MethodName) continue;
                var parameters = method.GetParameters();
                if (parameters.Length == 0) { method.Invoke(target, null); return; }
                if (parameters.Length == 2 && (parameter == null || parameters[1].ParameterType.IsInstanceOfType(parameter))) { method.Invoke(target, new[] { AssociatedObject, parameter }); return; }
            }
        }
    }
}

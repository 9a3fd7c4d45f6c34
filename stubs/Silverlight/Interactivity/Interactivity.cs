// Stands in for the Blend SDK's System.Windows.Interactivity (behaviors attached to elements).
using System.Collections.ObjectModel;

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
}

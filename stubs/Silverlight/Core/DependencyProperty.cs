// Stands in for the Silverlight 5 runtime (System.Windows): the dependency-property system.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property; OldValue = oldValue; NewValue = newValue;
        }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue; PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> Registry = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name; PropertyType = propertyType; OwnerType = ownerType; Metadata = metadata ?? new PropertyMetadata(null); IsAttached = attached;
        }

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool IsAttached { get; private set; }
        /// <summary>The value flows down the element tree (DataContext, font and foreground properties).</summary>
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        private static DependencyProperty Add(DependencyProperty property)
        {
            lock (Registry)
            {
                Dictionary<string, DependencyProperty> properties;
                if (!Registry.TryGetValue(property.OwnerType, out properties))
                {
                    Registry[property.OwnerType] = properties = new Dictionary<string, DependencyProperty>();
                }
                if (properties.ContainsKey(property.Name)) throw new ArgumentException("Property '" + property.Name + "' is already registered on " + property.OwnerType.Name + ".");
                properties[property.Name] = property;
            }
            return property;
        }

        /// <summary>Finds a property by name on a type or its base types (runs their static constructors first).</summary>
        internal static DependencyProperty Find(Type ownerType, string name)
        {
            for (Type t = ownerType; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (Registry)
                {
                    Dictionary<string, DependencyProperty> properties;
                    if (Registry.TryGetValue(t, out properties) && properties.TryGetValue(name, out DependencyProperty found)) return found;
                    if (t.IsGenericType && !t.IsGenericTypeDefinition && Registry.TryGetValue(t.GetGenericTypeDefinition(), out properties) && properties.TryGetValue(name, out found)) return found;
                }
            }
            return null;
        }

        internal object GetDefaultValue()
        {
            object value = Metadata.DefaultValue;
            if (value == null && PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
            {
                value = Activator.CreateInstance(PropertyType);
            }
            return value;
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    /// <summary>
    /// There is no thread check here, so any thread can get and set values. Silverlight throws
    /// UnauthorizedAccessException when a DependencyObject is read or written from a thread other
    /// than its dispatcher's.
    /// </summary>
    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _localValues = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, object> _styleValues = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, BindingExpressionBase> _bindings = new Dictionary<DependencyProperty, BindingExpressionBase>();
        private readonly Dispatcher _dispatcher = Dispatcher.Current;

        public Dispatcher Dispatcher { get { return _dispatcher; } }

        public bool CheckAccess() { return _dispatcher.CheckAccess(); }

        /// <summary>Raised after any property's effective value changed (bindings observe it).</summary>
        internal event EventHandler<DependencyPropertyChangedEventArgs> EffectiveValueChanged;

        public object GetValue(DependencyProperty dp)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            object value;
            // Values are read from four layers only: local, style, inherited and default.
            // Silverlight also has an animation layer above the local value, so a running
            // animation there overrides a local value.
            if (_localValues.TryGetValue(dp, out value)) return value;
            if (_styleValues.TryGetValue(dp, out value)) return value;
            if (dp.Inherits)
            {
                DependencyObject parent = InheritanceParent;
                if (parent != null) return parent.GetValue(dp);
            }
            return dp.GetDefaultValue();
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            if (_bindings.TryGetValue(dp, out BindingExpressionBase binding)) return binding;
            return _localValues.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// The value is stored whatever its type. Silverlight rejects, with an exception, a value
        /// that does not fit the property's type.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            BindingExpressionBase binding;
            if (_bindings.TryGetValue(dp, out binding) && !binding.IsUpdatingTarget)
            {
                // A local value replaces a one-way binding; a two-way binding passes it on to its source.
                if (binding.IsTwoWay) { SetEffective(dp, value, _localValues); binding.UpdateSourceFrom(value); return; }
                ClearBinding(dp);
            }
            SetEffective(dp, value, _localValues);
        }

        public void ClearValue(DependencyProperty dp)
        {
            ClearBinding(dp);
            object old = GetValue(dp);
            if (_localValues.Remove(dp)) Changed(dp, old);
        }

        internal void SetStyleValue(DependencyProperty dp, object value) { SetEffective(dp, value, _styleValues); }

        internal void ClearStyleValue(DependencyProperty dp)
        {
            object old = GetValue(dp);
            if (_styleValues.Remove(dp)) Changed(dp, old);
        }

        private void SetEffective(DependencyProperty dp, object value, Dictionary<DependencyProperty, object> store)
        {
            if (value == DependencyProperty.UnsetValue) { store.Remove(dp); return; }
            object old = GetValue(dp);
            store[dp] = value;
            Changed(dp, old);
        }

        private void Changed(DependencyProperty dp, object old)
        {
            object now = GetValue(dp);
            if (Equals(old, now)) return;
            var e = new DependencyPropertyChangedEventArgs(dp, old, now);
            OnEffectiveValueChanged(e);
            if (dp.Metadata.PropertyChangedCallback != null) dp.Metadata.PropertyChangedCallback(this, e);
            var handler = EffectiveValueChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>The object that inherited values come from (the element's parent).</summary>
        internal virtual DependencyObject InheritanceParent { get { return null; } }

        /// <summary>Called before the property's callback; elements pass inherited values on to their children here.</summary>
        internal virtual void OnEffectiveValueChanged(DependencyPropertyChangedEventArgs e) { }

        /// <summary>Tells this object that an inherited value may have changed above it.</summary>
        internal void OnInheritedValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_localValues.ContainsKey(e.Property) || _styleValues.ContainsKey(e.Property)) return;
            OnEffectiveValueChanged(e);
            if (e.Property.Metadata.PropertyChangedCallback != null) e.Property.Metadata.PropertyChangedCallback(this, e);
            var handler = EffectiveValueChanged;
            if (handler != null) handler(this, e);
        }

        internal void SetBindingExpression(DependencyProperty dp, BindingExpressionBase expression)
        {
            ClearBinding(dp);
            _bindings[dp] = expression;
            expression.Attach(this, dp);
        }

        internal BindingExpressionBase GetBindingExpressionBase(DependencyProperty dp)
        {
            BindingExpressionBase expression;
            return _bindings.TryGetValue(dp, out expression) ? expression : null;
        }

        /// <summary>The element whose property holds this object (a transform, a brush); its bindings read that element's DataContext.</summary>
        internal FrameworkElement HoldingElement { get; private set; }

        internal void HoldBy(FrameworkElement element)
        {
            HoldingElement = element;
            RebindAll();
        }

        /// <summary>Starts each binding again, for an object that has just been joined to an element.</summary>
        internal void RebindAll()
        {
            foreach (var binding in BindingExpressions) { var expression = binding as BindingExpression; if (expression != null) expression.Rebind(); }
        }

        internal IEnumerable<BindingExpressionBase> BindingExpressions { get { return new List<BindingExpressionBase>(_bindings.Values); } }

        private void ClearBinding(DependencyProperty dp)
        {
            BindingExpressionBase old;
            if (_bindings.TryGetValue(dp, out old)) { _bindings.Remove(dp); old.Detach(); }
        }
    }

    /// <summary>A collection of dependency objects that reports its changes.</summary>
    public class DependencyObjectCollection<T> : ObservableCollection<T> where T : DependencyObject
    {
    }
}

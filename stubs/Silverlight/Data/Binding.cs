// Stands in for the Silverlight 5 runtime (System.Windows.Data): bindings with a dotted path over
// dependency properties and INotifyPropertyChanged objects, modes, converters and sources.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    /// <summary>
    /// The enum has no FindAncestor member, and RelativeSource has no AncestorType or
    /// AncestorLevel. Silverlight 5 has all three, so ancestor bindings cannot be expressed against
    /// this stub.
    /// </summary>
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2 }
    public enum UpdateSourceTrigger { Default, Explicit, PropertyChanged }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
    }

    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path ?? ""; }
        public string Path { get; private set; }
    }

    public class Binding
    {
        public Binding() { Mode = BindingMode.OneWay; Path = new PropertyPath(""); }
        public Binding(string path) : this() { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object FallbackValue { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
    }

    public abstract class BindingExpressionBase
    {
        internal bool IsUpdatingTarget { get; set; }
        internal abstract bool IsTwoWay { get; }
        internal abstract void Attach(DependencyObject target, DependencyProperty property);
        internal abstract void Detach();
        internal abstract void UpdateSourceFrom(object value);
    }

    public sealed class BindingExpression : BindingExpressionBase
    {
        private readonly Binding _binding;
        private readonly List<Action> _unhook = new List<Action>();
        private DependencyObject _target;
        private DependencyProperty _property;
        private object _leafOwner;
        private string _leafName;

        internal BindingExpression(Binding binding) { _binding = binding; }

        public Binding ParentBinding { get { return _binding; } }
        public object DataItem { get; private set; }

        internal override bool IsTwoWay { get { return _binding.Mode == BindingMode.TwoWay; } }

        internal override void Attach(DependencyObject target, DependencyProperty property)
        {
            _target = target; _property = property;
            var element = HostElement;
            if (_binding.Source == null && _binding.ElementName == null && _binding.RelativeSource == null && element != null)
            {
                // The source is the DataContext, which may change later.
                Watch(element, FrameworkElement.DataContextProperty);
            }
            else if (_binding.ElementName != null && element != null)
            {
                element.Loaded += OnTargetLoaded;
            }
            Refresh();
        }

        private void OnTargetLoaded(object sender, RoutedEventArgs e) { Refresh(); }

        /// <summary>The element whose DataContext and names the binding uses: the target, the element a trigger action is attached to, or the element whose property holds the target.</summary>
        private FrameworkElement HostElement
        {
            get
            {
                var attached = _target as Interactivity.IAttachedObject;
                return (_target as FrameworkElement) ?? (attached == null ? null : attached.AssociatedObject as FrameworkElement) ?? _target.HoldingElement;
            }
        }

        /// <summary>Starts again, for a target that has just been attached to an element.</summary>
        internal void Rebind() { Detach(); Attach(_target, _property); }

        internal override void Detach()
        {
            foreach (var unhook in _unhook) unhook();
            _unhook.Clear();
            var element = HostElement;
            if (element != null) element.Loaded -= OnTargetLoaded;
            UnhookPath();
        }

        private readonly List<Action> _pathUnhook = new List<Action>();

        private void UnhookPath() { foreach (var unhook in _pathUnhook) unhook(); _pathUnhook.Clear(); }

        private void Watch(DependencyObject owner, DependencyProperty dp)
        {
            EventHandler<DependencyPropertyChangedEventArgs> handler = (s, e) => { if (e.Property == dp) Refresh(); };
            owner.EffectiveValueChanged += handler;
            _unhook.Add(() => owner.EffectiveValueChanged -= handler);
        }

        private object ResolveSource()
        {
            if (_binding.Source != null) return _binding.Source;
            var element = HostElement;
            if (_binding.ElementName != null) return element == null ? null : element.FindName(_binding.ElementName);
            if (_binding.RelativeSource != null)
            {
                if (_binding.RelativeSource.Mode == RelativeSourceMode.Self) return _target;
                return element == null ? null : element.TemplatedParent;
            }
            return element == null ? null : element.DataContext;
        }

        /// <summary>Reads the path from the source again, watching every step, and sets the target.</summary>
        private void Refresh()
        {
            UnhookPath();
            object value = ResolveSource();
            DataItem = value;
            _leafOwner = null; _leafName = null;
            // The path is split only at dots, so an attached-property step such as (Canvas.Left)
            // is not read as one step. Silverlight resolves parenthesised attached-property steps.
            string[] parts = _binding.Path.Path.Length == 0 ? new string[0] : _binding.Path.Path.Split('.');
            for (int i = 0; i < parts.Length && value != null; i++)
            {
                if (i == parts.Length - 1) { _leafOwner = value; _leafName = parts[i]; }
                HookStep(value, parts[i]);
                value = ReadMember(value, parts[i]);
            }
            bool unresolved = parts.Length > 0 && _leafOwner == null;
            if (unresolved) value = _binding.FallbackValue ?? DependencyProperty.UnsetValue;
            if (_binding.Converter != null && !unresolved)
            {
                value = _binding.Converter.Convert(value, _property.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            if (value != DependencyProperty.UnsetValue) value = ValueConversion.ConvertTo(value, _property.PropertyType);
            IsUpdatingTarget = true;
            try
            {
                if (value == DependencyProperty.UnsetValue) _target.SetValue(_property, _property.GetDefaultValue());
                else _target.SetValue(_property, value);
            }
            finally { IsUpdatingTarget = false; }
        }

        private void HookStep(object owner, string name)
        {
            var dependencyObject = owner as DependencyObject;
            DependencyProperty dp = dependencyObject == null ? null : DependencyProperty.Find(owner.GetType(), name);
            if (dp != null)
            {
                EventHandler<DependencyPropertyChangedEventArgs> handler = (s, e) => { if (e.Property == dp) Refresh(); };
                dependencyObject.EffectiveValueChanged += handler;
                _pathUnhook.Add(() => dependencyObject.EffectiveValueChanged -= handler);
            }
            var notifier = owner as INotifyPropertyChanged;
            if (notifier != null)
            {
                PropertyChangedEventHandler handler = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Refresh(); };
                notifier.PropertyChanged += handler;
                _pathUnhook.Add(() => notifier.PropertyChanged -= handler);
            }
        }

        internal static object ReadMember(object owner, string name)
        {
            int bracket = name.IndexOf('[');
            if (bracket >= 0)
            {
                object collection = bracket == 0 ? owner : ReadMember(owner, name.Substring(0, bracket));
                // Only an integer index into an IList is handled here, and a string key in the
                // brackets is not. Silverlight 4 and later also bind through string indexers such
                // as dictionary keys.
                int index = int.Parse(name.Substring(bracket + 1, name.IndexOf(']') - bracket - 1), CultureInfo.InvariantCulture);
                var list = collection as System.Collections.IList;
                return list != null && index < list.Count ? list[index] : null;
            }
            PropertyInfo property = owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            if (property != null && property.GetIndexParameters().Length == 0) return property.GetValue(owner, null);
            var dependencyObject = owner as DependencyObject;
            DependencyProperty dp = dependencyObject == null ? null : DependencyProperty.Find(owner.GetType(), name);
            return dp == null ? null : dependencyObject.GetValue(dp);
        }

        internal override void UpdateSourceFrom(object value)
        {
            if (_leafOwner == null) return;
            // ConvertBack is passed typeof(object) as its target type. Silverlight passes the type
            // of the source property.
            if (_binding.Converter != null) value = _binding.Converter.ConvertBack(value, typeof(object), _binding.ConverterParameter, CultureInfo.CurrentCulture);
            PropertyInfo property = _leafOwner.GetType().GetProperty(_leafName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            if (property != null && property.CanWrite) { property.SetValue(_leafOwner, ValueConversion.ConvertTo(value, property.PropertyType), null); return; }
            var dependencyObject = _leafOwner as DependencyObject;
            DependencyProperty dp = dependencyObject == null ? null : DependencyProperty.Find(_leafOwner.GetType(), _leafName);
            if (dp != null) dependencyObject.SetValue(dp, ValueConversion.ConvertTo(value, dp.PropertyType));
        }

        /// <summary>Sends the target's current value to the source.</summary>
        public void UpdateSource()
        {
            if (_target != null) UpdateSourceFrom(_target.GetValue(_property));
        }
    }

    /// <summary>The usual text conversions between a value and a property's type.</summary>
    internal static class ValueConversion
    {
        public static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (value is string) return Markup.XamlTypeConverter.FromString((string)value, underlying);
            if (underlying.IsEnum) return Enum.ToObject(underlying, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying)) return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            return value;
        }
    }
}

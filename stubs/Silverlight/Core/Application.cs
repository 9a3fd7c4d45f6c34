// Stands in for the Silverlight 5 runtime (System.Windows): the application object, its start-up
// event and root visual, and the styling types (Style, Setter, ResourceDictionary, templates).
using System.Collections.Generic;
using System.Reflection;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class StartupEventArgs : EventArgs
    {
        public StartupEventArgs(IDictionary<string, string> initParams) { InitParams = initParams; }
        public IDictionary<string, string> InitParams { get; private set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        private UIElement _rootVisual;
        private ResourceDictionary _resources;

        public Application() { Current = this; }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get { return _resources ?? (_resources = new ResourceDictionary()); } set { _resources = value; } }

        /// <summary>Set once: the tree the plug-in shows.</summary>
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                if (_rootVisual != null) throw new InvalidOperationException("RootVisual can only be set once.");
                _rootVisual = value;
                LayoutManager.Instance.AddRoot(value);
            }
        }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>What the plug-in does to start the application (the host program calls it).</summary>
        public void Start(IDictionary<string, string> initParams)
        {
            Host.InitParams = initParams;
            var handler = Startup;
            if (handler != null) handler(this, new StartupEventArgs(initParams));
        }

        /// <summary>What the plug-in does with an exception no code caught: true if the application handled it.</summary>
        public bool RaiseUnhandledException(Exception exception)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(exception, false);
            var handler = UnhandledException;
            if (handler != null) handler(this, e);
            return e.Handled;
        }

        /// <summary>What the plug-in does when the host page resizes it: the root visual is laid out at the new size.</summary>
        public void Resize(Size size)
        {
            LayoutManager.Instance.HostSize = size;
            if (_rootVisual != null) _rootVisual.InvalidateMeasure();
        }

        public void Shutdown() { var handler = Exit; if (handler != null) handler(this, EventArgs.Empty); }

        /// <summary>Loads the XAML page stored in an assembly's resources into an existing object.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlReader.LoadComponent(component, resourceLocator);
        }
    }

    public class SilverlightHost
    {
        public IDictionary<string, string> InitParams { get; internal set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Unlike Silverlight, where ResourceDictionary derives from DependencyObject, this stub
    /// derives from Dictionary&lt;object, object&gt;. Read through a Dictionary reference, the base
    /// indexer is used instead of the one below, so it skips the merged dictionaries and throws on
    /// a missing key rather than returning null.
    /// </summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
        private readonly List<ResourceDictionary> _merged = new List<ResourceDictionary>();
        public IList<ResourceDictionary> MergedDictionaries { get { return _merged; } }

        public new object this[object key]
        {
            get { object value; return TryFind(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        internal bool TryFind(object key, out object value)
        {
            if (TryGetValue(key, out value)) return true;
            for (int i = _merged.Count - 1; i >= 0; i--) if (_merged[i].TryFind(key, out value)) return true;
            return false;
        }

        public bool Contains(object key) { object value; return TryFind(key, out value); }
    }

    public sealed class Setter
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class Style
    {
        private readonly List<Setter> _setters = new List<Setter>();
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get { return _setters; } }

        internal void Apply(DependencyObject target)
        {
            if (BasedOn != null) BasedOn.Apply(target);
            foreach (var setter in _setters) target.SetStyleValue(setter.Property, setter.Value);
        }

        internal void Unapply(DependencyObject target)
        {
            for (Style s = this; s != null; s = s.BasedOn) foreach (var setter in s._setters) target.ClearStyleValue(setter.Property);
        }
    }

    /// <summary>A tree of elements made anew for each use; the XAML reader fills in how to build it.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>Builds the tree; the argument is the templated parent (or the data item's presenter).</summary>
        internal Func<DependencyObject, DependencyObject> Build { get; set; }

        internal DependencyObject LoadContentFor(DependencyObject templatedParent)
        {
            return Build == null ? null : Build(templatedParent);
        }
    }

    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() { return LoadContentFor(null); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception exception) { ErrorException = exception; }
        public Exception ErrorException { get; private set; }
    }
}

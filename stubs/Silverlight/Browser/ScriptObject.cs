// Stands in for the Silverlight 5 runtime: System.Windows.Browser.ScriptObject, the plug-in's view of
// a page-script object. Here it is a bag of properties that the host program fills in; a function is
// a property holding a Func<object[], object>, and Invoke calls it.
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public class ScriptObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object GetProperty(string name)
        {
            object value;
            _properties.TryGetValue(name, out value);
            return value;
        }

        public void SetProperty(string name, object value)
        {
            _properties[name] = value;
        }

        public object Invoke(string name, params object[] args)
        {
            var function = GetProperty(name) as Func<object[], object>;
            if (function == null)
                throw new InvalidOperationException("Failed to Invoke: " + name + ".");
            return function(args);
        }
    }
}

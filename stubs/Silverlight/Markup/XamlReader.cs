// Stands in for the Silverlight 5 runtime (System.Windows.Markup): XAML read at run time.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        /// <summary>Each assembly's themes/generic.xaml once read (null when it has none).</summary>
        private static readonly Dictionary<Assembly, ResourceDictionary> Themes = new Dictionary<Assembly, ResourceDictionary>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Load(string xaml)
        {
            // Malformed text throws XmlException from XDocument.Parse here, where Silverlight's
            // XamlReader.Load throws XamlParseException.
            return new XamlBuilder(Assembly.GetCallingAssembly(), null, null, null).BuildRoot(XDocument.Parse(xaml).Root, null);
        }

        /// <summary>Fills an existing object from "/Assembly;component/path.xaml": the root element's attributes and children apply to it.</summary>
        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            string location = resourceLocator.OriginalString.TrimStart('/');
            int split = location.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (split < 0) throw new ArgumentException("Not a component location: " + resourceLocator.OriginalString, "resourceLocator");
            Assembly assembly = XamlBuilder.FindAssembly(location.Substring(0, split));
            if (assembly == null) throw new FileNotFoundException("Assembly not loaded: " + location.Substring(0, split));
            // Skips the 11 characters of ";component/", so "/MyApp;component/Views/Main.xaml"
            // reads the manifest resource named "Views/Main.xaml" (matched ignoring case) from
            // MyApp. Silverlight instead reads the page from the assembly's generated resource
            // bundle.
            new XamlBuilder(assembly, component, null, null).BuildRoot(ReadResource(assembly, location.Substring(split + 11)), component);
        }

        /// <summary>The style for a control type from its assembly's themes/generic.xaml, or null.</summary>
        internal static Style FindThemeStyle(Type key)
        {
            if (key == null) return null;
            ResourceDictionary theme;
            lock (Themes)
            {
                if (!Themes.TryGetValue(key.Assembly, out theme))
                {
                    string name = key.Assembly.IsDynamic ? null : key.Assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("themes/generic.xaml", StringComparison.OrdinalIgnoreCase));
                    theme = name == null ? null : new XamlBuilder(key.Assembly, null, null, null).BuildRoot(ReadResource(key.Assembly, name), null) as ResourceDictionary;
                    Themes[key.Assembly] = theme;
                }
            }
            object style;
            return theme != null && theme.TryFind(key, out style) ? style as Style : null;
        }

        private static XElement ReadResource(Assembly assembly, string logicalName)
        {
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, logicalName, StringComparison.OrdinalIgnoreCase));
            if (name == null) throw new IOException("Resource '" + logicalName + "' is not in " + assembly.GetName().Name + ".");
            using (Stream stream = assembly.GetManifestResourceStream(name)) return XDocument.Load(stream).Root;
        }
    }
}

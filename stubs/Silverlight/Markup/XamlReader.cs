// Stands in for the Silverlight 5 runtime (System.Windows.Markup): XAML read at run time.
using System.Globalization;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            throw new NotSupportedException("XAML loading is not in the stand-in yet.");
        }

        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            throw new NotSupportedException("XAML loading is not in the stand-in yet.");
        }

        /// <summary>The style for a control type from its assembly's themes/generic.xaml, or null.</summary>
        internal static Style FindThemeStyle(Type key)
        {
            return null;
        }
    }

    internal static class XamlTypeConverter
    {
        public static object FromString(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

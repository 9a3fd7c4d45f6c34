// Stands in for the Silverlight 5 runtime (System.Windows.Markup): the text conversions of XAML
// attribute values (numbers, thicknesses, colours and brushes, grid lengths, fonts, path data...).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Markup
{
    internal static class XamlTypeConverter
    {
        /// <summary>Named colours that Silverlight knows beyond those of the Colors class here.</summary>
        private static readonly Dictionary<string, uint> NamedColors = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
        {
            { "Green", 0xFF008000 }, { "Yellow", 0xFFFFFF00 }, { "Orange", 0xFFFFA500 }, { "DarkGray", 0xFFA9A9A9 }, { "Brown", 0xFFA52A2A },
            { "Cyan", 0xFF00FFFF }, { "Magenta", 0xFFFF00FF }, { "Purple", 0xFF800080 }, { "Silver", 0xFFC0C0C0 }, { "Navy", 0xFF000080 },
            { "WhiteSmoke", 0xFFF5F5F5 }, { "Gainsboro", 0xFFDCDCDC }, { "DimGray", 0xFF696969 }, { "SteelBlue", 0xFF4682B4 }, { "LightBlue", 0xFFADD8E6 },
        };

        public static object FromString(string text, Type type)
        {
            return FromString(text, type, null);
        }

        /// <summary>Converts text to a property's type; resolveType reads type names (with their XAML prefixes).</summary>
        internal static object FromString(string text, Type type, Func<string, Type> resolveType)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object)) return text;
            text = text.Trim();
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(double))
            {
                if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return double.NaN;
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Thickness))
            {
                double[] n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(CornerRadius))
            {
                double[] n = Numbers(text);
                return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius { TopLeft = n[0], TopRight = n[1], BottomRight = n[2], BottomLeft = n[3] };
            }
            if (type == typeof(Point)) { double[] n = Numbers(text); return new Point(n[0], n[1]); }
            if (type == typeof(Size)) { double[] n = Numbers(text); return new Size(n[0], n[1]); }
            if (type == typeof(Rect)) { double[] n = Numbers(text); return new Rect(n[0], n[1], n[2], n[3]); }
            if (type == typeof(Color)) return ParseColor(text);
            if (type == typeof(Brush) || type == typeof(SolidColorBrush)) return new SolidColorBrush(ParseColor(text));
            if (type == typeof(FontFamily)) return new FontFamily(text);
            if (type == typeof(FontWeight)) return Named(typeof(FontWeights), text);
            if (type == typeof(FontStyle)) return Named(typeof(FontStyles), text);
            if (type == typeof(FontStretch)) return Named(typeof(FontStretches), text);
            if (type == typeof(Cursor)) return Named(typeof(Cursors), text);
            if (type == typeof(GridLength))
            {
                if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
                if (text.EndsWith("*", StringComparison.Ordinal)) return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
            }
            if (type == typeof(DoubleCollection)) return new DoubleCollection(Numbers(text));
            if (type == typeof(PointCollection))
            {
                double[] n = Numbers(text);
                return new PointCollection(Enumerable.Range(0, n.Length / 2).Select(i => new Point(n[2 * i], n[2 * i + 1])));
            }
            if (type == typeof(Geometry) || type == typeof(PathGeometry)) return ParsePath(text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(Data.PropertyPath)) return new Data.PropertyPath(text);
            if (type == typeof(Type))
            {
                if (resolveType == null) throw new InvalidOperationException("A type name needs its XAML: " + text);
                return resolveType(text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>A value of a static class's property by name (FontWeights.Bold, Cursors.Hand).</summary>
        private static object Named(Type holder, string name)
        {
            PropertyInfo property = holder.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (property == null) throw new FormatException(holder.Name + " has no " + name + ".");
            return property.GetValue(null, null);
        }

        private static Color ParseColor(string text)
        {
            uint argb;
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = text.Substring(1);
                if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
                argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (hex.Length == 6) argb |= 0xFF000000;
            }
            else
            {
                PropertyInfo property = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (property != null) return (Color)property.GetValue(null, null);
                // A colour name that is neither a Colors member here nor in NamedColors throws
                // FormatException. Silverlight XAML accepts the whole set of named colours, such
                // as AliceBlue.
                if (!NamedColors.TryGetValue(text, out argb)) throw new FormatException("Unknown colour " + text + ".");
            }
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>The path mini-language: M, L, H, V, C and Z (upper case absolute, lower case relative).</summary>
        private static PathGeometry ParsePath(string text)
        {
            var geometry = new PathGeometry();
            PathFigure figure = null;
            var tokens = Regex.Matches(text, @"[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?|[A-Za-z]").Cast<Match>().Select(m => m.Value).ToList();
            Point current = new Point();
            char command = 'M';
            int i = 0;
            Func<double> next = () => double.Parse(tokens[i++], NumberStyles.Float, CultureInfo.InvariantCulture);
            while (i < tokens.Count)
            {
                if (char.IsLetter(tokens[i][0])) command = tokens[i++][0];
                bool relative = char.IsLower(command);
                Func<double, double, Point> at = (x, y) => relative ? new Point(current.X + x, current.Y + y) : new Point(x, y);
                switch (char.ToUpperInvariant(command))
                {
                    case 'M':
                        current = at(next(), next());
                        figure = new PathFigure { StartPoint = current };
                        geometry.Figures.Add(figure);
                        command = relative ? 'l' : 'L';
                        break;
                    case 'L': current = at(next(), next()); figure.Segments.Add(new LineSegment { Point = current }); break;
                    case 'H': { double x = next(); current = new Point(relative ? current.X + x : x, current.Y); figure.Segments.Add(new LineSegment { Point = current }); break; }
                    case 'V': { double y = next(); current = new Point(current.X, relative ? current.Y + y : y); figure.Segments.Add(new LineSegment { Point = current }); break; }
                    case 'C':
                        Point p1 = at(next(), next()), p2 = at(next(), next()), p3 = at(next(), next());
                        figure.Segments.Add(new BezierSegment { Point1 = p1, Point2 = p2, Point3 = p3 });
                        current = p3;
                        break;
                    case 'Z': figure.IsClosed = true; current = figure.StartPoint; break;
                    // F0 and F1 set the fill rule in Silverlight. Here the digit after F is
                    // skipped, and the geometry keeps no fill rule.
                    case 'F': i++; break;
                    // Silverlight's path syntax also has Q, S, T and A curves. Here any of them,
                    // in either case, ends up in this branch and throws FormatException.
                    default: throw new FormatException("Path command " + command + " is not in the stand-in.");
                }
            }
            return geometry;
        }
    }
}

/*
 * Reads and writes XAML value types (brushes, thicknesses, points, point and double collections,
 * font stretch, style and weight) as XML content through extension methods on XmlReader and
 * XmlWriter. ReadContentWithType and WriteExtendedValue(object, Type) choose a typed reader or
 * writer from the target type, and hand Guid off to the XmlExtensions class in BRINENOR.Utils.
 * Numbers are parsed and formatted with the invariant culture, so "1.5" round-trips the same way
 * under any locale. Brushes are limited to solid colors: the writer emits a BrushType element
 * followed by a SolidColorBrush element that wraps a Color element, and the brush reader expects
 * that same sequence.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using BRINENOR.Utils;

namespace BRINENOR.Utils.Windows
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Template for XamlReader.Load: the {0} placeholder receives the color text read from the
        /// XML, giving markup for a single solid brush.
        /// </summary>
        private const string SolidColorBrushMarkup =
            "<SolidColorBrush xmlns=\"http://schemas.microsoft.com/client/2007\" Color=\"{0}\"/>";

        /// <summary>
        /// The reader must be positioned on a BrushType element followed by the brush wrapper
        /// element, the layout that WriteExtendedValue(Brush) produces. An empty or non-solid brush
        /// type ends in NotSupportedException, raised after the wrapper's start tag has already
        /// been consumed.
        /// </summary>
        public static Brush ReadContentAsBrush(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            Brush brush = null;
            bool readSolidColorBrush = false;

            // ReadElementContentAsString checks that the current element is named BrushType, with
            // an empty namespace, and moves past its end tag before returning the text.
            string brushTypeAsString = reader.ReadElementContentAsString("BrushType", string.Empty);

            if (!string.IsNullOrWhiteSpace(brushTypeAsString))
            {
                // The writer stores the short word "Solid", which Type.GetType cannot resolve and
                // so returns null; the else branch accepts that word. A resolvable full type name
                // for SolidColorBrush is accepted here as well.
                Type type = Type.GetType(brushTypeAsString);

                if (type != null)
                {
                    readSolidColorBrush = type == typeof(SolidColorBrush);
                }
                else
                {
                    readSolidColorBrush = brushTypeAsString == "Solid";
                }
            }

            // After this start tag the reader sits on the nested Color element that the writer
            // emits, or on plain text inside the wrapper.
            reader.ReadStartElement(); // read <SolidColorBrush> OR <Color>

            if (readSolidColorBrush)
            {
                string colorAsString = null;

                // The writer's form wraps the color in a Color element; otherwise the wrapper's
                // own text content is taken as the color.
                if (reader.Name == "Color")
                {
                    colorAsString = reader.ReadElementContentAsString("Color", string.Empty);
                }
                else
                {
                    colorAsString = reader.ReadContentAsString();
                }

                string markup = string.Format(CultureInfo.InvariantCulture, SolidColorBrushMarkup, colorAsString);

                // The color text is handed to the XAML parser, so any color syntax it accepts (for
                // example "#FFFF0000") becomes a brush with no parsing done here.
                brush = (Brush)XamlReader.Load(markup);
            }
            else
            {
                throw new NotSupportedException("Only solid colors are supported.");
            }

            // Closes the wrapper element. A nested Color element, if present, has already been
            // closed by ReadElementContentAsString.
            reader.ReadEndElement(); // read </SolidColorBrush> OR </Color>

            return brush;
        }

        /// <summary>
        /// Accepts one value for a uniform thickness, or four values in the order left, top, right,
        /// bottom, separated by commas or spaces. For example "1,2 3 4" gives Left 1, Top 2, Right
        /// 3, Bottom 4. Empty text gives a zero thickness, and any other count throws XmlException.
        /// </summary>
        public static Thickness ReadContentAsThickness(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            Thickness returnValue = new Thickness();

            string text = reader.ReadContentAsString();

            if (text != null)
            {
                string[] split = text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                returnValue = ParseThickness(split);
            }

            return returnValue;
        }

        /// <summary>
        /// The text must hold exactly two numbers separated by a comma or a space, matching what
        /// WriteExtendedValue(Point) writes.
        /// </summary>
        public static Point ReadContentAsPoint(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            Point returnValue = new Point();

            string text = reader.ReadContentAsString();
            if (text != null)
            {
                returnValue = ParsePoint(text);
            }

            return returnValue;
        }

        /// <summary>
        /// Parts are split on spaces or commas with empty entries dropped, so "0.5,2  3" yields
        /// 0.5, 2 and 3. A part that is not a number makes double.Parse throw FormatException, and
        /// empty text yields an empty collection.
        /// </summary>
        public static DoubleCollection ReadContentAsDoubleCollection(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            DoubleCollection returnValue = new DoubleCollection();

            string text = reader.ReadContentAsString();
            if (text != null)
            {
                string[] values = text.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);
                if (values != null)
                {
                    foreach (string stringValue in values)
                    {
                        if (stringValue != null)
                        {
                            double doubleValue = double.Parse(stringValue, CultureInfo.InvariantCulture);
                            returnValue.Add(doubleValue);
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Points are separated by semicolons and the two coordinates of each point by a comma or a
        /// space, so "1 2;3 4" yields (1,2) and (3,4). Each piece must parse as a valid point or
        /// XmlException is thrown.
        /// </summary>
        public static PointCollection ReadContentAsPointCollection(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            PointCollection returnValue = new PointCollection();

            string text = reader.ReadContentAsString();
            if (text != null)
            {
                string[] values = text.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (values != null)
                {
                    foreach (string value in values)
                    {
                        returnValue.Add(ParsePoint(value));
                    }
                }
            }

            return returnValue;
        }

        public static FontFamily ReadContentAsFontFamily(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            return new FontFamily(reader.ReadContentAsString());
        }

        /// <summary>
        /// Names are matched case-sensitively. Unrecognized text leaves the default-constructed
        /// FontStretch in place instead of throwing.
        /// </summary>
        public static FontStretch ReadContentAsFontStretch(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            FontStretch returnValue = new FontStretch();

            string text = reader.ReadContentAsString();
            switch (text)
            {
                case "Condensed":
                    returnValue = FontStretches.Condensed;
                    break;
                case "Expanded":
                    returnValue = FontStretches.Expanded;
                    break;
                case "ExtraCondensed":
                    returnValue = FontStretches.ExtraCondensed;
                    break;
                case "ExtraExpanded":
                    returnValue = FontStretches.ExtraExpanded;
                    break;
                case "Normal":
                    returnValue = FontStretches.Normal;
                    break;
                case "SemiCondensed":
                    returnValue = FontStretches.SemiCondensed;
                    break;
                case "SemiExpanded":
                    returnValue = FontStretches.SemiExpanded;
                    break;
                case "UltraCondensed":
                    returnValue = FontStretches.UltraCondensed;
                    break;
                case "UltraExpanded":
                    returnValue = FontStretches.UltraExpanded;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Only "Italic" and "Normal" are recognized, case-sensitively; any other text returns the
        /// default-constructed FontStyle.
        /// </summary>
        public static FontStyle ReadContentAsFontStyle(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            FontStyle returnValue = new FontStyle();

            string text = reader.ReadContentAsString();
            switch (text)
            {
                case "Italic":
                    returnValue = FontStyles.Italic;
                    break;
                case "Normal":
                    returnValue = FontStyles.Normal;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Names are matched case-sensitively against the FontWeights members listed below.
        /// Unmatched text returns the default-constructed FontWeight rather than failing.
        /// </summary>
        public static FontWeight ReadContentAsFontWeight(this XmlReader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");

            FontWeight returnValue = new FontWeight();

            string text = reader.ReadContentAsString();
            switch (text)
            {
                case "Black":
                    returnValue = FontWeights.Black;
                    break;
                case "Bold":
                    returnValue = FontWeights.Bold;
                    break;
                case "ExtraBlack":
                    returnValue = FontWeights.ExtraBlack;
                    break;
                case "ExtraBold":
                    returnValue = FontWeights.ExtraBold;
                    break;
                case "ExtraLight":
                    returnValue = FontWeights.ExtraLight;
                    break;
                case "Light":
                    returnValue = FontWeights.Light;
                    break;
                case "Medium":
                    returnValue = FontWeights.Medium;
                    break;
                case "Normal":
                    returnValue = FontWeights.Normal;
                    break;
                case "SemiBold":
                    returnValue = FontWeights.SemiBold;
                    break;
                case "Thin":
                    returnValue = FontWeights.Thin;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Primitives and enums are parsed from plain text. DateTime, TimeSpan, Guid and the
        /// Windows types go to their dedicated readers, and Brush expects element structure rather
        /// than text. Font types are not dispatched here, and any other type throws
        /// NotSupportedException.
        /// </summary>
        public static object ReadContentWithType(this XmlReader reader, Type targetType)
        {
            Contract.Requires<ArgumentNullException>(reader != null, "Reader cannot be null.");
            Contract.Requires<ArgumentNullException>(targetType != null, "Target type cannot be null.");

            object returnValue = null;

            if (targetType.IsPrimitive || targetType.IsEnum)
            {
                string text = reader.ReadContentAsString();

                if (text != null)
                {
                    if (targetType.IsEnum)
                    {
                        // Enum member names are matched ignoring case, so "red" and "Red" resolve
                        // to the same member.
                        returnValue = Enum.Parse(targetType, text, true);
                    }
                    else
                    {
                        // Converts using the invariant culture, so the text "1.5" becomes the
                        // Double 1.5 even where the locale uses a comma as the decimal separator.
                        returnValue = Convert.ChangeType(text, targetType, CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    // Fallback for null text: returns the type's default value, such as 0 for
                    // Int32 or false for Boolean.
                    returnValue = Activator.CreateInstance(targetType);
                }
            }
            else if (targetType == typeof(DateTime))
            {
                returnValue = reader.ReadContentAsDateTime();
            }
            else if (targetType == typeof(TimeSpan))
            {
                // XmlConvert.ToTimeSpan expects the XML duration format, for example PT1H30M.
                returnValue = XmlConvert.ToTimeSpan(reader.ReadContentAsString());
            }
            else if (targetType == typeof(Guid))
            {
                // Qualified in full because, inside this class, the simple name XmlExtensions
                // resolves to this class instead of the one in BRINENOR.Utils.
                returnValue = BRINENOR.Utils.XmlExtensions.ReadContentAsGuid(reader);
            }
            else if (targetType == typeof(Thickness))
            {
                returnValue = reader.ReadContentAsThickness();
            }
            else if (targetType == typeof(Point))
            {
                returnValue = reader.ReadContentAsPoint();
            }
            else if (targetType == typeof(PointCollection))
            {
                returnValue = reader.ReadContentAsPointCollection();
            }
            else if (targetType == typeof(DoubleCollection))
            {
                returnValue = reader.ReadContentAsDoubleCollection();
            }
            else if (targetType == typeof(Brush))
            {
                returnValue = reader.ReadContentAsBrush();
            }
            else
            {
                throw new NotSupportedException("The target type is not supported.");
            }

            return returnValue;
        }

        /// <summary>
        /// Static contract checking is switched off for this helper. The caller always passes the
        /// result of a split, so the array is never null.
        /// </summary>
        [ContractVerification(false)]
        private static Thickness ParseThickness(string[] stringArray)
        {
            if (stringArray.Length == 0)
            {
                return new Thickness();
            }
            else if (stringArray.Length == 1)
            {
                return new Thickness(double.Parse(stringArray[0], CultureInfo.InvariantCulture));
            }
            else if (stringArray.Length == 4)
            {
                return new Thickness(
                    double.Parse(stringArray[0], CultureInfo.InvariantCulture),
                    double.Parse(stringArray[1], CultureInfo.InvariantCulture),
                    double.Parse(stringArray[2], CultureInfo.InvariantCulture),
                    double.Parse(stringArray[3], CultureInfo.InvariantCulture));
            }
            else
            {
                throw new XmlException("Xml file contains invalid thickness.");
            }
        }

        [ContractVerification(false)]
        private static Point ParsePoint(string pointString)
        {
            // Commas and spaces both separate values and empty entries are dropped, so "3, 4" and
            // "3 4" both give (3,4). One value or three values throw XmlException.
            string[] values = pointString.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (values.Length == 2)
            {
                return new Point
                {
                    X = double.Parse(values[0], CultureInfo.InvariantCulture),
                    Y = double.Parse(values[1], CultureInfo.InvariantCulture)
                };
            }
            else
            {
                throw new XmlException("Xml file contains invalid point.");
            }
        }

        /// <summary>
        /// Writes four space-separated values in left, top, right, bottom order, which the
        /// four-value branch of ReadContentAsThickness reads back. A uniform thickness of 2 is
        /// written as "2 2 2 2".
        /// </summary>
        public static void WriteExtendedValue(this XmlWriter writer, Thickness thickness)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");

            string value = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", thickness.Left, thickness.Top, thickness.Right, thickness.Bottom);
            writer.WriteString(value);
        }

        public static void WriteExtendedValue(this XmlWriter writer, DoubleCollection doubleCollection)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");

            if (doubleCollection != null)
            {
                // Each double is formatted with the invariant culture and the results are joined
                // with spaces, so {0.5, 2} becomes "0.5 2". A null collection writes nothing.
                string[] strings = (from double d in doubleCollection select d.ToString(CultureInfo.InvariantCulture)).ToArray();
                string output = string.Join(" ", strings);

                writer.WriteValue(output);
            }
        }

        public static void WriteExtendedValue(this XmlWriter writer, PointCollection pointCollection)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");

            if (pointCollection != null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                // A semicolon goes only between points, never after the last one, so the text is
                // "1 2;3 4" and its split on ";" yields exactly the points.
                for (int i = 0; i < pointCollection.Count; i++)
                {
                    Point point = pointCollection[i];
                    stringBuilder.Append(point.X.ToString(CultureInfo.InvariantCulture));
                    stringBuilder.Append(" ");
                    stringBuilder.Append(point.Y.ToString(CultureInfo.InvariantCulture));
                    if (i != pointCollection.Count - 1)
                    {
                        stringBuilder.Append(";");
                    }
                }
                writer.WriteString(stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Writes a BrushType element holding "Solid", then a SolidColorBrush element that wraps a
        /// Color element with the color's string form; ReadContentAsBrush consumes this same
        /// sequence. A null brush writes nothing, and any non-solid brush throws
        /// NotSupportedException.
        /// </summary>
        public static void WriteExtendedValue(this XmlWriter writer, Brush brush)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");

            if (brush != null)
            {
                SolidColorBrush solidColorBrush = brush as SolidColorBrush;
                if (solidColorBrush != null)
                {
                    writer.WriteStartElement("BrushType");
                    writer.WriteValue("Solid");
                    writer.WriteEndElement();
                    writer.WriteStartElement("SolidColorBrush");
                    writer.WriteStartElement("Color");
                    writer.WriteValue(solidColorBrush.Color.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else
                {
                    // not supported yet
                    throw new NotSupportedException();
                }
            }
        }

        public static void WriteExtendedValue(this XmlWriter writer, Point point)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");

            string value = string.Format(CultureInfo.InvariantCulture, "{0} {1}", point.X, point.Y);
            writer.WriteString(value);
        }

        /// <summary>
        /// A null value writes nothing for any target type, because handled stays true and the
        /// second block is skipped. Value-type targets are written in the first block.
        /// PointCollection, DoubleCollection and Brush are reached only through the second block,
        /// and any other type throws NotSupportedException.
        /// </summary>
        public static void WriteExtendedValue(this XmlWriter writer, object value, Type targetType)
        {
            Contract.Requires<ArgumentNullException>(writer != null, "Writer cannot be null.");
            Contract.Requires<ArgumentNullException>(targetType != null, "Target type cannot be null.");

            bool handled = true;

            if (value != null)
            {
                if (targetType.IsPrimitive || targetType.IsEnum)
                {
                    // An enum converts to its member name, which ReadContentWithType turns back
                    // into the value with Enum.Parse. Numbers are formatted invariantly.
                    string text = (string)Convert.ChangeType(value, typeof(string), CultureInfo.InvariantCulture);
                    writer.WriteValue(text);
                }
                else if (targetType == typeof(DateTime))
                {
                    // Written through XmlWriter's typed WriteValue, and read back on the other
                    // side by ReadContentAsDateTime.
                    writer.WriteValue((DateTime)value);
                }
                else if (targetType == typeof(TimeSpan))
                {
                    writer.WriteValue((TimeSpan)value);
                }
                else if (targetType == typeof(Guid))
                {
                    // Fully qualified for the same reason as the Guid reader: the simple name
                    // would resolve to this class.
                    BRINENOR.Utils.XmlExtensions.WriteExtendedValue(writer, (Guid)value);
                }
                else if (targetType == typeof(Thickness))
                {
                    writer.WriteExtendedValue((Thickness)value);
                }
                else if (targetType == typeof(Point))
                {
                    writer.WriteExtendedValue((Point)value);
                }
                else
                {
                    handled = false;
                }
            }

            if (!handled)
            {
                if (targetType == typeof(PointCollection))
                {
                    writer.WriteExtendedValue((PointCollection)value);
                }
                else if (targetType == typeof(DoubleCollection))
                {
                    writer.WriteExtendedValue((DoubleCollection)value);
                }
                else if (targetType == typeof(Brush))
                {
                    writer.WriteExtendedValue((Brush)value);
                }
                else
                {
                    throw new NotSupportedException("The target type is not supported.");
                }
            }
        }
    }
}

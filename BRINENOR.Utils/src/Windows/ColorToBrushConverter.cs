using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Represents a value converter that converts <see cref="Color"/> value to <see cref="Brush"/> or a <see cref="String"/> to a <see cref="Brush"/>.
    /// </summary>
    public sealed class ColorToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Any input that cannot be converted returns UnsetValue, so the binding falls back to
            // its FallbackValue or the property default instead of receiving null.
            Object result = DependencyProperty.UnsetValue;
            if (value != null)
            {
                if (value is String)
                {
                    var color = value.ToString();

                    // A null culture also gives UnsetValue, even for well-formed colour text.
                    if (!String.IsNullOrEmpty(color) && culture != null)
                    {
                        if (color[0] == '#')
                        {
                            // Two hex digits can never exceed 255, so a bad character
                            // (FormatException) is the only parse failure expected here.
                            try
                            {
                                // "#AARRGGBB" form. For example, "#80FF0000" gives alpha 0x80
                                // (128) and red 255.
                                if (color.Length == 9)
                                {
                                    Byte a = Byte.Parse(color.Substring(1, 2), System.Globalization.NumberStyles.HexNumber, culture);
                                    Byte r = Byte.Parse(color.Substring(3, 2), System.Globalization.NumberStyles.HexNumber, culture);
                                    Byte g = Byte.Parse(color.Substring(5, 2), System.Globalization.NumberStyles.HexNumber, culture);
                                    Byte b = Byte.Parse(color.Substring(7, 2), System.Globalization.NumberStyles.HexNumber, culture);
                                    result = new SolidColorBrush(Color.FromArgb(a, r, g, b));
                                }

                                else if (color.Length == 7)
                                {
                                    // "#RRGGBB" form, forced to full opacity. Any other length,
                                    // such as "#RGB", matches neither branch and stays UnsetValue.
                                    Byte r = Byte.Parse(color.Substring(1, 2), System.Globalization.NumberStyles.HexNumber, culture);
                                    Byte g = Byte.Parse(color.Substring(3, 2), System.Globalization.NumberStyles.HexNumber, culture);
                                    Byte b = Byte.Parse(color.Substring(5, 2), System.Globalization.NumberStyles.HexNumber, culture);
                                    result = new SolidColorBrush(Color.FromArgb(0xFF, r, g, b));
                                }

                            }

                            catch (FormatException)
                            {
                                //Fail to convert, return unset
                            }

                        }
                    }
                }

                else if (value is Color)
                {
                    result = new SolidColorBrush((Color)value);
                }
            }

            return result;
        }

        /// <summary>
        /// Converting back is not implemented.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Never returns.</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a TwoWay binding using this converter throws when the target changes.
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Windows;
using System.Windows.Data;

namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Represents a value converter that converts a <see cref="Enum"/> value to a <see cref="Boolean"/> that is true when a ConverterParamater matches the <see cref="Enum"/>.
    /// </summary>
    public sealed class EnumBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Object result = DependencyProperty.UnsetValue;
            // A non-string parameter, such as an enum value given directly, leaves the result as
            // UnsetValue.
            var enumString = parameter as String;

            if ((enumString != null) && (value != null))
            {
                var valueType = value.GetType();

                // The name must be defined exactly as written, with matching case. Undefined names
                // and combined flag text such as "A, B" give UnsetValue, not false.
                if (valueType.IsEnum && (Enum.IsDefined(valueType, enumString)))
                {
                    var enumValue = Enum.Parse(valueType, enumString, false);
                    // Both operands are boxed values of the same enum type, so Equals compares
                    // their underlying values.
                    result = Object.Equals(enumValue, value);
                }
            }

            return result;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The value produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Never returns.</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; for example, a checked radio button cannot write the enum value back.
            throw new NotSupportedException();
        }
    }
}

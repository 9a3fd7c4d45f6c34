using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Convert <see cref="System.Windows.Media.Colors.White"/> to <see cref="System.Windows.Media.Colors.LightGray"/> for a <see cref="System.Windows.Media.SolidColorBrush"/>.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Instantiated by xaml consumers.")]
    public sealed class NotWhiteBrushConverter 
        : IValueConverter
    {
        /// <summary>
        /// Converts <see cref="System.Windows.Media.Colors.White"/> to <see cref="System.Windows.Media.Colors.LightGray"/>.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Result value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a SolidColorBrush yields UnsetValue.
            object result = DependencyProperty.UnsetValue;

            var source = value as SolidColorBrush;
            if (source != null)
            {
                // A white brush is replaced by a LightGray copy, so the incoming brush, which may
                // be shared, is left as it is.
                if (source.Color == Colors.White)
                {
                    value = new SolidColorBrush(Colors.LightGray) { Opacity = source.Opacity };
                }

                result = value;
            }

            return result;
        }

        /// <summary>
        /// Converts <paramref name="value"/> back.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Result value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the value unchanged, so a white brush that was turned gray is not turned
            // back.
            return value;
        }
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;


namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Convert <see cref="System.Windows.Media.Imaging.BitmapImage"/> from <see cref="System.Uri"/>.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Instantiate by Xaml consumers.")]
    public sealed class UriToBitmapImageConverter
        : IValueConverter
    {
        /// <summary>
        /// Converts <see cref="System.Windows.Media.Imaging.BitmapImage"/> from <see cref="System.Uri"/> <paramref name="value"/>.
        /// </summary>
        /// <param name="value">Original value.</param>
        /// <param name="targetType">Target type, must be <see cref="System.Windows.Media.Imaging.BitmapImage"/>.</param>
        /// <param name="parameter">Parameters.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a Uri, including a string holding an address, yields
            // UnsetValue. The binding then falls back to its fallback or default value.
            object result = DependencyProperty.UnsetValue;

            var source = value as Uri;
            if (source != null)
            {
                // A new BitmapImage is created on every conversion.
                result = new BitmapImage(source);
            }

            return result;
        }

        /// <summary>
        /// Not supported at the moment.
        /// </summary>
        /// <param name="value">Original value.</param>
        /// <param name="targetType">Target type, must be <see cref="System.Windows.Media.Imaging.BitmapImage"/>.</param>
        /// <param name="parameter">Parameters.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Converted value.</returns>
        /// <exception cref="System.NotImplementedException">ConvertBack is not supported.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws for any two-way binding, so bind this converter one way only.
            throw new NotImplementedException();
        }
    }
}

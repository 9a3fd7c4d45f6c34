using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Diagnostics.Contracts;


namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Convert <see cref="System.Windows.Visibility.Visible"/> when <see langword="true"/>, 
    /// <see cref="System.Windows.Visibility.Collapsed"/> when <see langword="false"/>.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Instantiate by Xaml consumers.")]
    [ContractVerification(false)]
    public sealed class VisibleWhenTrueConverter
        : IValueConverter
    {
        /// <summary>
        /// Converts <paramref name="value"/>.
        /// </summary>
        /// <param name="value">Original value.</param>
        /// <param name="targetType">Target type, must be <see cref="System.Windows.Visibility"/>.</param>
        /// <param name="parameter">Parameters.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed bool is converted: true gives Visible, false gives Collapsed. Null or
            // any other type, including the string "True", yields UnsetValue.
            object result = DependencyProperty.UnsetValue;

            if (value != null)
            {
                Type valueType = value.GetType();
                if (valueType == typeof(bool))
                {
                    var source = (bool)value;
                    result = source ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts <paramref name="value"/> back.
        /// </summary>
        /// <param name="value">Original value.</param>
        /// <param name="targetType">Target type, must be <see cref="System.Windows.Visibility"/>.</param>
        /// <param name="parameter">Parameters.</param>
        /// <param name="culture">Culture</param>
        /// <returns>Converted value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visible gives true and Collapsed gives false. Null or a value that is not a
            // Visibility yields UnsetValue, so the source is left unchanged.
            object result = DependencyProperty.UnsetValue;

            if (value != null)
            {
                Type valueType = value.GetType();
                if (valueType == typeof(Visibility))
                {
                    var source = (Visibility)value;
                    result = (source == Visibility.Visible) ? true : false;
                }
            }

            return result;
        }
    }
}

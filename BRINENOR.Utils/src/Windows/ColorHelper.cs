using System;
using System.Windows.Media;
using System.Diagnostics.Contracts;

namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// Provides static helper methods for handling <see cref="Color"/> operations.
    /// </summary>
    public static class ColorHelper
    {
        #region Members

        private static readonly Random _random = new Random();

        #endregion
        #region Methods

        /// <summary>
        /// Creates a <see cref="Color"/> that is randomized.
        /// </summary>
        /// <returns>The <see cref="Color"/> instance.</returns>
        public static Color CreateRandomColor()
        {
            // Full saturation and 0.8 brightness give strong, not fully bright colours.
            return CreateRandomColor(1, 0.8);
        }

        /// <summary>
        /// Creates a <see cref="Color"/> that is randomized.
        /// </summary>
        /// <param name="saturation">The saturation between zero and one.</param>
        /// <param name="brightness">The brightness between zero and one.</param>
        /// <returns>The <see cref="Color"/> instance.</returns>
        public static Color CreateRandomColor(double saturation, double brightness)
        {
            // Preconditions
            Contract.Requires<ArgumentException>(saturation > 0, "Saturation must be between zero and one.");
            // Zero is rejected for both values even though the message says between zero and one.
            Contract.Requires<ArgumentException>(saturation <= 1, "Saturation must be between zero and one.");
            Contract.Requires<ArgumentException>(brightness > 0, "Brightness must be between zero and one.");
            Contract.Requires<ArgumentException>(brightness <= 1, "Brightness must be between zero and one.");

            // Fun with randoms!
            double hue = _random.NextDouble() * 360.0;
            // HSV to RGB: hue in [0, 360) picks a 60 degree sector, hueFraction is the position inside
            // it. Example: hue 150, s 1, v 0.8 gives sector 2, hueFraction 0.5, p 0, t 0.4, so RGB is
            // 0, 0.8, 0.4.
            int hueSector = (int)(hue / 60.0);
            double hueFraction = (hue / 60.0) - hueSector;
            double p = brightness * (1 - saturation);
            double q = brightness * (1 - saturation * (hueFraction));
            double t = brightness * (1 - saturation * (1 - (hueFraction)));

            // Colours
            double red = 0, green = 0, blue = 0;

            switch (hueSector)
            {
                case 1:
                    red = q;
                    green = brightness;
                    blue = p;
                    break;

                case 2:
                    red = p;
                    green = brightness;
                    blue = t;
                    break;

                case 3:
                    red = p;
                    green = q;
                    blue = brightness;
                    break;

                case 4:
                    red = t;
                    green = p;
                    blue = brightness;
                    break;

                case 5:
                    red = brightness;
                    green = p;
                    blue = q;
                    break;

                // Sector 0, hue below 60.
                default:
                    red = brightness;
                    green = t;
                    blue = p;
                    break;
            }

            Byte opacityByte = 255;
            // Channel values lie in [0, 1], so the product stays within 0 to 255 and truncates;
            // 0.8 becomes 204.
            Byte redByte = (Byte)(red * 255);
            Byte greenByte = (Byte)(green * 255);
            Byte blueByte = (Byte)(blue * 255);

            return Color.FromArgb(opacityByte, redByte, greenByte, blueByte);
        }

        #endregion
    }
}

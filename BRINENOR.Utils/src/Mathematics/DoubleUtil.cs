using System;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Utils.Mathematics
{
    /// <summary>
    /// Provides utility methods to compare doubles.
    /// </summary>
    public static class DoubleUtil
    {
        /// <summary>
        /// Determines whether the break-out difference between the parameter <paramref name="first"/> and <paramref name="second"/> is smaller than the given <paramref name="failure"/>.
        /// </summary>
        /// <remarks>
        /// This method is exact by its definition. 
        /// </remarks>
        /// <example>
        /// Sometimes it might be desirable to check whether the difference of the given parameters exceeds a user handled failure, therefore the method offers an extra <paramref name="failure"/> parameter,
        /// that indicates the associated number, the difference of the given numbers must be smaller than to be considered equal.
        /// </example>
        /// <param name="first">First double.</param>
        /// <param name="second">Second double.</param>
        /// <param name="failure">Preciseness of both doubles.</param>
        /// <returns><c>true</c>, if both doubles are equal, otherwise <c>false</c>.</returns>
        public static bool AreClose(double first, double second, double failure)
        {
            // In case they are Infinities (then epsilon check does not work)
            if (first == second)
            {
                // Equal infinities make the subtraction below NaN, so they are accepted here
                // first. A failure of zero or below therefore still accepts exactly equal values,
                // and nothing else.
                return true;
            }

            double difference = first - second;
            // The comparison is strict, so a difference exactly equal to failure counts as not
            // close. NaN in any argument makes it false.
            return Math.Abs(difference) < failure;
        }

        /// <summary>
        /// Determines whether this instance and a specified <paramref name="second"/> Vector2 instance are equal depending on the given <paramref name="failure"/>.
        /// </summary>
        /// <remarks>
        /// This method is exact by its definition. 
        /// </remarks>
        /// <example>
        /// Sometimes it might be desirable to check whether the difference of the given parameters exceeds a user handled failure, therefore the method offers an extra <paramref name="failure"/> parameter,
        /// that indicates the associated number, the difference of the given numbers must be smaller than to be considered equal.
        /// </example>
        /// <param name="first">First Vector2.</param>
        /// <param name="second">Second Vector2.</param>
        /// <param name="failure">Preciseness of both Vector2s.</param>
        /// <returns><c>true</c>, if both Vector2s are equal, otherwise <c>false</c>.</returns>
        public static bool AreClose(Vector2 first, Vector2 second, double failure)
        {
            // Both components must pass independently with the same tolerance. This is a per-axis
            // test, not a distance check, so the diagonal gap can be up to about 1.41 times
            // failure.
            return AreClose(first.X, second.X, failure) && AreClose(first.Y, second.Y, failure);
        }

        /// <summary>
        /// Determines whether this instance and a specified <paramref name="second"/> Point instance are equal depending on the given <paramref name="failure"/>.
        /// </summary>
        /// <remarks>
        /// This method is exact by its definition. 
        /// </remarks>
        /// <example>
        /// Sometimes it might be desirable to check whether the difference of the given parameters exceeds a user handled failure, therefore the method offers an extra <paramref name="failure"/> parameter,
        /// that indicates the associated number, the difference of the given numbers must be smaller than to be considered equal.
        /// </example>
        /// <param name="first">First Point.</param>
        /// <param name="second">Second Point.</param>
        /// <param name="failure">Preciseness of both Points.</param>
        /// <returns><c>true</c>, if both Points are equal, otherwise <c>false</c>.</returns>
        public static bool AreClose(Point first, Point second, double failure)
        {
            // Both coordinates must pass independently with the same tolerance. The Y check is
            // skipped once X fails.
            return AreClose(first.X, second.X, failure) && AreClose(first.Y, second.Y, failure);
        }

        /// <summary>
        /// Determines whether this instance and a specified <paramref name="second"/> Size instance are equal depending on the given <paramref name="failure"/>.
        /// </summary>
        /// <remarks>
        /// This method is exact by its definition. 
        /// </remarks>
        /// <example>
        /// Sometimes it might be desirable to check whether the difference of the given parameters exceeds a user handled failure, therefore the method offers an extra <paramref name="failure"/> parameter,
        /// that indicates the associated number, the difference of the given numbers must be smaller than to be considered equal.
        /// </example>
        /// <param name="first">First Size.</param>
        /// <param name="second">Second Size.</param>
        /// <param name="failure">Preciseness of both Sizes.</param>
        /// <returns><c>true</c>, if both Sizes are equal, otherwise <c>false</c>.</returns>
        public static bool AreClose(Size first, Size second, double failure)
        {
            // Width and height are each compared with the same tolerance, and both must pass.
            return AreClose(first.Width, second.Width, failure) && AreClose(first.Height, second.Height, failure);
        }

        /// <summary>
        /// Determines whether ONE (!) of the given parameters (1st or 2nd) is greater or smaller than the other by EPSILON (<see cref="double.Epsilon"/>) or 10 times EPSILON respectively.
        /// </summary>
        /// <example><para>Using Epsilon (AreCloseOrig) for the DirectX Coordinate System only works in the first subpixel. Consider the following values:</para>
        /// <para>1st: 1.11090476190476, 2nd: 1.10830476190476. They only differ in several precision digits. 
        /// Using Silverlight Grid System(0.5 pixel distance to 1 pixel box) test fails. We cannot stick at the first pixel (0-1). We need to ZOOM IN to see if they are really equal. At the half pixel.
        /// </para></example>
        /// <remarks>
        /// This method is inexact.
        /// It is recommended to only compare natural numbers with this method.
        /// </remarks>
        /// <param name="first">First number.</param>
        /// <param name="second">Second number.</param>
        /// <returns><c>true</c>, if one (!) of the given parameters (first or second) is greater or smaller than the other by <see cref="double.Epsilon"/> or 10 times <see cref="double.Epsilon"/> respectively, otherwise <c>false</c>.</returns>
        public static bool AreClose(double first, double second)
        {
            // In case they are Infinities (then epsilon check does not work)
            if (first == second)
            {
                // Equal infinities would give an infinite delta and an infinite tolerance, so they
                // must be accepted here. This also accepts 0 and -0 as equal.
                return true;
            }
            // This computes (|first| + |second| + 10) * epsilon
            const double machineEpsilon = 2.220446049250313e-16;
            // The tolerance grows with the magnitudes: (|first| + |second| + 10) times the gap
            // between 1.0 and the next larger double, which is far larger than double.Epsilon. For
            // first = 1 and second = 1 + 1e-15 it is 12 * 2.22e-16 = 2.66e-15, so the delta of
            // 1e-15 counts as close. The constant 10 keeps a usable tolerance of about 2.2e-15
            // when both values are near zero.
            double eps = (Math.Abs(first) + Math.Abs(second) + 10.0) * machineEpsilon;
            double delta = first - second;
            // NaN on either side makes the delta NaN and this comparison false, so NaN is never
            // close to anything. Opposite infinities give an infinite delta and an infinite eps,
            // and infinity < infinity is false.
            return Math.Abs(delta) < eps;
        }

        /// <summary>
        /// Determines whether the first of the given Vector2s is greater or smaller than the other Vector2 by EPSILON (<see cref="double.Epsilon"/>) or 10 times EPSILON respectively.
        /// </summary>
        /// <example><para>Using Epsilon (AreCloseOrig) for the DirectX Coordinate System only works in the first subpixel. Consider the following values:</para>
        /// <para>1st: 1.11090476190476, 2nd: 1.10830476190476. They only differ in several precision digits. 
        /// Using Silverlight Grid System(0.5 pixel distance to 1 pixel box) test fails. We cannot stick at the first pixel (0-1). We need to ZOOM IN to see if they are really equal. At the half pixel.
        /// </para></example>
        /// <remarks>
        /// This method is inexact.
        /// It is recommended to only compare natural numbers with this method.
        /// </remarks>
        /// <param name="first">First Vector2.</param>
        /// <param name="second">Second Vector2.</param>
        /// <returns><c>true</c>, if one (!) of the given parameters (first or second) is greater or smaller than the other by <see cref="double.Epsilon"/> or 10 times <see cref="double.Epsilon"/> respectively, otherwise <c>false</c>.</returns>
        public static bool AreClose(Vector2 first, Vector2 second)
        {
            // Each component gets its own tolerance scaled from that component's magnitudes, so a
            // large X does not loosen the Y check.
            return AreClose(first.X, second.X) && AreClose(first.Y, second.Y);
        }

        /// <summary>
        /// Determines whether the first of the given Points is greater or smaller than the other Point by EPSILON (<see cref="double.Epsilon"/>) or 10 times EPSILON respectively.
        /// </summary>
        /// <example><para>Using Epsilon (AreCloseOrig) for the DirectX Coordinate System only works in the first subpixel. Consider the following values:</para>
        /// <para>1st: 1.11090476190476, 2nd: 1.10830476190476. They only differ in several precision digits. 
        /// Using Silverlight Grid System(0.5 pixel distance to 1 pixel box) test fails. We cannot stick at the first pixel (0-1). We need to ZOOM IN to see if they are really equal. At the half pixel.
        /// </para></example>
        /// <remarks>
        /// This method is inexact.
        /// It is recommended to only compare natural numbers with this method.
        /// </remarks>
        /// <param name="first">First Point.</param>
        /// <param name="second">Second Point.</param>
        /// <returns><c>true</c>, if one (!) of the given parameters (first or second) is greater or smaller than the other by <see cref="double.Epsilon"/> or 10 times <see cref="double.Epsilon"/> respectively, otherwise <c>false</c>.</returns>
        public static bool AreClose(Point first, Point second)
        {
            // Each coordinate is scaled by its own magnitudes, and both must pass. A NaN
            // coordinate makes the points never close.
            return AreClose(first.X, second.X) && AreClose(first.Y, second.Y);
        }

        /// <summary>
        /// Determines whether the first of the given Sizes is greater or smaller than the other Size by EPSILON (<see cref="double.Epsilon"/>) or 10 times EPSILON respectively.
        /// </summary>
        /// <example><para>Using Epsilon (AreCloseOrig) for the DirectX Coordinate System only works in the first subpixel. Consider the following values:</para>
        /// <para>1st: 1.11090476190476, 2nd: 1.10830476190476. They only differ in several precision digits. 
        /// Using Silverlight Grid System(0.5 pixel distance to 1 pixel box) test fails. We cannot stick at the first pixel (0-1). We need to ZOOM IN to see if they are really equal. At the half pixel.
        /// </para></example>
        /// <remarks>
        /// This method is inexact.
        /// It is recommended to only compare natural numbers with this method.
        /// </remarks>
        /// <param name="first">First Size.</param>
        /// <param name="second">Second Size.</param>
        /// <returns><c>true</c>, if one (!) of the given parameters (first or second) is greater or smaller than the other by <see cref="double.Epsilon"/> or 10 times <see cref="double.Epsilon"/> respectively, otherwise <c>false</c>.</returns>
        public static bool AreClose(Size first, Size second)
        {
            // Width and height each use a tolerance scaled from their own values, and both must
            // pass.
            return AreClose(first.Width, second.Width) && AreClose(first.Height, second.Height);
        }

        /// <summary>
        /// Rounds down to the next lower multiple of <paramref name="factor"/>.
        /// </summary>
        /// <example>
        /// RoundToTickMark(1.12,.2)
        /// 
        /// would Round to
        /// 
        /// RoundToTickMark(1.12,.2) == 1.0
        /// RoundToTickMark(1.12,.2) != 1.2
        /// 
        /// RoundToTickMark(1.12,.05)
        /// 
        /// would Round to
        /// 
        /// RoundToTickMark(1.12,.05) == 1.10
        /// RoundToTickMark(1.12,.05) != 1.15
        /// 
        /// RoundToTickMark(1.12,.1)
        /// 
        /// would Round to
        /// 
        /// RoundToTickMark(1.12,.1) == 1.10
        /// RoundToTickMark(1.12,.1) != 1.20
        /// 
        /// </example>
        /// <param name="value">Raw Value to be rounded to nearest tick mark</param>
        /// <param name="factor">Distance between each tick mark</param>
        /// <returns>The value rounded to the nearest tick mark</returns>
        public static double RoundToMultipleOf(double value, double factor)
        {
            // Zero would divide by zero and a negative step would reverse the rounding direction.
            // A NaN factor also fails this check.
            Contract.Requires<ArgumentException>(factor > default(double), "Factor must greater be than zero.");

            // Negative values that are not exact multiples are shifted down by one step,
            // so that the truncation below rounds them down as well. A quotient within rounding
            // error of a whole number counts as an exact multiple (0.3 / 0.1 is 2.9999999999999996).
            if (value < default(double) && !AreClose(value / factor, Math.Round(value / factor)))
            {
                // Shifting by one step moves truncation toward zero into rounding down. For -1.12
                // and 0.2 the value becomes -1.32, the quotient -6.6 truncates to -6, and the
                // result is -1.2. Without the shift the result would be -1.0, which lies above the
                // input.
                value -= factor;
            }

            // The cast truncates toward zero, which rounds down only for non-negative quotients;
            // the shift above covers negative ones. The quotient must fit in an int. For 1.12 and
            // 0.2 the quotient is 5.6, giving index 5 and result 1.0. A quotient close to a whole
            // number is taken as that number.
            double quotient = value / factor;
            int roundIndex = (int)(AreClose(quotient, Math.Round(quotient)) ? Math.Round(quotient) : quotient);
            // The result is index times factor, so it can carry floating-point error; for a factor
            // of 0.1 it need not be the shortest decimal value.
            return roundIndex * factor;
        }
    }
}

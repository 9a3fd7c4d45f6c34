using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Media;

namespace BRINENOR.Utils
{
    /// <summary>
    /// You can use this class to compare objects semantically using their values.
    /// </summary>
    public static class AdvancedObjectComparer
    {
        /// <summary>
        /// Compares each element in their assigned order.
        /// Equal elements where sorted differently are considered different.
        /// </summary>
        /// <param name="lhs">The left-hand side.</param>
        /// <param name="rhs">The right-hand side.</param>
        public static bool AreEquals(IEnumerable lhs, IEnumerable rhs)
        {
            // Two nulls are equal; exactly one null is not.
            if (rhs == null && lhs == null) return true;
            if (rhs == null || lhs == null) return false;

            var isEquals = true;
            var lhsList = new List<object>();
            var rhsList = new List<object>();
            // Both sequences are materialized so their counts can be compared and their elements
            // indexed.
            lhs.Foreach(x => lhsList.Add(x));
            rhs.Foreach(x => rhsList.Add(x));
            if (lhsList.Count == rhsList.Count)
            {
                for (var i = 0; i < lhsList.Count && isEquals != false; i++)
                    if (!Equals(lhsList[i], rhsList[i])) isEquals = false;
            }
            else
                isEquals = false;

            return isEquals;
        }

        /// <summary>
        /// Compares the elements regardless of their order.
        /// Each element on the left-hand side must have its own equal element on the right-hand side.
        /// </summary>
        /// <param name="lhs">The left-hand side.</param>
        /// <param name="rhs">The right-hand side.</param>
        public static bool AreEqualsUnsorted(IEnumerable lhs, IEnumerable rhs)
        {
            if (rhs == null && lhs == null) return true;
            if (rhs == null || lhs == null) return false;

            var isEquals = true;
            var lhsList = new List<object>();
            var rhsList = new List<object>();
            lhs.Foreach(x => lhsList.Add(x));
            rhs.Foreach(x => rhsList.Add(x));
            if (lhsList.Count == rhsList.Count)
            {
                // Each matched element is removed from a copy, so duplicates must appear equally
                // often on both sides: [a,a,b] does not match [a,b,b].
                IList<object> clone = new List<object>(rhsList);

                for (var i = 0; i < lhsList.Count && isEquals != false; i++)
                {
                    var removed = false;
                    for (var j = 0; j < clone.Count; j++)
                        if (Equals(lhsList[i], clone[j]))
                        {
                            clone.RemoveAt(j);

                            removed = true;

                            break;
                        }

                    isEquals = removed;
                }
            }
            else
                isEquals = false;

            return isEquals;
        }

        /// <summary>
        /// Compares brushes. Works for SolidColorBrushes only; otherwise returns false unless both are null.
        /// </summary>
        public static bool AreEquals(Brush lhs, Brush rhs)
        {
            var isEquals = false;
            if (lhs == null && rhs == null) isEquals = true;
            else if (lhs != null && rhs != null)
            {
                var lhsSolid = lhs as SolidColorBrush;
                var rhsSolid = rhs as SolidColorBrush;
                if (lhsSolid != null && rhsSolid != null && lhsSolid.Color == rhsSolid.Color)
                    isEquals = true;
            }

            return isEquals;
        }

        /// <summary>
        /// Compares font families by their source.
        /// </summary>
        public static bool AreEquals(FontFamily lhs, FontFamily rhs)
        {
            var isEquals = false;
            if (lhs == null && rhs == null || lhs != null && rhs != null && lhs.Source == rhs.Source)
                isEquals = true;

            return isEquals;
        }

        /// <summary>
        /// Compares text decorations. Returns true when both are null or both are not null.
        /// </summary>
        public static bool AreEquals(TextDecorationCollection lhs, TextDecorationCollection rhs)
        {
            var isEquals = false;
            if (lhs == null && rhs == null || lhs != null && rhs != null) isEquals = true;

            return isEquals;
        }

        /// <summary>
        /// Casts the specified arguments to known types and passes them to the appropriate overload method
        /// thus ensuring polymorphism; otherwise uses object.Equals().
        /// </summary>
        public static bool AreEquals(object lhs, object rhs)
        {
            // Text decorations are checked before IEnumerable because a collection would otherwise
            // be compared element by element.
            var lhsTextDec = lhs as TextDecorationCollection;
            var rhsTextDec = rhs as TextDecorationCollection;
            if (lhsTextDec != null && rhsTextDec != null) return AreEquals(lhsTextDec, rhsTextDec);

            var lhsEnum = lhs as IEnumerable;
            var rhsEnum = rhs as IEnumerable;
            if (lhsEnum != null && rhsEnum != null) return AreEquals(lhsEnum, rhsEnum);

            var lhsBrush = lhs as Brush;
            var rhsBrush = rhs as Brush;
            if (lhsBrush != null && rhsBrush != null) return AreEquals(lhsBrush, rhsBrush);

            var lhsFont = lhs as FontFamily;
            var rhsFont = rhs as FontFamily;
            if (lhsFont != null && rhsFont != null) return AreEquals(lhsFont, rhsFont);

            // Mixed types, and the case where one side is null, fall through to object.Equals.
            return Equals(lhs, rhs);
        }
    }
}

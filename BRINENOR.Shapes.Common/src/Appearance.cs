/*
 * Captures a shape's visual styling (brushes, border, font and text layout) as one value that can
 * be compared with another. The constructor copies every setting from an IShape and clones the
 * dash array so the snapshot has its own collection; brushes, font family and decorations stay
 * shared references. Equals checks the properties one after another through AdvancedObjectComparer
 * and stops at the first mismatch, and the == and != operators route to it. IDiagram's
 * ShapeAppearanceChanged event carries one of these as the old value.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Media;
using BRINENOR.Utils;

namespace BRINENOR.Shapes.Common
{
    /// <summary>
    /// A mutable struct: assigning it copies the property values, but reference-typed ones such as
    /// brushes still point at the same objects as the source.
    /// </summary>
    public struct Appearance : IEquatable<Appearance>
    {
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        /// <summary>
        /// Holds the border dash pattern; the constructor stores a clone here rather than the
        /// shape's own collection.
        /// </summary>
        public DoubleCollection BorderDashArray { get; set; }
        public Brush Foreground { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontStretch FontStretch { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }

        /// <summary>
        /// Chains to this() so every field starts at its default before the copies below, as a
        /// struct constructor must assign all fields.
        /// </summary>
        public Appearance(IShape shape)
            : this()
        {
            // With Code Contracts rewriting, a null shape is rejected with ArgumentNullException
            // before any property is read.
            Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");

            Background = shape.Background;
            // Cloned so later edits to the shape's dash collection don't reach this snapshot; the
            // shape's BorderDashArray must be non-null here or the call throws.
            BorderDashArray = shape.BorderDashArray.Clone();
            BorderBrush = shape.BorderBrush;
            BorderThickness = shape.BorderThickness;
            FontFamily = shape.FontFamily;
            FontSize = shape.FontSize;
            FontStretch = shape.FontStretch;
            FontStyle = shape.FontStyle;
            FontWeight = shape.FontWeight;
            Foreground = shape.Foreground;
            TextAlignment = shape.TextAlignment;
            TextDecorations = shape.TextDecorations;
            TextWrapping = shape.TextWrapping;
        }

        #region Equality overrides

        /// <summary>
        /// Only a boxed Appearance can be equal; null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj is Appearance)
            {
                result = Equals((Appearance)obj);
            }

            return result;
        }

        /// <summary>
        /// Compares field by field with AdvancedObjectComparer in a fixed order; once a pair
        /// differs, result stays false and later fields are not examined.
        /// </summary>
        public bool Equals(Appearance other)
        {
            bool result = AdvancedObjectComparer.AreEquals(Background, other.Background);

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(BorderBrush, other.BorderBrush);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(BorderDashArray, other.BorderDashArray);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(BorderThickness, other.BorderThickness);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(FontFamily, other.FontFamily);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(FontSize, other.FontSize);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(FontStretch, other.FontStretch);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(FontStyle, other.FontStyle);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(FontWeight, other.FontWeight);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(Foreground, other.Foreground);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(TextDecorations, other.TextDecorations);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(TextAlignment, other.TextAlignment);
            }

            if (result)
            {
                result = AdvancedObjectComparer.AreEquals(TextWrapping, other.TextWrapping);
            }

            return result;
        }

        /// <summary>
        /// Starts from 123 and XORs in the hash of each reference-typed property that is non-null,
        /// then the font size, stretch, weight and text layout values; a null property contributes
        /// nothing.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 123;

            if (Background != null)
            {
                hashCode ^= Background.GetHashCode();
            }

            if (BorderBrush != null)
            {
                hashCode ^= BorderBrush.GetHashCode();
            }

            if (BorderDashArray != null)
            {
                hashCode ^= BorderDashArray.GetHashCode();
            }

            if (FontFamily != null)
            {
                hashCode ^= FontFamily.GetHashCode();
            }

            if (Foreground != null)
            {
                hashCode ^= Foreground.GetHashCode();
            }

            if (TextDecorations != null)
            {
                hashCode ^= TextDecorations.GetHashCode();
            }

            hashCode ^= FontSize.GetHashCode();
            hashCode ^= FontStretch.GetHashCode();
            hashCode ^= FontStretch.GetHashCode();
            hashCode ^= FontWeight.GetHashCode();
            hashCode ^= TextAlignment.GetHashCode();
            hashCode ^= TextWrapping.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// Both operators delegate to Equals(Appearance), so == compares values, not identity.
        /// </summary>
        public static bool operator ==(Appearance value1, Appearance value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(Appearance value1, Appearance value2)
        {
            return !value1.Equals(value2);
        }

        #endregion
    }
}

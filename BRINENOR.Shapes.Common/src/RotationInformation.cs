/*
 * An immutable value that describes a rotation by an angle in degrees around a center point. The
 * constructor precomputes the radian value, its sine and its cosine so callers can reuse them.
 * Equality and hashing consider only the degree and the center, since the other fields are derived
 * from the degree.
 */
namespace BRINENOR.Shapes.Common
{
    using System;
    using System.Windows;
    using BRINENOR.Utils.Mathematics;

    public struct RotationInformation : IEquatable<RotationInformation>
    {
        private readonly double _degree;
        private readonly double _radian;
        private readonly double _radianCos;
        private readonly double _radianSin;
        private readonly Point _center;

        public double Degree
        {
            get
            {
                return _degree;
            }
        }

        public double Radian
        {
            get
            {
                return _radian;
            }
        }

        public double RadianCos
        {
            get
            {
                return _radianCos;
            }
        }

        public double RadianSin
        {
            get
            {
                return _radianSin;
            }
        }

        public Point Center
        {
            get
            {
                return _center;
            }
        }

        /// <summary>
        /// Sine and cosine read Radian, so _radian must be assigned first. For 90 degrees, Radian
        /// is π/2, the sine is 1 and the cosine is a tiny nonzero double rather than exactly 0.
        /// </summary>
        public RotationInformation(Point center, double degree)
            : this()
        {
            _degree = degree;
            _radian = MathExtensions.ToRad(degree);
            _radianSin = Math.Sin(Radian);
            _radianCos = Math.Cos(Radian);
            _center = center;
        }

        public override bool Equals(object obj)
        {
            bool areEqual = false;
            if (obj is RotationInformation)
            {
                areEqual = Equals((RotationInformation)obj);
            }
            return areEqual;
        }

        public bool Equals(RotationInformation other)
        {
            // Degrees are compared exactly, so 0 and 360 count as different rotations even though
            // they turn shapes the same way.
            return Degree == other.Degree && Center == other.Center;
        }

        public override int GetHashCode()
        {
            // Built from the same two fields as Equals, so equal values always produce equal
            // hashes.
            return Degree.GetHashCode() ^ Center.GetHashCode();
        }

        public static bool operator ==(RotationInformation left, RotationInformation right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(RotationInformation left, RotationInformation right)
        {
            return !left.Equals(right);
        }
    }
}

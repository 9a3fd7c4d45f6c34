using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Paths
{
	/// <summary>
	/// Some extension methods.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Checks whether the specified value is an actual number.
		/// It returns <see langword="false" />, if the value is NaN or Infinity.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>"true" <see langword="false" />, if the value is NaN or Infinity, <see langword="true" /> otherwise.</returns>
		public static bool IsNumber(this double value)
		{
			// Both NaN and either infinity count as not a number.
			return !Double.IsInfinity(value) && !Double.IsNaN(value);
		}

		/// <summary>
		/// Checks whether the specified value is an actual number.
		/// It returns <see langword="false" />, if the value is NaN or Infinity.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>"true" <see langword="false" />, if the value is NaN or Infinity, <see langword="true" /> otherwise.</returns>
		public static bool IsNumber(this float value)
		{
			return !Single.IsInfinity(value) && !Single.IsNaN(value);
		}

		/// <summary>
		/// Gets the length of this line between point1 and point2.
		/// </summary>
		/// <param name="lhs">The first point.</param>
		/// <param name="rhs">The other point.</param>
		public static double GetLength(Point lhs, Point rhs)
		{
			var delta = new Point(lhs.X - rhs.X, lhs.Y - rhs.Y);
			return Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);
		}

		/// <summary>
		/// Gets and removes the first item.
		/// Multiple calls return the items in ascending order.
		/// </summary>
		/// <typeparam name="T">
		/// The type of the element. The type must implement <see cref="IComparable{T}"/>.
		/// </typeparam>
		public static T GetAndRemoveFirstItem<T>(this IList<T> list)
			where T : class, IComparable<T>
		{
			Contract.Requires<ArgumentNullException>(list != null, "List cannot be null.");

			T currentItem = null;

			if (list.Count > 0)
			{
				// Linear scan for the smallest item; with ties the earliest one wins.
				currentItem = list[0];
				for (int itemIndex = 1; itemIndex < list.Count; itemIndex++)
				{
					var item = list[itemIndex];
					if (item.CompareTo(currentItem) < 0)
					{
						currentItem = item;
					}
				}

				// Remove drops the first equal element, which is the found item itself since the
				// type is a class.
				list.Remove(currentItem);
			}
			return currentItem;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows.Media;
using BRINENOR.Utils.Classes;
using System.Windows;
using System.Collections;
using System.Reflection;
using System.Collections.ObjectModel;
using System.IO;

namespace BRINENOR.Utils
{
    /// <summary>
    /// Extensions for a variety of things.
    /// </summary>
    public static class Extensions
    {
        #region Double & Float Extensions

        /// <summary>
        /// <para>Indicates whether the specified double value is a number.</para>
        /// <para>
        /// This specifies if the double value is not in Infinity set and
        /// had a valid implementation (= Not a NaN).
        /// </para>
        /// </summary>
        /// <param name="value">The value to check.</param>
        public static bool IsNumber(this double value)
        {
            // False for NaN and for positive or negative infinity; true for every finite value,
            // including MaxValue and zero.
            return !Double.IsInfinity(value) && !Double.IsNaN(value); 
        }

        /// <summary>
        /// <para>Indicates whether the specified float value is a number.</para>
        /// <para>
        /// This specifies if the float value is not in Infinity set and
        /// had a valid implementation (= Not a NaN).
        /// </para>
        /// </summary>
        /// <param name="value">The value to check.</param>
        public static bool IsNumber(this float value)
        {
            // Same rule for float: false for NaN and either infinity.
            return !Single.IsInfinity(value) && !Single.IsNaN(value); 
        } 
        #endregion

        #region Stream Extensions

        /// <summary>
        /// Writes the given stream entirely into this stream.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="source"></param>
        public static void Write(this Stream target, Stream source)
        {
            Contract.Requires<ArgumentNullException>(target != null, "Target stream cannot be null");
            Contract.Requires<ArgumentNullException>(source != null, "Source stream cannot be null.");

            // Stream the given stream completely into this stream.
            byte[] buffer = new byte[32768]; // 32KB

            int written = -1;
            // Read may return fewer bytes than requested, so only the count actually read is
            // written. The loop ends when Read returns 0. Copying starts at source's current
            // position, and neither stream is rewound or flushed here.
            while ((written = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, written);
            }
        } 
        #endregion

        #region IList Extensions

        /// <summary>
        /// Gets the node with the lowest score from the list (and removes it).
        /// </summary>
        /// <param name="list">The node list.</param>
        /// <returns>The node with the lowest G-Score.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="list"/> is null.</exception>
        public static T GetAndRemoveFirstNode<T>(this IList<T> list) where T : class, IComparable<T>
        {
            Contract.Requires<ArgumentNullException>(list != null, "List cannot be null.");

            // An empty list returns null and is left unchanged.
            T element = null;

            if (list.Count > 0)
            {
                element = list[0];

                for (int i = 1; i < list.Count; i++)
                {
                    T e = list[i];
                    // Strict less-than means the earliest of several equally low items is the one
                    // chosen. The scan is linear in the list length.
                    if (e.CompareTo(element) < 0)
                        element = e;
                }

                // Remove deletes the first entry that Equals the chosen element.
                list.Remove(element);
            }

            return element;
        }
        #endregion

        #region IEnumerable Extensions

        #region Foreach extension

        /// <summary>
        /// Passes every item statement of the given enumerable to the given action.
        /// </summary>
        /// <param name="items">The enumerable to iterate.</param>
        /// <param name="action">The action to pass the items from the enumerable.</param>
        public static void Foreach<T>(this IEnumerable<T> items, Action<T> action)
        {
            Contract.Requires<ArgumentNullException>(items != null, "Items cannot be null");
            Contract.Requires<ArgumentNullException>(action != null, "Action cannot be null.");
            
            foreach (var item in items)
            {
                // Null items are skipped, so the action never receives null.
                if (item != null)
                    action(item);
            }
        }

        /// <summary>
        /// Passes every item statement of the given enumerable to the given action.
        /// </summary>
        /// <param name="items">The enumerable to iterate.</param>
        /// <param name="action">The action to pass the items from the enumerable.</param>
        public static void Foreach(this IEnumerable items, Action<object> action)
        {
            Contract.Requires<ArgumentNullException>(items != null, "Items cannot be null");
            Contract.Requires<ArgumentNullException>(action != null, "Action cannot be null.");

            foreach (var item in items)
            {
                // Null items are skipped here as well.
                if (item != null)
                    action(item);
            }
        }

        /// <summary>
        /// Performs a deep clone of the given DoubleCollection instance.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static DoubleCollection Clone(this DoubleCollection target)
        {
            DoubleCollection result = null;

            // A null input gives null rather than an empty collection. Doubles are values, so the
            // copy shares nothing with the source.
            if (target != null)
            {
                result = new DoubleCollection();

                foreach (var item in target)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds elements one by one to this collection.
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="target"></param>
        /// <param name="elements"></param>
        public static void AddRange<TItem>(this Collection<TItem> target, IEnumerable<TItem> elements)
        {
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null");
            Contract.Requires<ArgumentNullException>(elements != null, "Elements cannot be null.");

            foreach (TItem item in elements)
            {
                // Items go through Collection.Add one at a time, so a derived collection that
                // overrides InsertItem handles each item individually.
                target.Add(item);
            }
        }
        #endregion

        #endregion

        #region Reflection Extensions

        /// <summary>
        /// Gets the custom attribute that is connected with the given member any store it in
        /// the given out parameter. If the member does not offer such an attribute, it
        /// can also provide null.
        /// </summary>
        /// <param name="member">The specified member.</param>
        /// <returns>The found attribute.</returns>
        public static TAttribute GetAttribute<TAttribute>(this MemberInfo member) where TAttribute : class
        {
            Contract.Requires<ArgumentNullException>(member != null, "Member cannot be null");

            // Inherited attributes count too. When several match, only the first one returned is
            // used. A member without the attribute gives null.
            object[] array = member.GetCustomAttributes(typeof(TAttribute), true);

            if (array != null && array.Length > 0)
                return array[0] as TAttribute;

            return default(TAttribute);
        } 

        #endregion

        #region IComparable Extensions

        /// <summary>
        /// Indicates whether the value is within the specified range.
        /// </summary>
        /// <typeparam name="TValue">The IComparable object type.</typeparam>
        /// <param name="value">The object to comparable.</param>
        /// <param name="low">The low limit.</param>
        /// <param name="high">The high limit.</param>
        /// <returns>A value that indicates a Boolean value.</returns>
        public static bool IsBetween<TValue>(this TValue value, TValue low, TValue high) where TValue : IComparable
        {
            // Both limits are inclusive: 5.IsBetween(1, 5) is true. If low is greater than high,
            // no value can satisfy both tests.
            return (Comparer<TValue>.Default.Compare(low, value) <= 0) &&
                (Comparer<TValue>.Default.Compare(high, value) >= 0);
        } 
        #endregion

        #region IDictionary Extensions

        /// <summary>
        /// Creates a general hash code based on the given list.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static int CreateHashCode(this IList list)
        {
            Contract.Requires<ArgumentNullException>(list != null, "List cannot be null");

            // Starts from zero, so the result depends on the items only and equal lists hash alike.
            int result = 0;

            // Build a derived hash code

            foreach (object value in list)
            {
                if (value != null)
                    result ^= value.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Creates a general hash code based on the given dictionary.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public static int CreateHashCode(this IDictionary dictionary)
        {
            Contract.Requires<ArgumentNullException>(dictionary != null, "dictionary cannot be null");

            // Values and keys are all XORed into one result, so their order and pairing do not
            // affect the hash.
            int result = 0;

            // Build a derived hash code
            foreach (var value in dictionary.Values)
            {
                if (value != null)
                    result ^= value.GetHashCode();
            }

            foreach (var key in dictionary.Keys)
            {
                if (key != null)
                    result ^= key.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Indicates whether the value remains between the specified range.
        /// </summary>
        /// <typeparam name="TValue">The IComparable object type.</typeparam>
        /// <param name="value">The object to comparable.</param>
        /// <param name="low">The low limit.</param>
        /// <param name="high">The high limit.</param>
        /// <returns>A value that indicates a Boolean value.</returns>
        public static TValue RemainBetween<TValue>(this TValue value, TValue low, TValue high) where TValue : IComparable
        {
            TValue result = value;

            // An inverted range (high less than low) always yields low.
            if (Comparer<TValue>.Default.Compare(high, low) < 0)
            {
                result = low;
            }
            else if (Comparer<TValue>.Default.Compare(value, low) <= 0)
            {
                result = low;
            }
            else if (Comparer<TValue>.Default.Compare(value, high) >= 0)
            {
                result = high;
            }

            return result;
        } 
        #endregion

        #region KeyedCollection Extensions

        /// <summary>
        /// Gets the specified element from the keyed collection, but creates
        /// a default value if this is not available.
        /// </summary>
        /// <typeparam name="TKey">The key type.</typeparam>
        /// <typeparam name="TValue">The value type.</typeparam>
        /// <param name="dictionary">The keyed collection instance.</param>
        /// <param name="key">The key used to identify the element.</param>
        /// <returns>The value.</returns>
        public static TValue GetOrCreateDefault<TKey, TValue>(this KeyedCollection<TKey, TValue> dictionary, TKey key) where TValue : class, new()
        {
            Contract.Requires<ArgumentNullException>(dictionary != null, "Dictionary cannot be null");

            return dictionary.GetOrCreateDefault(key, () => new TValue());
        }

        /// <summary>
        /// Gets the specified element from the keyed collection, but creates
        /// a default value if this is not available.
        /// </summary>
        /// <typeparam name="TKey">The key type.</typeparam>
        /// <typeparam name="TValue">The value type.</typeparam>
        /// <param name="dictionary">The keyed collection instance.</param>
        /// <param name="key">The key used to identify the element.</param>
        /// <param name="function">The function used to return the new instance.</param>
        /// <returns>The value.</returns>
        public static TValue GetOrCreateDefault<TKey, TValue>(this KeyedCollection<TKey, TValue> dictionary, TKey key, Func<TValue> function)
        {
            Contract.Requires<ArgumentNullException>(dictionary != null, "Dictionary cannot be null");
            Contract.Requires<ArgumentNullException>(function != null, "Function cannot be null");

            TValue result = default(TValue);
            if (dictionary.Contains(key))
            {
                result = dictionary[key];
            }
            else
            {
                result = function();
                // Add takes the key from the new item itself. The factory must therefore return an
                // item whose key equals the requested key, otherwise it is stored under a
                // different one.
                dictionary.Add(result);
            }

            return result;
        } 
        #endregion

        #region Dictionary Extensions

        /// <summary>
        /// Gets the specified element from the dictionary, but creates
        /// a default value if this is not available.
        /// </summary>
        /// <typeparam name="TKey">The key type.</typeparam>
        /// <typeparam name="TValue">The value type.</typeparam>
        /// <param name="dictionary">The dictionary instance.</param>
        /// <param name="key">The key used to identify the element.</param>
        /// <returns>The value.</returns>
        public static TValue GetOrCreateDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TValue : class, new()
        {
            Contract.Requires<ArgumentNullException>(dictionary != null, "Dictionary cannot be null");

            return dictionary.GetOrCreateDefault(key, () => new TValue());
        }

        /// <summary>
        /// Gets the specified element from the dictionary, but creates
        /// a default value if this is not available.
        /// </summary>
        /// <typeparam name="TKey">The key type.</typeparam>
        /// <typeparam name="TValue">The value type.</typeparam>
        /// <param name="dictionary">The dictionary instance.</param>
        /// <param name="key">The key used to identify the element.</param>
        /// <param name="function">The function used to return the new instance.</param>
        /// <returns>The value.</returns>
        public static TValue GetOrCreateDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TValue> function)
        {
            Contract.Requires<ArgumentNullException>(dictionary != null, "Dictionary cannot be null");
            Contract.Requires<ArgumentNullException>(function != null, "Function cannot be null");

            TValue result = default(TValue);
            if (!dictionary.TryGetValue(key, out result))
            {
                // The factory runs only for a missing key, and its result is stored, so later
                // calls return the same instance.
                dictionary[key] = result = function();
            }

            return result;
        }
        #endregion

        #region Object Extensions
        /// <summary>
        /// Copies all properties that have the <see cref="CloneablePropertyAttribute"/> from the specified object.
        /// </summary>
        /// <param name="target">The target reference.</param>
        /// <param name="source">The entity to clone.</param>
        /// <exception cref="InvalidOperationException">If another object then the same type was specified.</exception>
        public static void CopyPropertiesFrom(this object target, object source)
        {
            Contract.Requires<ArgumentNullException>(source != null, "Source cannot be null");
            Contract.Requires<ArgumentNullException>(target != null, "Target cannot be null");

            Type sourceType = source.GetType();
            Type targetType = target.GetType();

            // Types must match exactly. Passing a subclass instance as the source throws.
            if (sourceType != targetType)
                throw new InvalidOperationException("The source must have the same type like the target.");

            // Copy all properties

            foreach (PropertyInfo p in targetType.GetProperties())
            {
                if (p == null)
                    continue;

                object[] attributes = p.GetCustomAttributes(typeof(CloneablePropertyAttribute), true);
                if (attributes == null)
                    continue;

                bool isClonableAttribute = attributes.Any(x => x is CloneablePropertyAttribute);
                if (!isClonableAttribute)
                    continue;

                // The check runs only for marked properties. A marked read-only or write-only
                // property throws after earlier properties have already been copied.
                if (!p.CanRead || !p.CanWrite)
                    throw new InvalidOperationException("The CloneablePropertyAttribute can only be used for properties that have a public setter and getter.");

                object value = p.GetValue(source, null);
                // Shallow copy: reference-type values end up shared between source and target.
                p.SetValue(target, value, null);
            }
        }

        /// <summary>
        /// Attempts to convert the object reference into a target type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static T To<T>(this object target)
        {
            // Null gives default(T), for example 0 for int.
            if (target == null)
                return default(T);

            // A plain cast, so a boxed value unboxes only to its exact type. For example, a boxed
            // int cast to long throws InvalidCastException.
            return (T)target;
        }
        #endregion
    }
}

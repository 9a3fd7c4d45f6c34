namespace BRINENOR.Shapes.Common
{
    using System;
    using System.Windows;

    /// <summary>
    /// A generic implementation of <see cref="Nullable{T}"/> that handles reference types.
    /// </summary>
    /// <typeparam name="T">Any type.</typeparam>
    public struct Store<T> : IEquatable<Store<T>>
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public T Value { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has a value.
        /// </summary>
        /// <value><c>true</c> if this instance has value; otherwise, <c>false</c>.</value>
        public bool HasValue { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Store&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public Store(T value)
            : this()
        {
            this.Value = value;
            // HasValue is true even when value is null. Only default(Store<T>) has HasValue false.
            this.HasValue = true;
        }

        /// <summary>
        /// Converts explicitly.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The <see cref="Store&lt;T&gt;"/> value.</returns>
        public static explicit operator T(Store<T> value)
        {
            // HasValue is not checked here. An empty store converts to default(T).
            return value.Value;
        }

        /// <summary>
        /// Converts implicitly.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The <see cref="Store&lt;T&gt;"/> value.</returns>
        public static implicit operator Store<T>(T value)
        {
            // Every T converts implicitly, including null, and always produces a store with
            // HasValue true.
            return new Store<T>(value);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            bool equal = false;

            // Only another Store<T> can compare equal. A bare T is not unwrapped, so it returns
            // false.
            if (obj is Store<T>)
            {
                equal = this.Equals((Store<T>)obj);
            }

            return equal;
        }

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>Returns true if it has equal value; otherwise, returns false.</returns>
        public bool Equals(Store<T> other)
        {
            // Only Value is compared and HasValue is ignored. For example, new Store<string>(null)
            // equals default(Store<string>).
            return Equals(this.Value, other.Value);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Built from Value alone, as Equals is, so equal stores hash alike.
            return this.Value == null ? 0 : this.Value.GetHashCode();
        }
    }
}

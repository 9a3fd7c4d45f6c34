using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Text;
using BRINENOR.Utils.Classes;

namespace BRINENOR.Utils
{
    /// <summary>
    /// Provides helper methods for byte handling.
    /// </summary>
    public static class ByteHelper
    {
        /// <summary>
        /// Converts the specified byte buffer into a unique and readable hex string that can be used within an URL.
        /// </summary>
        /// <param name="buffer">The see buffer.</param>
        /// <returns>A hex string.</returns>
        public static string ToHexString(this byte[] buffer)
        {
            // Each byte becomes exactly two lowercase, zero-padded hex digits, so the output is
            // twice the buffer length. For example, {10, 255} gives "0aff". An empty buffer gives
            // an empty string.
            Contract.Requires<ArgumentNullException>(buffer != null, "Buffer cannot be null.");

            StringBuilder sb = new StringBuilder(buffer.Length / 2);

            for (int i = 0; i < buffer.Length; i++)
            {
                // The invariant culture keeps the digits the same whatever culture the thread is
                // using.
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0:x2}", buffer[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts the specified string value into a byte array.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] ToByteArray(this string value)
        {
            Contract.Requires<ArgumentNullException>(value != null, "Value cannot be null.");

            int length = value.Length;

            // Characters are read in pairs, so an odd-length string ignores its last character.
            // For example, "0aff" gives {10, 255} and "0af" gives {10}.
            byte[] result = new byte[length / 2];

            for (int i = 0; i < (length / 2); i++)
            {
                // Convert.ToByte with base 16 throws FormatException on any pair that is not hex.
                result[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
            }

            return result;
        }
    }
}

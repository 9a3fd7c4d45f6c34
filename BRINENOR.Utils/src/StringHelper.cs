using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Diagnostics.Contracts;

namespace BRINENOR.Utils
{
    /// <summary>
    /// Provides helper methods for handling string operations.
    /// </summary>
    public static class StringHelper
    {
        #region Members

        /// <summary>
        /// Whitespace, underscores, hyphens and dots are removed before changing case.
        /// </summary>
        private static readonly Regex _cleanRegEx = new Regex(@"\s+|_|-|\.");

        #endregion
        #region Methods

        #region General

        /// <summary>
        /// Returns the word in its plural form.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <returns>The plural form.</returns>
        public static string MakePlural(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            // Regexes are built on every call. Rules in order: consonant plus y to ies ("city" to
            // "cities"), vowel plus y adds s ("day" to "days"), s/x/z/h adds es ("box" to
            // "boxes"), anything else adds s. Matching is case sensitive, so "CITY" is only
            // pluralized by the default rule.
            Regex endsInYRegEx = new Regex("(?<keep>[^aeiou])y$");
            Regex endsInYWithAVowelRegEx = new Regex("(?<keep>[aeiou]y)$");
            Regex endsInChRegEx = new Regex("(?<keep>[sxzh])$");
            Regex defaultRegEx = new Regex("(?<keep>[^sxzhy])$");

            // An empty word matches no rule and comes back unchanged.
            string result = word;

            if (endsInYRegEx.IsMatch(word))
            {
                result = endsInYRegEx.Replace(word, "${keep}ies");
            }
            else if (endsInYWithAVowelRegEx.IsMatch(word))
            {
                result = endsInYWithAVowelRegEx.Replace(word, "${keep}s");
            }
            else if (endsInChRegEx.IsMatch(word))
            {
                result = endsInChRegEx.Replace(word, "${keep}es");
            }
            else if (defaultRegEx.IsMatch(word))
            {
                result = defaultRegEx.Replace(word, "${keep}s");
            }

            return result;
        }

        /// <summary>
        /// Returns the word in its plural form in Pascal case.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <returns>The Pascal case form.</returns>
        public static string MakePluralPascalCase(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            return word.ToPascalCase().MakePlural();
        }

        /// <summary>
        /// Returns the word in its plural form in camel case.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <returns>The camel case form.</returns>
        public static string MakePluralCamelCase(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            return word.ToCamelCase().MakePlural();
        }

        /// <summary>
        /// Returns the word in its singular form.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <returns>The singular form.</returns>
        public static string MakeSingular(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            // Mirrors MakePlural: "cities" to "city", "days" to "day", "boxes" to "box", "cats" to
            // "cat". Words ending in "us" are left as they are.
            Regex endsInYRegEx = new Regex("(?<keep>[^aeiou])ies$");
            Regex endsInYWithAVowelRegEx = new Regex("(?<keep>[aeiou]y)s$");
            Regex endsInChRegEx = new Regex("(?<keep>[sxzh])es$");
            Regex defaultRegEx = new Regex("(?<keep>[^sxzhyu])s$");

            string result = word;

            if (endsInYRegEx.IsMatch(word))
            {
                result = endsInYRegEx.Replace(word, "${keep}y");
            }
            else if (endsInYWithAVowelRegEx.IsMatch(word))
            {
                result = endsInYWithAVowelRegEx.Replace(word, "${keep}");
            }
            else if (endsInChRegEx.IsMatch(word))
            {
                result = endsInChRegEx.Replace(word, "${keep}");
            }
            else if (defaultRegEx.IsMatch(word))
            {
                result = defaultRegEx.Replace(word, "${keep}");
            }

            return result;
        }

        /// <summary>
        /// Returns the word in its singular form.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <returns>The singular form.</returns>
        public static string MakeSingularPascalCase(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            return word.ToPascalCase().MakeSingular();
        }

        /// <summary>
        /// Returns the word in its singular form.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <returns>The singular form.</returns>
        public static string MakeSingularCamelCase(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            return word.ToCamelCase().MakeSingular();
        }

        /// <summary>
        /// Returns the word with its first letter as lower case.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <returns>The word with the first letter lowered.</returns>
        public static string ToBeginLower(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            // Separators are stripped before casing, so "foo_bar" becomes "foo_bar" lowercased at
            // the start only: "foobar". An input of only separators returns an empty string.
            string result = _cleanRegEx.Replace(word, "");

            if (result.Length > 1)
            {
                result = result[0].ToString(CultureInfo.CurrentCulture).ToLower(CultureInfo.CurrentCulture) + result.Substring(1);
            }
            else if (result.Length > 0)
            {
                result = result[0].ToString(CultureInfo.CurrentCulture).ToLower(CultureInfo.CurrentCulture);
            }
            else
            {
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Returns the word with its first letter as upper case.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <returns>The word with the first letter raised.</returns>
        public static string ToBeginUpper(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            string result = _cleanRegEx.Replace(word, "");

            if (result.Length > 1)
            {
                result = result[0].ToString(CultureInfo.CurrentCulture).ToUpper(CultureInfo.CurrentCulture) + result.Substring(1);
            }
            else if (result.Length > 0)
            {
                result = result[0].ToString(CultureInfo.CurrentCulture).ToUpper(CultureInfo.CurrentCulture);
            }
            else
            {
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Gets the pascal-case version of the word. Pascal case represents the first letter of the word in upper case.
        /// </summary>
        /// <param name="word">The word to convert.</param>
        /// <returns>Returns the word in pascal case.</returns>
        public static string ToPascalCase(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            StringBuilder result = new StringBuilder();
            // Each part is capitalized and joined, so "my_item.name" gives "MyItemName"; empty
            // parts from doubled separators add nothing.
            string[] words = word.Split(new char[] { '_', '.', '-' });

            foreach (string item in words)
            {
                result.Append(item.ToBeginUpper());
            }

            return result.ToString();
        }

        /// <summary>
        /// Gets the camel-case version of the word. Camel case represents the first letter of the word in lower case.
        /// </summary>
        /// <param name="word">The word to convert.</param>
        /// <returns>Returns the word in camel case.</returns>
        public static string ToCamelCase(this string word)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(word != null, "Word cannot be null.");

            StringBuilder result = new StringBuilder();
            string[] words = word.Split(new char[] { '_', '.', '-' });

            // Only the first part is lowered: "My-item" gives "myItem".
            for (int i = 0; i < words.Length; i++)
            {
                string item = words[i];
                if (i == 0)
                {
                    result.Append(item.ToBeginLower());
                }
                else
                {
                    result.Append(item.ToBeginUpper());
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Cuts the specified <see cref="System.String"/> value.
        /// </summary>
        /// <param name="value">The value to shortcut.</param>
        /// <param name="maxLength">The maximum length of the string preservered.</param>
        /// <param name="suffix">The text to append when the value is cut.</param>
        /// <returns>The length adjusted string.</returns>
        public static string Cut(this string value, int maxLength, string suffix)
        {
            // Preconditions
            Contract.Requires<ArgumentNullException>(value != null, "Value cannot be null.");
            Contract.Requires<ArgumentNullException>(suffix != null, "Suffix cannot be null.");
            // The suffix is appended after cutting, so the result can be longer than maxLength;
            // "abcdef".Cut(3, "...") gives "abc...". Values no longer than maxLength are returned
            // untouched.
            Contract.Requires<ArgumentException>(maxLength > 0, "Max length must be greater than zero.");

            string result = value;

            if (value.Length > maxLength)
            {
                result = result.Substring(0, maxLength);
                if (suffix != null)
                {
                    result += suffix;
                }
            }

            return result;
        }
        
        #endregion

        #endregion
    }
}

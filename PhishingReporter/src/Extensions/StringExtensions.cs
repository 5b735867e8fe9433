using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PhishingReporter.Extensions
{
    public static class StringExtensions
    {
        public static bool IsValidEmail(this string value)
        {
            if (IsNullOrWhitespace(value))
            {
                return true;
            }

            return Regex.Match(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase).Success;
        }

        /// <summary>
        /// True for a whole number above zero: a setting's text such as "5", or a number such as a
        /// filter's size. Null, blank or other text gives false.
        /// </summary>
        public static bool IsNumericAndGreaterThenZero(this object value)
        {
            return long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) && number > 0;
        }

        public static bool IsNullOrWhitespace(this string value)
        {
            // Whitespace-only counts as empty. Trim covers all Unicode white space.
            return value == null || value.Trim().Length == 0;
        }

        /// <summary>
        /// Blank or whitespace-only strings come back unchanged. A count larger than the length
        /// makes Remove throw.
        /// </summary>
        public static string RemoveLastChar(this string value, int count = 1)
        {
            if (!IsNullOrWhitespace(value))
            {
                value = value.Remove(value.Length - count, count);
            }

            return value;
        }

        /// <summary>
        /// Blank strings come back unchanged. The parameter count is taken from the start, not the
        /// end.
        /// </summary>
        public static string RemoveFirstChar(this string value, int count = 1)
        {
            if (!IsNullOrWhitespace(value))
            {
                value = value.Remove(0, count);
            }

            return value;
        }

        public static string ToUpperEng(this string input)
        {
            if (input == null)
            {
                return null;
            }

            // A fixed culture keeps results independent of the user's current culture, where
            // letters such as 'i' can map differently.
            return input.ToUpper(new CultureInfo("en-US"));
        }
        public static string ToUpperEng(this char input)
        {
            return input.ToString().ToUpper(new CultureInfo("en-US"));
        }


        public static string ToLowerEng(this string input)
        {
            if (input == null)
            {
                return null;
            }

            return input.ToLower(new CultureInfo("en-US"));
        }

        /// <summary>
        /// Null and blank input give the words "null" and "empty" so log text never shows an
        /// invisible value.
        /// </summary>
        public static string DisplayableValue(this string inputStr)
        {
            if (inputStr == null)
            {
                return "null";
            }

            if (inputStr.Trim() == string.Empty)
            {
                return "empty";
            }

            return inputStr;
        }

        /// <summary>
        /// Two nulls are equal, and one null is unequal. Otherwise both sides are compared after
        /// uppercasing in en-US.
        /// </summary>
        public static bool EqualsIgnoringCase(this string input, string comparedString)
        {
            if (input == null && comparedString == null)
            {
                return true;
            }

            if (input == null || comparedString == null)
            {
                return false;
            }

            if (input.ToUpperEng().Equals(comparedString.ToUpperEng()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a new string and never rescans replaced text. Example: replacing "ab" with "x"
        /// ignoring case turns "aBcAB" into "xcx".
        /// </summary>
        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparisonType)
        {
            // Check inputs.
            if (str == null)
            {
                // Same as original .NET C# string.Replace behavior.
                throw new ArgumentNullException(nameof(str));
            }
            if (str.Length == 0)
            {
                // Same as original .NET C# string.Replace behavior.
                return str;
            }
            if (oldValue == null)
            {
                // Same as original .NET C# string.Replace behavior.
                throw new ArgumentNullException(nameof(oldValue));
            }
            if (oldValue.Length == 0)
            {
                // Same as original .NET C# string.Replace behavior.
                throw new ArgumentException("String cannot be of zero length.");
            }

            // Prepare string builder for storing the processed string.
            StringBuilder resultStrBuilder = new StringBuilder(str.Length);

            // Analyze the replacement: replace or remove.
            bool isReplacementNullOrEmpty = string.IsNullOrEmpty(newValue);

            // Replace all values.
            const int valueNotFound = -1;
            int foundAt;
            int startSearchFromIndex = 0;

            while ((foundAt = str.IndexOf(oldValue, startSearchFromIndex, comparisonType)) != valueNotFound)
            {
                // Append all characters until the found replacement.
                int charsUntilReplacment = foundAt - startSearchFromIndex;
                bool isNothingToAppend = charsUntilReplacment == 0;
                if (!isNothingToAppend)
                {
                    resultStrBuilder.Append(str, startSearchFromIndex, charsUntilReplacment);
                }

                // Process the replacement.
                if (!isReplacementNullOrEmpty)
                {
                    resultStrBuilder.Append(newValue);
                }

                // Prepare start index for the next search.
                // This needed to prevent infinite loop, otherwise method always start search 
                // from the start of the string. For example: if an oldValue == "EXAMPLE", newValue ==
                // "example" and comparisonType == "any ignore case" will conquer to replacing:
                // "EXAMPLE" to "example" to "example" to "example" … infinite loop.
                startSearchFromIndex = foundAt + oldValue.Length;
                if (startSearchFromIndex == str.Length)
                {
                    // It is end of the input string: no more space for the next search.
                    // The input string ends with a value that has already been replaced. 
                    // Therefore, the string builder with the result is complete and no further action is required.
                    return resultStrBuilder.ToString();
                }
            }

            // Append the last part of the input string to the resulting string
            int charsUntilStringEnd = str.Length - startSearchFromIndex;
            resultStrBuilder.Append(str, startSearchFromIndex, charsUntilStringEnd);

            return resultStrBuilder.ToString();
        }
    }
}

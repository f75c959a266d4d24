/*
 * Converts loosely typed values to booleans, numbers, text and dates, formats decimals and dates
 * for the server or for display, and interprets the tagged text responses the server returns.
 * Server parsing and formatting share ConfigManager.Instance.CachedNAVServerCulture.
 * ConfigManager.Instance.MinDate stands for "no date", so an empty date string and MinDate convert
 * into each other. Responses pass through GetValueResult or CheckSuccess into CheckError, which
 * either throws the server's error text or hands the response to CheckForMessageAsync to show any
 * embedded messages.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace SyvaZa.WarehouseInsight.Portable
{
    internal static class CommonFunctions
    {
        /// <summary>
        /// Both lists hold upper-case text because callers upper-case and trim a value before
        /// looking it up.
        /// </summary>
        private static readonly List<string> knownTrue = new List<string>(new string[] { "1", "TRUE" });
        private static readonly List<string> knowFalse = new List<string>(new string[] { "0", "FALSE" });

        /// <summary>
        /// Only "1" or "true", in any case and with surrounding spaces, count as true; null, "0",
        /// "2" or "yes" all give false. Example: " True " becomes "TRUE" and returns true.
        /// </summary>
        private static bool GetBool(string value)
        {
            var result = false;

            if (value != null)
            {
                value = value.ToUpperInvariant().Trim();

                if (knownTrue.Contains(value))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts an object to a boolean, parsing it to a string first
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool GetBool(this object value)
        {
            // The string overload is chosen here. A bool true becomes "True" and gives true, the
            // int 1 becomes "1" and gives true, and null becomes an empty string and gives false.
            return GetBool(Convert.ToString(value));
        }

        /// <summary>
        /// Converts an int to a boolean, 1 being true, 0 being false
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool GetBool(int value)
        {
            // Only exactly 1 is true; 2 or -1 give false.
            return value == 1;
        }

        /// <summary>
        /// Accepts only the four known spellings after upper-casing and trimming, so "false " and
        /// "0" pass but "no" does not.
        /// </summary>
        public static bool IsBooleanString(string value)
        {
            value = value.ToUpper().Trim();

            return (knownTrue.Contains(value) || knowFalse.Contains(value));
        }

        /// <summary>
        /// The out parameter holds the boolean reading and stays false whenever the method returns
        /// false.
        /// </summary>
        public static bool IsBoolean(object valueToTest, out bool possibleBooleanOutput)
        {
            var isBoolean = false;
            possibleBooleanOutput = false;

            if (valueToTest is bool)
            {
                isBoolean = true;
                possibleBooleanOutput = Convert.ToBoolean(valueToTest);
            }
            else if (
                (valueToTest is int) ||
                (valueToTest is double) ||
                (valueToTest is decimal) ||
                (valueToTest is float)
                )
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // one. So 0.4 and 0.5 become 0 and count as false, 1.2 becomes 1 and counts as
                // true, and 2 is not a boolean.
                isBoolean = (Convert.ToInt32(valueToTest) == 0 || Convert.ToInt32(valueToTest) == 1);
                possibleBooleanOutput = Convert.ToInt32(valueToTest) == 1;
            }
            else
            {
                // Everything else, strings included, is judged by its text.
                var b = Convert.ToString(valueToTest);
                if (IsBooleanString(b))
                {
                    possibleBooleanOutput = GetBool(b);
                    isBoolean = true;
                }
            }

            return isBoolean;
        }

        /// <summary>
        /// Null or empty text gives defaultValue. Other text goes to Convert.ToInt32, which throws
        /// FormatException for non-numeric text such as "abc".
        /// </summary>
        public static int GetInt(this string value, int defaultValue = 0)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return Convert.ToInt32(value);
            }
            else return defaultValue;
        }

        public static bool IsNumerical(object valueToTest, out decimal possibleNumericOutput)
        {
            possibleNumericOutput = default(decimal);
            bool result;

            // Types not listed here, such as long, take the parsing path below instead.
            if (
                (valueToTest is int) ||
                (valueToTest is double) ||
                (valueToTest is decimal) ||
                (valueToTest is float)
                )
            {
                result = true;
                possibleNumericOutput = Convert.ToDecimal(valueToTest);
            }
            else
            {
                // Parsing uses GetDecimal with the server culture. Only a FormatException becomes
                // false; other exceptions reach the caller. A null input converts to empty text,
                // so it yields true with zero.
                try
                {
                    possibleNumericOutput = GetDecimal(valueToTest);
                    result = true;
                }
                catch (FormatException)
                {
                    result = false;
                }
            }

            return result;

        }

        public static decimal GetDecimal(object value)
        {
            // A boxed decimal is unboxed directly and never turned into text and reparsed.
            if (value is decimal)
            {
                return (decimal)value;
            }

            // If no server culture is cached, the culture is null and the parse falls back to the
            // current culture.
            return GetDecimal(Convert.ToString(value), ConfigManager.Instance.CachedNAVServerCulture);
        }

        /// <summary>
        /// Passing no culture makes the parse use the device's current culture.
        /// </summary>
        public static decimal GetDecimal(this string value)
        {
            return GetDecimal(value, null);
        }

        /// <summary>
        /// Null or empty text gives zero in either mode. With a culture, decimal.Parse accepts that
        /// culture's group and decimal separators, so "1.234,5" under a culture with a comma
        /// decimal separator gives 1234.5.
        /// </summary>
        public static decimal GetDecimal(string value, CultureInfo cuFrom)
        {
            decimal result = default(decimal);

            if (string.IsNullOrEmpty(value))
            {
                return decimal.Zero;
            }

            if (cuFrom == null)
            {
                result = Convert.ToDecimal(value);
            }
            else
            {
                if (!string.IsNullOrEmpty(value))
                {
                    result = decimal.Parse(value, cuFrom);
                }
            }

            return result;
        }

        /// <summary>
        /// Formats with the server culture so the server reads the separators it expects.
        /// </summary>
        public static string ConvertDecimalToNavCulture(decimal value)
        {
            return value.ToString(ConfigManager.Instance.CachedNAVServerCulture);
        }

        /// <summary>
        /// Turns null into an empty string; any other text, whitespace included, is returned
        /// unchanged.
        /// </summary>
        public static string GetText(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            return "";
        }

        /// <summary>
        /// Example: "&lt;ERROR&gt;Item not found&lt;/ERROR&gt;" has all tags stripped to "Item not
        /// found", which is thrown as an Exception or, with throwing off, returned. Any response
        /// not starting with &lt;ERROR&gt; returns an empty string.
        /// </summary>
        public static string CheckError(string result, bool throwExceptionIfError = true)
        {
            var errorMessage = "";
            if (result.StartsWith("<ERROR>"))
            {
                errorMessage = Regex.Replace(result, "<.*?>", String.Empty);

                if (throwExceptionIfError)
                {
                    throw new Exception(errorMessage);
                }
            }

            // Runs only if nothing was thrown. The message scan is not awaited, so CheckError
            // returns before any message has been shown.
            CheckForMessageAsync(result);
            return errorMessage;
        }

        /// <summary>
        /// The tag test ignores case. The response is wrapped in one root element because it may
        /// hold several top-level elements, which XDocument.Parse rejects. Each MESSAGE or MSG text
        /// is then shown in turn, each one only after the previous ShowMessage completes.
        /// </summary>
        public async static void CheckForMessageAsync(string result)
        {
            var lowerCaseResult = result.ToLower();
            if (lowerCaseResult.Contains("<message>") ||
                lowerCaseResult.Contains("<msg>"))
            {
                result = "<wrapper>" + result + "</wrapper>";
                var doc = XDocument.Parse(result);

                var messages = XmlTools.GetAllText(doc, new string[] { "MESSAGE", "MSG" });

                foreach (var message in messages)
                {
                    await Messages.ShowMessage(null, message);
                };
            }
        }

        /// <summary>
        /// A response containing &lt;success&gt;, in any case, only has its messages shown.
        /// Anything else goes through CheckError with throwing on: an &lt;ERROR&gt; response
        /// throws, while other text returns quietly after its messages are scanned.
        /// </summary>
        public static void CheckSuccess(string result)
        {
            if (result.ToLower().Contains("<success>"))
            {
                CheckForMessageAsync(result);
                return;
            }
            CheckError(result, true);
        }

        /// <summary>
        /// Example: "&lt;VALUE&gt;42&lt;/VALUE&gt;" gives "42"; these tag tests are case-sensitive.
        /// For any other response, CheckError throws the server's error if there is one, and
        /// otherwise a translated err_result_failed message containing the raw response is thrown.
        /// With throwExceptionIfError false, an unexpected response returns an empty string.
        /// </summary>
        public static string GetValueResult(string result, bool throwExceptionIfError = true)
        {
            var resultToReturn = "";

            if (result.StartsWith("<VALUE>") || result.StartsWith("<RESULT>"))
            {
                resultToReturn = Regex.Replace(result, "<.*?>", String.Empty);
            }
            else
            {
                CheckError(result, throwExceptionIfError);

                if (throwExceptionIfError)
                {
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_result_failed"), result));
                }
            }

            return resultToReturn;
        }

        public static string GetFirstValueInDocument(string xml)
        {
            // The whole text is parsed before the tag is checked, so malformed XML throws on both
            // paths.
            var doc = XDocument.Parse(xml);

            // A PICTURE response carries its content in the value attribute rather than in element
            // text.
            if (xml.StartsWith("<PICTURE"))
            {
                var node = XmlTools.SelectSingleNode(doc, "PICTURE");
                if (node != null)
                {
                    return node.Attribute("value").Value;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return (XmlTools.GetText(doc, "VALUE"));
            }
        }

        /// <summary>
        /// Replaces every occurrence of oldValue, matched with the given comparison type.
        /// </summary>
        public static string ReplaceString(string originalString, string oldValue, string newValue, StringComparison comparisonType)
        {
            int startSearch = 0;

            while (true)
            {
                int index = originalString.IndexOf(oldValue, startSearch, comparisonType);
                if (index == -1)
                    break;
                originalString = originalString.Substring(0, index)
                     + newValue + originalString.Substring(index + oldValue.Length);
                // Searching resumes after the inserted text, so a replacement containing oldValue
                // is not matched again. Example with OrdinalIgnoreCase, "aXbx", "x" and "yy": the
                // match at 1 gives "ayybx" and resumes at 3, then the match at 4 gives "ayybyy"
                // and resumes at 6, where nothing remains.
                startSearch = index + newValue.Length;
            }

            return originalString;
        }

        /// <summary>
        /// The operator code is eq, neq, lt, lte, gt or gte in any case. Anything else throws a
        /// translated err_unknown_compare error naming the code.
        /// </summary>
        public static bool CompareNumbers(decimal actualValueOfA, decimal actualValueOfB, string compareType)
        {
            bool result;
            var compareToLower = compareType.ToLower();
            switch (compareToLower)
            {
                case "eq":
                    result = actualValueOfA == actualValueOfB;
                    break;
                case "neq":
                    result = actualValueOfA != actualValueOfB;
                    break;
                case "lt":
                    result = actualValueOfA < actualValueOfB;
                    break;
                case "lte":
                    result = actualValueOfA <= actualValueOfB;
                    break;
                case "gt":
                    result = actualValueOfA > actualValueOfB;
                    break;
                case "gte":
                    result = actualValueOfA >= actualValueOfB;
                    break;
                default:
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_unknown_compare"), compareType));
            }

            return result;
        }

        /// <summary>
        /// Ordering treats false as 0 and true as 1, so "lt" with false and true gives true.
        /// </summary>
        public static bool CompareBool(bool actualValueOfA, bool actualValueOfB, string compareType)
        {
            bool result;
            var compareToLower = compareType.ToLower();
            switch (compareToLower)
            {
                case "eq":
                    result = actualValueOfA == actualValueOfB;
                    break;
                case "neq":
                    result = actualValueOfA != actualValueOfB;
                    break;
                case "lt":
                    result = Convert.ToInt32(actualValueOfA) < Convert.ToInt32(actualValueOfB);
                    break;
                case "lte":
                    result = Convert.ToInt32(actualValueOfA) <= Convert.ToInt32(actualValueOfB);
                    break;
                case "gt":
                    result = Convert.ToInt32(actualValueOfA) > Convert.ToInt32(actualValueOfB);
                    break;
                case "gte":
                    result = Convert.ToInt32(actualValueOfA) >= Convert.ToInt32(actualValueOfB);
                    break;
                default:
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_unknown_compare"), compareType));
            }

            return result;
        }

        public static bool CompareStrings(string actualValueOfA, string actualValueOfB, string compareType)
        {
            bool result;
            // Uses the current culture and ignores case, so "abc" and "ABC" are equal under eq.
            var compareResult = string.Compare(actualValueOfA, actualValueOfB, StringComparison.CurrentCultureIgnoreCase);
            var compareToLower = compareType.ToLower();
            switch (compareToLower)
            {
                case "eq":
                    result = compareResult == 0;
                    break;
                case "neq":
                    result = compareResult != 0;
                    break;
                case "lt":
                    // The ordering operators use the same case-insensitive culture comparison.
                    result = compareResult < 0;
                    break;
                case "lte":
                    result = compareResult <= 0;
                    break;
                case "gt":
                    result = compareResult > 0;
                    break;
                case "gte":
                    result = compareResult >= 0;
                    break;
                default:
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_unknown_compare"), compareType));
            }

            return result;
        }

        /// <summary>
        /// Gets a mapping key name from a column caption, if that column exists.
        /// </summary>
        /// <returns>The column mapping name.</returns>
        /// <param name="columns">Columns.</param>
        /// <param name="columnName">Column name.</param>
        public static string GetColumnMappingName(Dictionary<string, ColumnProperty> columns, string columnName, bool throwExceptionIfNotFound = false)
        {
            // Keys are the mapping names, and columnName is matched against each column's Name,
            // ignoring case. The first match in the dictionary's enumeration order wins. A null
            // dictionary gives an empty string even when throwing is requested.
            if (columns != null)
            {
                foreach (var key in columns.Keys)
                {
                    if (columns[key].Name.Equals(columnName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return key;
                    }
                }

                if (throwExceptionIfNotFound)
                {
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_column_not_found"), columnName.Trim()));
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads all bytes contained in a memory stream.
        /// </summary>
        /// <returns>A <see cref="System.Byte"/> array of all bytes found in the MemoryStream.</returns>
        /// <param name="instream">A valid memory stream.</param>
        public static byte[] ReadAllBytes(Stream instream)
        {
            // MemoryStream.ToArray returns the whole contents whatever the Position, while the
            // copy below starts at the other stream's current position.
            if (instream is MemoryStream)
                return ((MemoryStream)instream).ToArray();

            using (var memoryStream = new MemoryStream())
            {
                instream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Returns a display format for decimals, in the common display format
        /// </summary>
        /// <returns>A string for display in the app.</returns>
        public static string GetDecimalDisplayFormat(int numDecimalPlaces)
        {
            // Example: 3 places give "0.###", which shows at least one integer digit and up to
            // three decimals without trailing zeros, so 1.5 displays as "1.5". Zero or negative
            // places give "0", a whole number.
            var displayFormat = "0";

            if (numDecimalPlaces > 0)
            {
                displayFormat += ".";
                for (int ix = 0; ix < numDecimalPlaces; ix++)
                {
                    displayFormat += "#";
                }
            }

            return displayFormat;
        }

        /// <summary>
        /// Converts a decimal to the culture preferred by the server, so the server can parse the value properly.
        /// </summary>
        /// <returns>The decimal to string for server.</returns>
        /// <param name="inputNumber">Input number.</param>
        public static string ConvertDecimalToStringForServer(this decimal inputNumber)
        {
            // Without a cached server culture, the current culture's formatting is kept.
            var result = inputNumber.ToString();
            var cu = ConfigManager.Instance.CachedNAVServerCulture;

            if (cu != null)
            {
                result = inputNumber.ToString(cu);
            }

            return result;
        }

        /// <summary>
        /// Converts a DateTime to a string, for display in the UI
        /// </summary>
        /// <returns>A string representation of the date, for display.</returns>
        /// <param name="value">Value.</param>
        public static string ConvertDateTimeToStringLocal(DateTime value)
        {
            // MinDate means "no date" and is shown as an empty string.
            if (value.Equals(ConfigManager.Instance.MinDate))
            {
                return "";
            }

            return value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
        }

        /// <summary>
        /// Converts a DateTime to a string, for passing to the server
        /// </summary>
        /// <returns>A string representation of the date, for sending to the server.</returns>
        /// <param name="value">Value.</param>
        public static string ConvertDateTimeToStringServer(this DateTime value)
        {
            // MinDate is sent as an empty string, which GetDateFromServerString turns back into
            // MinDate.
            if (value.Equals(ConfigManager.Instance.MinDate))
            {
                return "";
            }

            return value.ToString(ConfigManager.Instance.CachedNAVServerCulture.DateTimeFormat.ShortDatePattern);
        }

        /// <summary>
        /// Empty text, or text matching none of the configured formats, yields MinDate rather than
        /// an exception.
        /// </summary>
        public static DateTime GetDateFromServerString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return ConfigManager.Instance.MinDate;
            }

            DateTime result;

            // NAVDateFormats is turned into a string array for TryParseExact, and a value matching
            // any one of its formats under the server culture is accepted.
            var success = DateTime.TryParseExact(
                value,
                (string[])ConfigManager.Instance.NAVDateFormats.ToArray(typeof(string)),
                ConfigManager.Instance.CachedNAVServerCulture,
                DateTimeStyles.None,
                out result
                );
            
            if (!success)
            {
                result = ConfigManager.Instance.MinDate;
            }
            
            return result;
        }
    }
}

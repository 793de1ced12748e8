/*
 * Lenient converters that fall back to 0, an empty string or DefaultDate instead of throwing on
 * unreadable input.
 */
using System;
using System.Globalization;

namespace Jalsano.Framework
{
    /// <summary>
    /// Tolerant converters: a value that cannot be read gives 0, "" or DefaultDate.
    /// </summary>
    public static partial class Common
    {
        public static readonly DateTime DefaultDate = new DateTime(1900, 1, 1);

        public static int ConvertToInt(object value)
        {
            int result;
            // Null, or text that is not a whole number such as "12.5", gives 0; surrounding spaces
            // are ignored.
            return value != null && int.TryParse(value.ToString().Trim(), out result) ? result : 0;
        }

        public static double ConvertToDouble(object value)
        {
            double result;
            // Parsed with invariant culture and any number style, so "1,234.50" reads as 1234.5.
            return value != null && double.TryParse(value.ToString().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static string ConvertToString(object value)
        {
            // DBNull, as read from a DataRow, also becomes "".
            return value == null || value == DBNull.Value ? string.Empty : value.ToString();
        }

        public static DateTime ConvertToDateTime(string value)
        {
            DateTime result;
            string[] formats = { "dd/MM/yyyy", "ddMMyyyy", "d/M/yyyy", "dd-MM-yyyy", "yyyy-MM-dd", "dd/MM/yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss" };
            // Only exact matches of the listed formats are accepted; an empty value or any other
            // layout returns DefaultDate.
            if (!string.IsNullOrEmpty(value)
                && DateTime.TryParseExact(value.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return DefaultDate;
        }
    }
}

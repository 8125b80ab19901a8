/*
 * Parses strings with TryParse, so null, empty or malformed input gives a fallback instead of an
 * exception.
 */
using System;

namespace System
{
    /// <summary>
    /// 字符串转换扩展方法，转换失败时返回给定的默认值
    /// </summary>
    internal static class StringExtensions
    {
        internal static DateTime ToDateTimeEx(this string value)
        {
            DateTime result;
            // Null, empty or unparseable text gives DateTime.MinValue, and parsing follows the
            // current culture.
            return DateTime.TryParse(value, out result) ? result : DateTime.MinValue;
        }

        internal static long ToLongEx(this string value, long defaultValue)
        {
            long result;
            // Overflow, such as a 20-digit number, also returns defaultValue.
            return long.TryParse(value, out result) ? result : defaultValue;
        }

        internal static int ToIntEx(this string value, int defaultValue)
        {
            int result;
            // Decimal text such as "1.5" is not an int and returns defaultValue.
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        internal static bool ToBoolEx(this string value, bool defaultValue)
        {
            bool result;
            // bool.TryParse accepts only "true" or "false" in any case, so "1" or "yes" return
            // defaultValue.
            return bool.TryParse(value, out result) ? result : defaultValue;
        }
    }
}

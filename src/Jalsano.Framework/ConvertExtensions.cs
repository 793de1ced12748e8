/*
 * String-to-int by Common.ConvertToInt's rules (0 when unreadable) and int-to-string, as extension
 * methods.
 */
namespace Jalsano.Framework
{
    public static class ConvertExtensions
    {
        public static int ConvertToInt(this string value)
        {
            return Common.ConvertToInt(value);
        }

        public static string ConvertToString(this int value)
        {
            return value.ToString();
        }
    }
}

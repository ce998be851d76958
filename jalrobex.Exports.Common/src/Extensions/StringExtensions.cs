namespace jalrobex.Exports.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Substring that never throws: a start beyond the end gives an empty string, a length
        /// beyond the end is cut to what is left. Null stays null.
        /// </summary>
        public static string SafeSubstring(this string value, int startIndex, int length)
        {
            if (value == null)
            {
                return null;
            }
            if (startIndex >= value.Length)
            {
                return string.Empty;
            }
            return value.Substring(startIndex, System.Math.Min(length, value.Length - startIndex));
        }
    }
}

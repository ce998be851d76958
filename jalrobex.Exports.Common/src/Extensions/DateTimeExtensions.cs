using System;

namespace jalrobex.Exports.Common.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// True from begin (inclusive) up to end (exclusive).
        /// </summary>
        public static bool Between(this DateTime value, DateTime begin, DateTime end) => value >= begin && value < end;
    }
}

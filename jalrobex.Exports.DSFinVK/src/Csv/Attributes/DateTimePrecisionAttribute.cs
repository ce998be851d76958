/*
 * Marks a DateTime property whose CSV text includes milliseconds, read by DateTimeTypeConverter.
 */
using System;

namespace jalrobex.Exports.DSFinVK.Csv.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DateTimePrecisionAttribute : Attribute
    {
        public bool HasMilliseconds { get; set; }
    }
}

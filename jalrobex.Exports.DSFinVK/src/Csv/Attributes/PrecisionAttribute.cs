/*
 * Marks a decimal property with its number of decimal places; DecimalTypeConverter turns it into
 * an F format, so 3 gives F3.
 */
using System;

namespace jalrobex.Exports.DSFinVK.Csv.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrecisionAttribute : Attribute
    {
        public int Precision { get; private set; }

        public PrecisionAttribute(int precision)
        {
            Precision = precision;
        }
    }
}

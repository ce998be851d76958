/*
 * Formats DateTime values as ISO-style text ending in a literal Z, with or without milliseconds
 * depending on the DateTimePrecisionAttribute on the mapped property.
 */
using System;
using System.Globalization;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Csv
{
    public class DateTimeTypeConverter : DefaultTypeConverter
    {
        /// <summary>
        /// The Z is quoted text, not a format specifier, so no time zone conversion happens:
        /// 14:05:09 is written as T14:05:09Z whatever the value's Kind.
        /// </summary>
        private const string FORMAT_STRING = "yyyy-MM-dd'T'HH:mm:ss'Z'";
        private const string FORMAT_STRING_MS = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

        public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value is DateTime dateTime)
            {
                // Milliseconds need a member carrying the attribute with HasMilliseconds true; a
                // missing member, a missing attribute or HasMilliseconds false all fall through to
                // the seconds-only format.
                if (memberMapData?.Member != null)
                {
                    var precisionAttribute = memberMapData.Member.GetCustomAttributes(typeof(DateTimePrecisionAttribute), false).FirstOrDefault() as DateTimePrecisionAttribute;
                    if (precisionAttribute != null)
                    {
                        if (precisionAttribute.HasMilliseconds)
                        {
                            return dateTime.ToString(FORMAT_STRING_MS, CultureInfo.InvariantCulture);
                        }
                    }
                }
                return dateTime.ToString(FORMAT_STRING, CultureInfo.InvariantCulture);
            }
            return base.ConvertToString(value, row, memberMapData);
        }
    }
}

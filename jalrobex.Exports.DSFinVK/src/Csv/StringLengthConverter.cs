/*
 * Shortens string values to the length from a MaxLengthAttribute on the mapped property before the
 * base converter writes them; strings without the attribute and non-string values pass through
 * unchanged.
 */
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using jalrobex.Exports.Common.Extensions;

namespace jalrobex.Exports.DSFinVK.Csv
{
    public class StringLengthConverter : DefaultTypeConverter
    {
        public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value is string stringValue)
            {
                var maxLengthAttribute = memberMapData.Member.GetCustomAttributes(typeof(MaxLengthAttribute), false).FirstOrDefault() as MaxLengthAttribute;
                if (maxLengthAttribute != null)
                    stringValue = stringValue.SafeSubstring(0, maxLengthAttribute.Length);

                return base.ConvertToString(stringValue, row, memberMapData);
            }
            return base.ConvertToString(value, row, memberMapData);
        }

        /// <summary>
        /// Reading returns the field text as it is; no length limit is applied when parsing.
        /// </summary>
        public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            return text;
        }
    }
}

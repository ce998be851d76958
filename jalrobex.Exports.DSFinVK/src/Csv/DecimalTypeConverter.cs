/*
 * Writes decimals with a comma separator and a fixed number of places from the property's
 * PrecisionAttribute, or two places without one.
 */
using System.Globalization;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Csv
{
    public class DecimalTypeConverter : DefaultTypeConverter
    {
        public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value is decimal decimalValue)
            {
                // Invariant culture is read-only, so it is cloned before its separator is changed;
                // the clone is built anew on every call.
                var cultureWithComma = CultureInfo.InvariantCulture.Clone() as CultureInfo;
                cultureWithComma.NumberFormat.NumberDecimalSeparator = ",";

                var precisionAttribute = memberMapData.Member.GetCustomAttributes(typeof(PrecisionAttribute), false).FirstOrDefault() as PrecisionAttribute;
                if (precisionAttribute != null)
                {                    
                    // F formatting rounds and pads: with precision 3, 2.5m becomes 2,500 and
                    // 1.23456m becomes 1,235.
                    return decimalValue.ToString($"F{precisionAttribute.Precision}", cultureWithComma);
                }               
                return decimalValue.ToString("F2", cultureWithComma);
            }
            return base.ConvertToString(value, row, memberMapData);
        }
    }
}

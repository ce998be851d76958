/*
 * Writes bool values as "1" for true and "0" for false instead of CsvHelper's default text; any
 * non-bool value goes to the base converter unchanged.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using jalrobex.Exports.DSFinVK.Extensions;

namespace jalrobex.Exports.DSFinVK.Csv
{
    public class BoolTypeConverter : DefaultTypeConverter
    {
        public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value is bool boolValue)
            {
                if (!boolValue)
                    return "0";
                return "1";
            }
            return base.ConvertToString(value, row, memberMapData);
        }
    }
}

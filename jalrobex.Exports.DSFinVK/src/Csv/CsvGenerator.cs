/*
 * Writes a sequence of records to a CSV file at the given path with CsvHelper, using semicolons,
 * CRLF line ends and the invariant culture. The bool, DateTime and decimal converters are
 * registered on the writer's cache before any record is written, so every property of those types
 * goes through them. An existing file at the path is overwritten.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using jalrobex.Exports.DSFinVK.Csv;

namespace jalrobex.Exports.DSFinVK.Csv
{
    public class CsvGenerator
    {
        public async Task WriteAsync<T>(string path, IEnumerable<T> records)
        {
            using (var writer = new StreamWriter(path))
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                csv.Configuration.TypeConverterCache.AddConverter<bool>(new BoolTypeConverter());
                csv.Configuration.TypeConverterCache.AddConverter<DateTime>(new DateTimeTypeConverter());
                csv.Configuration.TypeConverterCache.AddConverter<decimal>(new DecimalTypeConverter());
                csv.Configuration.Delimiter = ";";
                csv.Configuration.NewLine = NewLine.CRLF;
                await csv.WriteRecordsAsync(records);
            }
        }
    }
}

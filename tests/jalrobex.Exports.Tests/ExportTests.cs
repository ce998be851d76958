/*
 * Runs the sample export into a fresh temporary folder and checks the result: one folder per daily
 * closing, an index.xml that passes DTD validation and lists exactly the CSV files and headers
 * written, and selected cells of several CSV tables. A second test puts a file where one closing's
 * folder must go and expects the whole export to throw IOException rather than skip that closing.
 * Both tests share the Sample input path, and the Rows helper reads a table without its header
 * line.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace jalrobex.Exports.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// The path climbs five directory levels from the test's output folder to reach the example
        /// input, so it depends on the build output layout; moving the test project or changing its
        /// output path breaks it.
        /// </summary>
        private static string Sample => Path.Combine(AppContext.BaseDirectory, "../../../../../jalrobex.Exports.DSFinVK/example/sample.json");

        [Fact]
        public async Task SampleDays_AreExportedAsOneCompleteFolderPerDailyClosing()
        {
            // A GUID-named folder keeps each run apart from other runs; the test never deletes it.
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            await ExampleExport.RunAsync(Sample, target, NullLogger.Instance);

            // Sorting puts the folders in closing order, because the names start with a date and
            // end in a zero-padded closing number.
            var folders = Directory.GetDirectories(target).Select(Path.GetFileName).OrderBy(x => x).ToArray();
            Assert.Equal(new[] { "2026-12-14_00001", "2026-12-15_00002" }, folders);
            var day1 = Path.Combine(target, folders[0]);
            var day2 = Path.Combine(target, folders[1]);

            // index.xml is valid against the DTD and names exactly the files and columns written.
            using (var reader = XmlReader.Create(Path.Combine(day1, "index.xml"), new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, ValidationType = ValidationType.DTD, XmlResolver = new XmlUrlResolver() }))
            {
                // The validating reader checks index.xml against its DTD while XDocument.Load
                // reads it, so a DTD violation throws here; DtdProcessing.Parse and the
                // XmlUrlResolver let the reader load the DTD the document references.
                var index = XDocument.Load(reader);
                var tables = index.Descendants("Table").ToList();
                // Both sides are sorted, so order does not matter, but a CSV missing from the
                // index or an index entry without a file fails the test.
                Assert.Equal(Directory.GetFiles(day1, "*.csv").Select(Path.GetFileName).OrderBy(x => x), tables.Select(t => t.Element("URL").Value).OrderBy(x => x));
                foreach (var table in tables)
                {
                    var header = File.ReadLines(Path.Combine(day1, table.Element("URL").Value)).First();
                    // The first line of each CSV must equal that table's VariableColumn names
                    // joined with ';' in index order.
                    Assert.Equal(string.Join(";", table.Descendants("VariableColumn").Select(c => c.Element("Name").Value)), header);
                }
            }

            // Index 1 is the first data row after the header; amounts use a decimal comma.
            Assert.EndsWith(";23,80;0,00", File.ReadAllLines(Path.Combine(day1, "cashpointclosing.csv"))[1]);
            // Skip(3) drops the first three columns, so only the payment type, an empty column and
            // the amount are compared.
            Assert.Equal(new[] { "Bar;;0,00", "ECKarte;;23,80" }, Rows(day1, "payment.csv").Select(r => string.Join(";", r.Skip(3))));
            Assert.Equal("3,50000;3,27000;0,23000", string.Join(";", Rows(day1, "lines_vat.csv")[0].Skip(6)));
            Assert.Equal("1", Rows(day1, "transactions.csv").Single(r => r[3] == "ft3#")[8]);
            Assert.Equal("KASSE-0001;1;ft1#", string.Join(";", Rows(day1, "references.csv").Single().Skip(8)));
            Assert.Equal("KASSE-0001;1;ft2#", string.Join(";", Rows(day2, "references.csv").Single().Skip(8)));
            Assert.Single(Rows(day2, "subitems.csv"));
            Assert.Equal("Getraenke Vertrieb KG", Rows(day2, "pa.csv").Single()[4]);
            Assert.Equal(3, Rows(day2, "transactions_tse.csv").Length);
            Assert.Equal("ecdsa-plain-SHA256", Rows(day2, "tse.csv").Single()[5]);
        }

        [Fact]
        public async Task FailingDailyClosing_FailsTheExport()
        {
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(target);
            // A plain file with the first closing's folder name makes creating that folder fail.
            File.WriteAllText(Path.Combine(target, "2026-12-14_00001"), "a file where the folder goes");
            await Assert.ThrowsAsync<IOException>(() => ExampleExport.RunAsync(Sample, target, NullLogger.Instance));
        }

        /// <summary>
        /// Split keeps empty fields, so column positions stay aligned with the header even where a
        /// value is blank, as in "Bar;;0,00".
        /// </summary>
        private static string[][] Rows(string folder, string file) =>
            File.ReadAllLines(Path.Combine(folder, file)).Skip(1).Select(x => x.Split(';')).ToArray();
    }
}

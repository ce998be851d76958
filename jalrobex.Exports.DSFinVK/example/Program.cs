// Example: reads queue items, receipt journal entries and optional master data from one JSON file
// and writes the DSFinV-K export into the given folder.
// Usage: dotnet run --project jalrobex.Exports.DSFinVK/example -- <input.json> <target folder>
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.Common.Repositories;
using jalrobex.Exports.DSFinVK;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.ifPOS.v1;
using jalrobex.storage.V0;
using jalrobex.storage.V0.MasterData;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Exactly two arguments are needed; anything else prints the usage line and exits with code 1.
if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: <input.json> <target folder>");
    return 1;
}

// The logger factory is disposed as soon as the export finishes, before the folder listing is
// printed.
using (var loggerFactory = LoggerFactory.Create(builder => builder.AddSimpleConsole(o => o.SingleLine = true)))
{
    await ExampleExport.RunAsync(args[0], args[1], loggerFactory.CreateLogger("DSFinVK"));
}
// Lists each direct subfolder of the target in name order with a count of its own files, not
// counting those in nested folders.
foreach (var folder in Directory.GetDirectories(args[1]).OrderBy(x => x))
{
    Console.WriteLine($"{folder}: {Directory.GetFiles(folder).Length} files");
}
return 0;

public static class ExampleExport
{
    /// <summary>Hands the input file's queue items, journal and master data to the exporter.</summary>
    public static async Task RunAsync(string inputFile, string targetDirectory, ILogger logger)
    {
        // DateParseHandling.None keeps date-like strings inside the request and response objects
        // as plain strings, so they are written back unchanged instead of being reformatted.
        var input = JsonConvert.DeserializeObject<ExampleInput>(File.ReadAllText(inputFile), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        // The queue item stores request and response as strings, so the JSON objects are written
        // back compactly for the splitter to read again.
        var queueItems = input.QueueItems.Select(x => new ftQueueItem
        {
            ftQueueItemId = x.ftQueueItemId,
            cbReceiptMoment = x.cbReceiptMoment,
            cbReceiptReference = x.cbReceiptReference,
            request = x.request.ToString(Formatting.None),
            response = x.response.ToString(Formatting.None)
        }).ToList();

        // Without master data in the input, the exporter gets null instead of a provider.
        var exporter = new DSFinVKExporter(logger,
            new ReceiptJournalRepository(input.ReceiptJournal), new QueueItemRepository(queueItems),
            new ReceiptReferenceRepository(queueItems), new DailyClosingRepository(),
            input.MasterData == null ? null : new MasterDataConfigurationProvider(input.MasterData));

        Directory.CreateDirectory(targetDirectory);
        // FirstZNumber 1 numbers the first daily closing 1; From 0 and To long.MaxValue together
        // span every non-negative TimeStamp.
        await exporter.ExportAsync(new DSFinVKParameters
        {
            CashboxIdentification = input.CashboxIdentification,
            TSECertificateBase64 = input.TSECertificateBase64,
            FirstZNumber = 1,
            From = 0,
            To = long.MaxValue,
            TargetDirectory = targetDirectory
        });
    }
}

class ExampleInput
{
    /// <summary>
    /// Defaults keep a missing identification, queue item list or journal from deserializing as
    /// null.
    /// </summary>
    public string CashboxIdentification { get; set; } = "";
    public string TSECertificateBase64 { get; set; }
    public MasterDataConfiguration MasterData { get; set; }
    public List<ExampleQueueItem> QueueItems { get; set; } = new();
    public List<ftReceiptJournal> ReceiptJournal { get; set; } = new();
}

/// <summary>A queue item whose request and response are written as JSON objects.</summary>
class ExampleQueueItem
{
    public Guid ftQueueItemId { get; set; }
    public DateTime cbReceiptMoment { get; set; }
    public string cbReceiptReference { get; set; }
    /// <summary>
    /// A missing request or response becomes an empty object, written as "{}".
    /// </summary>
    public JObject request { get; set; } = new();
    public JObject response { get; set; } = new();
}

/// <summary>
/// Returns the same sequence on every call.
/// </summary>
class QueueItemRepository(IEnumerable<ftQueueItem> items) : IReadOnlyQueueItemRepository
{
    public IEnumerable<ftQueueItem> GetEnumerable() => items;
}

class ReceiptJournalRepository(IEnumerable<ftReceiptJournal> items) : IReadOnlyReceiptJournalRepository
{
    public IEnumerable<ftReceiptJournal> GetEnumerable() => items;
}

/// <summary>
/// A receipt references the earlier receipt whose cbReceiptReference equals its
/// cbPreviousReceiptReference; without one in this queue, the source stays unknown.
/// </summary>
class ReceiptReferenceRepository(IEnumerable<ftQueueItem> items) : IReadOnlyReceiptReferenceRepository
{
    public IEnumerable<ReceiptReferencesGroupedData> GetEnumerable()
    {
        // Enumerated lazily, so each enumeration deserializes every request again.
        foreach (var target in items)
        {
            var request = JsonConvert.DeserializeObject<ReceiptRequest>(target.request);
            if (string.IsNullOrEmpty(request.cbPreviousReceiptReference))
            {
                continue;
            }
            // Picks the latest other item with the matching reference at or before the target's
            // moment. For example, if A and B both have reference R1 at 10:00 and 11:00 and the
            // target is at 12:00, B is the source.
            var source = items.Where(x => x.cbReceiptReference == request.cbPreviousReceiptReference && x.cbReceiptMoment <= target.cbReceiptMoment && x != target)
                              .OrderByDescending(x => x.cbReceiptMoment).FirstOrDefault();
            yield return new ReceiptReferencesGroupedData
            {
                TargetQueueItemId = target.ftQueueItemId,
                TargetReceiptIdentification = JsonConvert.DeserializeObject<ReceiptResponse>(target.response).ftReceiptIdentification,
                TargetReceiptCaseData = request.ftReceiptCaseData,
                SourceQueueItemId = source?.ftQueueItemId,
                SourceReceiptIdentification = source == null ? request.cbPreviousReceiptReference : JsonConvert.DeserializeObject<ReceiptResponse>(source.response).ftReceiptIdentification
            };
        }
    }
}

class DailyClosingRepository : IDailyClosingRepository
{
    /// <summary>
    /// Keyed by queue item id, so inserting a closing for the same receipt again replaces it.
    /// </summary>
    private readonly Dictionary<Guid, DailyClosing> _dailyClosings = new();
    public IEnumerable<DailyClosing> GetEnumerable() => _dailyClosings.Values;
    public void InsertOrUpdate(DailyClosing dailyClosing) => _dailyClosings[dailyClosing.ftQueueItemId] = dailyClosing;
}

/// <summary>
/// Returns the same object on each call as an already completed task.
/// </summary>
class MasterDataConfigurationProvider(MasterDataConfiguration masterData) : IReadOnlyMasterDataConfiguration
{
    public Task<MasterDataConfiguration> GetMasterDataConfiguration() => Task.FromResult(masterData);
}

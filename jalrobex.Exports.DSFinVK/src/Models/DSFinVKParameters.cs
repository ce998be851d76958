/*
 * Settings for one DSFinV-K export run, passed whole to every row factory; some defaults apply
 * when a property is left unset.
 */
using jalrobex.Exports.Common.Helpers;

namespace jalrobex.Exports.DSFinVK.Models
{
    public class DSFinVKParameters
    {
        public string CashboxIdentification { get; set; }
        public string TSECertificateBase64 { get; set; }
        public int FirstZNumber { get; set; }
        public string TargetDirectory { get; set; } = "./";
        public string MiddlewareVersion { get; set; } = "1.3";
        public long From { get; set; }
        public long To { get; set; }
        public string PublicKeyBase64 { get; set; }
        public string SignAlgorithm { get; set; }
        public string TimeFormat { get; set; }
        /// <summary>
        /// Off stops the formatter from writing references.csv.
        /// </summary>
        public ReferencesLookUpType ReferencesLookUpType { get; set; } = ReferencesLookUpType.InclusiveLookUp;
        public bool SkipDuplicatedReceipts { get; set; }
        /// <summary>
        /// True makes the formatter export every receipt, not only process-type ones.
        /// </summary>
        public bool IncludeOrders { get; set; } = true;
    }
}

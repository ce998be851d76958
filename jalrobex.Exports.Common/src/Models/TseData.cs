/*
 * Holds the TSE public key, sign algorithm and time format.
 */
namespace jalrobex.Exports.Common.Models
{
    public class TseData
    {
        public string PublicKeyBase64 { get; set; }
        public string SignAlgorithm { get; set; }
        public string TimeFormat { get; set; }
    }
}

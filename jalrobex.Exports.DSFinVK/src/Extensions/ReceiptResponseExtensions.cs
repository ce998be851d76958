/*
 * Reads a timestamp out of a receipt response's signatures by signature type.
 */
using System;
using System.Globalization;
using System.Linq;
using jalrobex.Exports.DSFinVK.Constants;
using jalrobex.ifPOS.v1;

namespace jalrobex.Exports.DSFinVK.Extensions
{
    public static class ReceiptResponseExtensions
    {
        public static DateTime? GetDateTimeFromSignature(this ReceiptResponse receiptResponse, SignatureTypesDE signatureType)
        {
            var signature = receiptResponse.ftSignatures.FirstOrDefault(x => x.ftSignatureType == (long) signatureType)?.Data;
            if (string.IsNullOrEmpty(signature))
            {
                return null;
            }
            // No matching signature or empty data returns null above; data not in this exact
            // pattern with milliseconds makes ParseExact throw a FormatException, and the parsed
            // value is adjusted to UTC.
            return DateTime.ParseExact(signature, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }
    }
}

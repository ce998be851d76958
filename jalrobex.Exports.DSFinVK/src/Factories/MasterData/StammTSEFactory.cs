/*
 * Builds the TSE row for a closing. Public key, signing algorithm and time format are read from
 * the closing response's signatures, with the supplied TSE data as a fallback. The configured
 * certificate is spread across five columns.
 */
using System;
using System.Linq;
using jalrobex.ifPOS.v1;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.MasterData;
using jalrobex.Exports.Common.Extensions;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Factories.MasterData
{
    public class StammTSEFactory
    {
        private readonly DSFinVKParameters _parameters;

        public StammTSEFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        public StammTSE Create(ReceiptResponse dailyClosingResponse, long zNumber, DateTime dailyClosingMoment, TseData tseData)
        {
            // Each value is the data of the first signature of that type. A missing type leaves
            // null, which the lines below try to fill from tseData.
            var publicKey = dailyClosingResponse.ftSignatures.FirstOrDefault(x => x.ftSignatureType == (long) SignatureTypesDE.PublicKey)?.Data;
            var signAlgorithm = dailyClosingResponse.ftSignatures.FirstOrDefault(x => x.ftSignatureType == (long) SignatureTypesDE.SignAlgorithm)?.Data;
            var timeFormat = dailyClosingResponse.ftSignatures.FirstOrDefault(x => x.ftSignatureType == (long) SignatureTypesDE.TimeFormat)?.Data;
            publicKey ??= tseData?.PublicKeyBase64;
            signAlgorithm ??= tseData?.SignAlgorithm;
            timeFormat ??= tseData?.TimeFormat;

            // The TSE id and the serial number are both derived from the resolved public key, so
            // they follow whichever source supplied it. The certificate pieces start at characters
            // 0, 1000, 2000, 3000 and 4000.
            return new StammTSE
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                TSE_ID = TseIdProvider.GetIdByPublicKey(publicKey!),
                TSE_SERIAL = Conversion.FromTsePublicKeyToSerialNumber(publicKey!),
                TSE_SIG_ALGO = signAlgorithm,
                TSE_ZEITFORMAT = timeFormat,
                TSE_PD_ENCODING = "UTF-8",
                TSE_PUBLIC_KEY = publicKey,
                TSE_ZERTIFIKAT_I = _parameters.TSECertificateBase64.SafeSubstring(0, 1000),
                TSE_ZERTIFIKAT_II = _parameters.TSECertificateBase64.SafeSubstring(1000, 2000),
                TSE_ZERTIFIKAT_III = _parameters.TSECertificateBase64.SafeSubstring(2000, 3000),
                TSE_ZERTIFIKAT_IV = _parameters.TSECertificateBase64.SafeSubstring(3000, 4000),
                TSE_ZERTIFIKAT_V = _parameters.TSECertificateBase64.SafeSubstring(4000, 5000)
            };
        }
    }
}

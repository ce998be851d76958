using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;

namespace jalrobex.Exports.Common.Helpers
{
    public static class Conversion
    {
        /// <summary>
        /// ISO 3166 alpha-2 to alpha-3 ("DE" gives "DEU"). Null and empty stay as they are, so do
        /// codes that are not alpha-2 or are unknown.
        /// </summary>
        public static string From2DigitsTo3DigitsCountryCode(string countryCode)
        {
            if (string.IsNullOrEmpty(countryCode) || countryCode.Length != 2)
            {
                return countryCode;
            }
            try
            {
                return new RegionInfo(countryCode).ThreeLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return countryCode;
            }
        }

        /// <summary>
        /// The TSE serial number is the SHA-256 hash of its public key, written as hex.
        /// </summary>
        public static string FromTsePublicKeyToSerialNumber(string publicKeyBase64)
        {
            if (string.IsNullOrEmpty(publicKeyBase64))
            {
                return null;
            }
            using (var sha256 = SHA256.Create())
            {
                return string.Concat(sha256.ComputeHash(Convert.FromBase64String(publicKeyBase64)).Select(b => b.ToString("x2")));
            }
        }
    }
}

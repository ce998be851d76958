namespace jalrobex.Exports.Common.Helpers
{
    public static class TseIdProvider
    {
        /// <summary>
        /// A stable numeric id for a TSE, taken from its public key (CRC-32 cut to a positive
        /// int); 0 when the key is unknown.
        /// </summary>
        public static int GetIdByPublicKey(string publicKeyBase64) =>
            string.IsNullOrEmpty(publicKeyBase64) ? 0 : (int)(new CRC32().ComputeHash(publicKeyBase64).Value & 0x7FFFFFFF);
    }
}

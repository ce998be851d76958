namespace jalrobex.Exports.DSFinVK.Constants
{
    /// <summary>
    /// ftSignatureType codes of the German TSE signatures in a receipt response.
    /// </summary>
    public enum SignatureTypesDE : long
    {
        TransactionNumber = 0x4445000000000010,
        SignatureCounter = 0x4445000000000011,
        StartTime = 0x4445000000000012,
        LogTime = 0x4445000000000013,
        ProcessType = 0x4445000000000014,
        ProcessData = 0x4445000000000015,
        Signature = 0x4445000000000016,
        VorgangsBeginn = 0x4445000000000017,
        SignAlgorithm = 0x444500000000001B,
        TimeFormat = 0x444500000000001C,
        PublicKey = 0x444500000000001E
    }
}

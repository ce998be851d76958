namespace jalrobex.Exports.Common.Helpers
{
    public enum ReferencesLookUpType
    {
        /// <summary>No references are exported.</summary>
        Off,
        /// <summary>References are exported, also those to receipts outside the exported range.</summary>
        InclusiveLookUp
    }
}

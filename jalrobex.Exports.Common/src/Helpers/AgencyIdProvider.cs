using System;

namespace jalrobex.Exports.Common.Helpers
{
    public static class AgencyIdProvider
    {
        /// <summary>
        /// A stable numeric id for an agency GUID (its CRC-32), so that the agency table and the
        /// lines name the same agency alike; 0 (no agency) when there is no valid GUID.
        /// </summary>
        public static long GetIdByGuid(string agencyId) =>
            Guid.TryParse(agencyId, out var guid) ? new CRC32().ComputeHash(guid.ToString()).Value : 0;
    }
}

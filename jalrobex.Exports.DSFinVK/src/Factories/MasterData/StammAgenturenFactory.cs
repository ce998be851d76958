/*
 * Turns each agency in the master data into one agency row stamped with the closing's cashbox id,
 * Z number and time. Missing master data or a missing agency list yields no rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalrobex.storage.V0.MasterData;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.MasterData;

namespace jalrobex.Exports.DSFinVK.Factories.MasterData
{
    public class StammAgenturenFactory
    {
        private readonly DSFinVKParameters _parameters;

        public StammAgenturenFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Create is an iterator, so nothing is read until the result is enumerated, and each
        /// enumeration builds new rows.
        /// </summary>
        public IEnumerable<StammAgentur> Create(MasterDataConfiguration masterData, long zNumber, DateTime dailyClosingMoment)
        {
            var agencies = masterData?.Agencies ?? Enumerable.Empty<AgencyMasterData>();
            foreach (var agency in agencies)
            {
                // The agency id is looked up from the agency id's string form, the name is cut to
                // at most 60 characters, and the two-letter country code is turned into a
                // three-letter one.
                yield return new StammAgentur
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    AGENTUR_ID = AgencyIdProvider.GetIdByGuid(agency.AgencyId.ToString()),
                    AGENTUR_NAME = agency.Name.SafeSubstring(0, 60),
                    AGENTUR_STRASSE = agency.Street,
                    AGENTUR_PLZ = agency.Zip,
                    AGENTUR_ORT = agency.City,
                    AGENTUR_LAND = Conversion.From2DigitsTo3DigitsCountryCode(agency.Country),
                    AGENTUR_STNR = agency.TaxId,
                    AGENTUR_USTID = agency.VatId
                };
            }
        }
    }
}

/*
 * Builds the single location row for a closing from the outlet in the master data, stamped with
 * the cashbox id, Z number and closing time.
 */
using System;
using System.Linq;
using jalrobex.ifPOS.v1;
using jalrobex.storage.V0.MasterData;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.MasterData;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Extensions;

namespace jalrobex.Exports.DSFinVK.Factories.MasterData
{
    public class StammOrteFactory
    {
        private readonly DSFinVKParameters _parameters;

        public StammOrteFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// If the master data or its outlet is missing, every location field is null. The country
        /// value still goes through the two-to-three-letter conversion.
        /// </summary>
        public StammOrt Create(MasterDataConfiguration masterData, long zNumber, DateTime dailyClosingMoment)
        {
            return new StammOrt
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                LOC_NAME = masterData?.Outlet?.OutletName,
                LOC_STRASSE = masterData?.Outlet?.Street,
                LOC_PLZ = masterData?.Outlet?.Zip,
                LOC_ORT = masterData?.Outlet?.City,
                LOC_LAND = Conversion.From2DigitsTo3DigitsCountryCode(masterData?.Outlet?.Country),
                LOC_USTID = masterData?.Outlet?.VatId
            };
        }
    }
}

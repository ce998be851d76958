// Stand-in for the maker's jalrobex.storage.V0.MasterData types (no registry serves them): the members this project calls.
using System;
using System.Collections.Generic;

namespace jalrobex.storage.V0.MasterData
{
    public class MasterDataConfiguration
    {
        public AccountMasterData Account { get; set; }
        public OutletMasterData Outlet { get; set; }
        public IEnumerable<AgencyMasterData> Agencies { get; set; }
        public IEnumerable<PosSystemMasterData> PosSystems { get; set; }
    }

    public class AccountMasterData
    {
        public string AccountName { get; set; }
        public string Street { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string TaxId { get; set; }
        public string VatId { get; set; }
    }

    public class OutletMasterData
    {
        public string OutletName { get; set; }
        public string Street { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string VatId { get; set; }
    }

    public class AgencyMasterData
    {
        public Guid AgencyId { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string TaxId { get; set; }
        public string VatId { get; set; }
    }

    public class PosSystemMasterData
    {
        public Guid PosSystemId { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string BaseCurrency { get; set; }
    }
}

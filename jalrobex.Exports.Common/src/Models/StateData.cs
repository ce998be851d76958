using jalrobex.storage.V0.MasterData;

namespace jalrobex.Exports.Common.Models
{
    /// <summary>
    /// Read from ReceiptResponse.ftStateData.
    /// </summary>
    public class StateData
    {
        public MasterDataConfiguration MasterData { get; set; }
    }
}

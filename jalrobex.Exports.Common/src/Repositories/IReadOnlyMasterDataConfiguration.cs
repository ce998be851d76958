/*
 * Supplies the master data configuration through an asynchronous call.
 */
using System.Threading.Tasks;
using jalrobex.storage.V0.MasterData;

namespace jalrobex.Exports.Common.Repositories
{
    public interface IReadOnlyMasterDataConfiguration
    {
        Task<MasterDataConfiguration> GetMasterDataConfiguration();
    }
}

/*
 * Stores each daily closing with its Z number and moment, and lists the stored closings.
 */
using System.Collections.Generic;
using jalrobex.Exports.Common.Models;

namespace jalrobex.Exports.Common.Repositories
{
    public interface IDailyClosingRepository
    {
        IEnumerable<DailyClosing> GetEnumerable();
        void InsertOrUpdate(DailyClosing dailyClosing);
    }
}

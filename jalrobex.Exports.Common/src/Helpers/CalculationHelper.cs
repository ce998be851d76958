using System;

namespace jalrobex.Exports.Common.Helpers
{
    /// <summary>
    /// Signs of charge and pay item amounts: an amount counts negative when the amount or the
    /// quantity is negative, or when the item case carries the position cancellation flag.
    /// </summary>
    public static class CalculationHelper
    {
        private const long POSITION_CANCELLATION_FLAG = 0x0100_0000;

        public static bool IsPositionCancellation(long ftItemCase) => (ftItemCase & POSITION_CANCELLATION_FLAG) == POSITION_CANCELLATION_FLAG;

        public static decimal GetSignOfAmount(long ftItemCase, decimal quantity, decimal amount) =>
            amount < 0 || quantity < 0 || IsPositionCancellation(ftItemCase) ? -1 : 1;

        public static decimal GetAmount(this long ftItemCase, decimal quantity, decimal amount) =>
            GetSignOfAmount(ftItemCase, quantity, amount) * Math.Abs(amount);

        /// <summary>
        /// A pay item turned into a business case moves money the other way: paid in is revenue.
        /// </summary>
        public static decimal InverseAmountOnPayitemReceivable(decimal amount) => -amount;
    }
}

/*
 * Exposes the asynchronous POS interface synchronously by blocking on each async call. Journal
 * requests go through the older v0 interface instead.
 */
using System.IO;
using jalrobex.ifPOS.v1;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono
{
    public class MonoPos : IMonoPos
    {
        private readonly IPOS _pos;

        public MonoPos(IPOS pos)
        {
            _pos = pos;
        }

        [DatetimeBehavior]
        public ReceiptResponse Sign(ReceiptRequest request)
        {
            return _pos.SignAsync(request).Result;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the wrapped instance also implements the v0
        /// interface.
        /// </summary>
        public Stream Journal(long ftJournalType, long from, long to)
        {
            return ((jalrobex.ifPOS.v0.IPOS)_pos).Journal(ftJournalType, from, to);
        }

        public EchoResponse Echo(EchoRequest message)
        {
            return _pos.EchoAsync(message).Result;
        }
    }
}

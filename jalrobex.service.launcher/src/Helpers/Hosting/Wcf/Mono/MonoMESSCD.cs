using jalrobex.ifPOS.v1.me;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono
{
    /// <summary>
    /// Synchronous contract over IMESSCD: the call blocks on the async method.
    /// </summary>
    public class MonoMESSCD : IMonoMESSCD
    {
        private readonly IMESSCD _sscd;

        public MonoMESSCD(IMESSCD sscd)
        {
            _sscd = sscd;
        }

        public ScuMeEchoResponse Echo(ScuMeEchoRequest request)
        {
            return _sscd.EchoAsync(request).Result;
        }
    }
}

// Stand-in for the maker's jalrobex.Middleware.Interface.Client options (no registry serves them): the members this project calls.
using System;

namespace jalrobex.Middleware.Interface.Client
{
    public class ClientOptions
    {
        public Uri Url { get; set; }
        public RetryPolicyOptions RetryPolicyOptions { get; set; }
    }

    public class RetryPolicyOptions
    {
        public int Retries { get; set; }
        public TimeSpan DelayBetweenRetries { get; set; }
        public TimeSpan ClientTimeout { get; set; }

        public static RetryPolicyOptions Default => new RetryPolicyOptions { Retries = 2, DelayBetweenRetries = TimeSpan.FromSeconds(5), ClientTimeout = TimeSpan.FromSeconds(15) };
    }
}

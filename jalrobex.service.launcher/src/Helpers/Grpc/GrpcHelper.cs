using System.IO;
using Grpc.Core;

namespace jalrobex.service.launcher.Helpers.Grpc
{
    public static class GrpcHelper
    {
        /// <summary>TLS credentials that trust the PEM root certificate(s) in the given file.</summary>
        public static ChannelCredentials CreateSslCredentials(string rootCertificatePath) => new SslCredentials(File.ReadAllText(rootCertificatePath));
    }
}

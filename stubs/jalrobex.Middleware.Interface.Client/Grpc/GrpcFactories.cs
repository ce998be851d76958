// Stand-in for the maker's jalrobex.Middleware.Interface.Client.Grpc factories (no registry serves them, nor the gRPC contracts they need): each says so when called.
using System;
using System.Threading.Tasks;
using Grpc.Core;
using jalrobex.ifPOS.v1;
using jalrobex.ifPOS.v1.de;
using jalrobex.ifPOS.v1.me;

namespace jalrobex.Middleware.Interface.Client.Grpc
{
    public class GrpcClientOptions : ClientOptions
    {
        public ChannelCredentials ChannelCredentials { get; set; }
    }

    public static class GrpcPosFactory
    {
        public static Task<IPOS> CreatePosAsync(GrpcClientOptions options) => throw new NotImplementedException("gRPC clients are not available in this build.");
    }

    public static class GrpcDESSCDFactory
    {
        public static Task<IDESSCD> CreateSSCDAsync(GrpcClientOptions options) => throw new NotImplementedException("gRPC clients are not available in this build.");
    }

    public static class GrpcMESSCDFactory
    {
        public static Task<IMESSCD> CreateSSCDAsync(GrpcClientOptions options) => throw new NotImplementedException("gRPC clients are not available in this build.");
    }
}

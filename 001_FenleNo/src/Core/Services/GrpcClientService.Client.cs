/*
 * Declares the generated gRPC client property that the request methods call through, and marks the
 * class disposable.
 */
using System.Net.Http;
using FenleNo.Core.Models;
using FenleNoSrv.Protos;
using Grpc.Net.Client;

namespace FenleNo.Core.Services;

public partial class GrpcClientService : IDisposable
{
    private FenleNoFileSrv.FenleNoFileSrvClient Client { get; }
}

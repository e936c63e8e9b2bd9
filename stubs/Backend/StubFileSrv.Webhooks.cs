// Stands in for the backend's gRPC service FenleNoFileSrv: webhook files, kept in memory.
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class StubFileSrv
{
    private const string WebhookTemplate = "# One webhook per file.\nurl = \"\"\nmethod = \"POST\"\nevents = [\"file_changed\"]\n";

    public override Task<StringResult> GetWebhookConfigTemplate(Empty request, ServerCallContext context) =>
        Task.FromResult(new StringResult { Result = WebhookTemplate });

    public override Task<WebhookList> GetWebhookConfigs(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new WebhookList();
            result.Webhooks.Add(state.Webhooks.Select(w => w.Clone()));
            return Task.FromResult(result);
        }
    }

    /// <summary>A webhook file is valid when it names a URL.</summary>
    private static WebhookFile Webhook(WebhookRequest request) => new()
    {
        FileName = request.FileName,
        Content = request.Content,
        IsValid = System.Text.RegularExpressions.Regex.IsMatch(request.Content, @"(?m)^\s*url\s*=\s*""https?://[^""]+"""),
    };

    public override Task<Empty> AddWebhookConfig(WebhookRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.Webhooks.Any(w => w.FileName == request.FileName)) throw Exists(request.FileName);
            state.Webhooks.Add(Webhook(request));
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> ChangeWebhookConfig(WebhookRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var i = state.Webhooks.FindIndex(w => w.FileName == request.FileName);
            if (i < 0) throw NotFound(request.FileName);
            state.Webhooks[i] = Webhook(request);
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> RemoveWebhookConfig(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.Webhooks.RemoveAll(w => w.FileName == request.Value) == 0) throw NotFound(request.Value);
            return Task.FromResult(None);
        }
    }
}

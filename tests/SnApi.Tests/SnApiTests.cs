using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using MivoRia.Common.Shared.Core.Utility;

namespace SnApi.Tests;

public class SnApiTests : IClassFixture<SnApiHost>
{
    private readonly SnApiHost _api;

    public SnApiTests(SnApiHost api) => _api = api;

    [Fact]
    public async Task Token_IsIssuedForAClientIdOfThisMachine_AndRequestsWithoutItGet401()
    {
        string token = await _api.TokenAsync();

        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.SendAsync(HttpMethod.Get, "tests", null)).Status);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.SendAsync(HttpMethod.Get, "tests", "AAAAAAAAAAAAAAAAAAAAAA==")).Status);
        var (status, body) = await _api.SendAsync(HttpMethod.Get, "tests", token);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("success", (string?)body!["errors"]![0]!["message"]);
    }

    [Fact]
    public async Task Token_ForAnotherMachine_IsRefused()
    {
        string clientId = TokenUtility<AgentInfo, AesManaged>.GenerateSNAPISvcToken(new AgentInfo { MachineName = "other-host" },
            TokenUtility<AgentInfo, AesManaged>.DefaultSharedSecret, DateTime.UtcNow, 256, (aes, encoded) => encoded, 60);
        var reply = await _api.Http.PostAsync(_api.BaseUrl + "token", new FormUrlEncodedContent(new Dictionary<string, string> { ["client_id"] = clientId }));

        var errors = JsonNode.Parse(await reply.Content.ReadAsStringAsync())!.AsArray();
        Assert.Contains("not for this machine", (string?)errors[0]!["message"]);
    }

    [Fact]
    public async Task Token_ForAnAlteredClientId_IsRefusedLikeAnUnreadableOne()
    {
        byte[] clientId = Convert.FromBase64String(TokenUtility<AgentInfo, AesManaged>.GenerateSNAPISvcToken(new AgentInfo { MachineName = Environment.MachineName },
            TokenUtility<AgentInfo, AesManaged>.DefaultSharedSecret, DateTime.UtcNow, 256, (aes, encoded) => encoded, 60));
        clientId[3] ^= 0xFF; // garbles the first block only, so the padding still reads
        var reply = await _api.Http.PostAsync(_api.BaseUrl + "token", new FormUrlEncodedContent(new Dictionary<string, string> { ["client_id"] = Convert.ToBase64String(clientId) }));

        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
        Assert.DoesNotContain("access_token", await reply.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AsyncSnoTest_RunsSnsvctest_AndGetTestReturnsTheSummaryItPosted()
    {
        string token = await _api.TokenAsync();
        using var page = new HttpListener();
        string pageUrl = $"http://127.0.0.1:{SnApiHost.FreePort()}/";
        page.Prefixes.Add(pageUrl);
        page.Start();
        var served = page.GetContextAsync().ContinueWith(t => { using var w = new StreamWriter(t.Result.Response.OutputStream); w.Write("local page"); });

        var summary = await RunAsyncTest(token, $"{{\"testType\":\"sno\",\"testUrl\":\"{pageUrl}\"}}");
        string output;
        lock (_api.Output) output = _api.Output.ToString(); // the host's output is still being appended
        Assert.True(served.IsCompletedSuccessfully, output);
        // snsvctest's real-time summary (api_rt_fmt=Json) of the single-object fetch, as it POSTed it to -api_url
        Assert.Equal(2, (int)summary["TestDetail"]!["MonitorTypeId"]!);
        Assert.Equal(pageUrl.TrimEnd('/'), (string?)summary["Summary"]!["Request"]);
        Assert.Equal(0, (int)summary["Summary"]!["Raw"]!["ErrorCode"]!);
        Assert.Equal(1, (int)summary["Summary"]!["Counters"]!["Requests"]!);
    }

    [Fact]
    public async Task AsyncPingTest_RunsSnsvctestsPing_AndGetTestReturnsItsSummary()
    {
        SnApiHost.InstallTraceRouteUdp();
        var summary = await RunAsyncTest(await _api.TokenAsync(), "{\"testType\":\"ping\",\"testUrl\":\"http://127.0.0.1\"}");

        Assert.Equal(8, (int)summary["TestDetail"]!["MonitorTypeId"]!);
        Assert.Equal(0, (int)summary["Summary"]!["Raw"]!["ErrorCode"]!);
    }

    /// <summary>POST /tests/async, then GET /tests/{id} until it is no longer 202; the summary snsvctest posted back.</summary>
    async Task<JsonNode> RunAsyncTest(string token, string request)
    {
        var (_, started) = await _api.SendAsync(HttpMethod.Post, "tests/async", token, request);
        string id = (string)started!["results"]!["testExecutionId"]!;

        JsonNode? body = null;
        for (int i = 0; i < 600 && (body == null || (int)body["errors"]![0]!["code"]! == 202); i++)
        {
            await Task.Delay(100);
            body = (await _api.SendAsync(HttpMethod.Get, "tests/" + id, token)).Body;
        }
        return JsonNode.Parse((string)body!["results"]!["dictionary"]![0]!)!;
    }

    [Fact]
    public async Task GetTests_ListsOnlyTheTestsStartedWithTheCallersToken()
    {
        string mine = await _api.TokenAsync(), other = await _api.TokenAsync();
        var (_, started) = await _api.SendAsync(HttpMethod.Post, "tests/async", mine, $"{{\"testType\":\"sno\",\"testUrl\":\"http://127.0.0.1:{SnApiHost.FreePort()}/\"}}");
        string id = (string)started!["results"]!["testExecutionId"]!;

        var (_, others) = await _api.SendAsync(HttpMethod.Get, "tests", other);
        var (_, own) = await _api.SendAsync(HttpMethod.Get, "tests", mine);
        await _api.SendAsync(HttpMethod.Delete, "tests/" + id, mine);

        Assert.DoesNotContain(id, others!["results"]!["dictionary"]!.ToJsonString());
        Assert.Contains(id, own!["results"]!["dictionary"]!.ToJsonString());
    }

    [Fact]
    public async Task Network_ShowsTheMachinesNetworkSettings()
    {
        var (status, body) = await _api.SendAsync(HttpMethod.Get, "network", await _api.TokenAsync());

        Assert.Equal(HttpStatusCode.OK, status);
        var network = JsonNode.Parse((string)body!["results"]!["dictionary"]!)!;
        Assert.Contains(network["ip_addresses"]!.AsArray(), a => (string?)a!["address"] == "127.0.0.1");
        Assert.NotNull(network["dns"]);
        Assert.Equal("common", (string?)network["proxies"]![0]!["Key"]);
    }

    [Theory]
    [InlineData("{\"testType\":\"nope\",\"testUrl\":\"http://127.0.0.1\"}", "The nope is not supported.")]
    [InlineData("{\"testType\":\"ping\",\"testUrl\":\"127.0.0.1\"}", "The testUrl 127.0.0.1 is not a valid Uri.")]
    [InlineData("{\"testType\":\"ping\"}", "There must be at least two parameters.Specifically, testType and testUrl.")]
    public async Task BadTestRequests_GetTheApisErrorResponse(string request, string message)
    {
        var (status, body) = await _api.SendAsync(HttpMethod.Post, "tests/async", await _api.TokenAsync(), request);

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(404, (int)body!["errors"]![0]!["code"]!);
        Assert.Equal(message, (string?)body["errors"]![0]!["message"]);
    }

    [Fact]
    public async Task DynamicCaptureUrl_BeforeTheStaticSettingsAreLoaded_GetsTheApisErrorResponse()
    {
        // the node's monitor service on its shipped port: its node-configuration page answers with no overrides
        using var monitor = new HttpListener();
        monitor.Prefixes.Add("http://localhost:50120/monitorservice/web/");
        monitor.Start();
        _ = Task.Run(async () => { while (true) { var c = await monitor.GetContextAsync(); c.Response.Close(); } });

        var (status, body) = await _api.SendAsync(HttpMethod.Post, "tests/async", await _api.TokenAsync(), "{\"testType\":\"sno\",\"testUrl\":\"cp_cc_capture_dynamic\"}");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains(body!["errors"]!.AsArray(), e => ((string?)e!["message"])!.Contains("CaptureServerUploadUrl"));
    }

    [Fact]
    public async Task UnhandledException_GetsTheInternalErrorHandlersReply()
    {
        var (status, body) = await _api.SendAsync(HttpMethod.Get, "error", await _api.TokenAsync());

        Assert.Equal(HttpStatusCode.InternalServerError, status);
        Assert.Equal("Unhandled exception.", (string?)body!["errors"]![0]!["message"]);
    }
}

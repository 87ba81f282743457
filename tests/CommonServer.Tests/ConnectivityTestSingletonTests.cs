using System.Text;
using MivoRia.Common.Server.Connectivity;
using Xunit;

namespace CommonServer.Tests;

public class ConnectivityTestSingletonTests
{
    [Fact]
    public async Task PostMonitorQueryAsync_serves_again_after_a_second_of_steady_requests()
    {
        var singleton = ConnectivityTestSingleton.Init();
        async Task<string> Post()
        {
            using var body = new MemoryStream(Encoding.UTF8.GetBytes("{\"Tests\":[]}"));
            using var reader = new StreamReader(await singleton.PostMonitorQueryAsync(new Dictionary<string, string>(), body, null));
            return reader.ReadToEnd();
        }

        // The default limit is one request a second: the third of three quick requests is refused.
        var first = new[] { await Post(), await Post(), await Post() };
        Assert.Contains("Too many requests", first[2]);

        // Requests 300 ms apart for two seconds: once a second has passed they are served again.
        var later = new List<string>();
        for (int i = 0; i < 7; i++)
        {
            await Task.Delay(300);
            later.Add(await Post());
        }
        Assert.Contains(later, reply => !reply.Contains("Too many requests"));
    }
}

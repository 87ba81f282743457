using System.Net;
using System.Net.Sockets;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using Xunit;

namespace MonitorPlugins2.Tests;

/// <summary>MQTT plug-in (cp-mqtt) against mosquitto on a high port: connect, subscribe (wait for SUBACK), publish.</summary>
public class MqttTests
{
    private static Peer StartMosquitto()
    {
        var dir = Peer.NewDir();
        var port = Peer.FreePort();
        File.WriteAllText(Path.Combine(dir, "mosquitto.conf"), $"listener {port} 127.0.0.1\nallow_anonymous true\n");
        return Peer.Start(dir, port, "/usr/sbin/mosquitto", $"-c {dir}/mosquitto.conf");
    }

    /// <summary>
    /// The scheme defaults to plain cp-mqtt; the TLS test passes cp-mqtt-tls against the same plain
    /// broker.
    /// </summary>
    private static IReadOnlyDictionary<string, object> Run(int port, string requests, string scheme = "cp-mqtt") => Hosting.Metric(Hosting.Run("MqttTestMonitor",
        $"{scheme}://127.0.0.1:{port}", new Dictionary<string, object>
        {
            ["common.test.max-step-time"] = new Seconds(20),
            ["cp-mqtt.client-identifier"] = new ClientIdentifier("mivoria-test"),
            ["common.test.request-post-data"] = new RequestPostData(requests),
        }));

    [Fact]
    public void SubscribeAndPublish_WithTimings()
    {
        using var broker = StartMosquitto();
        // The subscribe comes before the publish on the same topic, so the subscription is
        // acknowledged before the message is sent.
        var metric = Run(broker.Port, "requesttype: subscribe\ntopic: mivoria/test\nrequesttype: publish\ntopic: mivoria/test\nmessage: hello");

        // On failure the assertion message shows the reported error code.
        Assert.False(metric.ContainsKey("cp-mqtt.results.error-code"), metric.GetValueOrDefault("cp-mqtt.results.error-code") as string);
        // All three timings are expected: connect, subscribe and publish.
        Hosting.AssertPhases(metric, "common.results.metrics.timeframe.connect", "cp-mqtt.results.metrics.time.subscribe", "cp-mqtt.results.metrics.time.publish");
        Assert.True((int)metric["cp-mqtt.results.metric.size.publish.message"] > 0);
    }

    [Fact]
    public void SubscribeWithoutSuback_IsSubscribeTimeOut()
    {
        // a broker that accepts the connection (CONNACK) and never acknowledges the subscription
        using var broker = new TcpListener(IPAddress.Loopback, 0);
        broker.Start();
        // The fake broker is left running in the background; the test never awaits it.
        _ = Task.Run(async () =>
        {
            using var client = await broker.AcceptTcpClientAsync();
            var stream = client.GetStream();
            // Reads the client's first packet, then sends the fixed reply the listener was set up
            // to give.
            await stream.ReadAsync(new byte[1024]);
            await stream.WriteAsync(new byte[] { 0x20, 2, 0, 0 });
            // Keeps reading until the client closes, so the connection stays open and the
            // subscribe waits without an answer.
            while (0 < await stream.ReadAsync(new byte[1024])) { }
        });
        var metric = Run(((IPEndPoint)broker.LocalEndpoint).Port, "requesttype: subscribe\ntopic: mivoria/test");

        Assert.Equal("cp-mqtt.results.error.subscribe-time-out", metric["cp-mqtt.results.error-code"]);
    }

    [Fact]
    public void TlsScheme_ToPlainBroker_IsConnectionFailure()
    {
        // cp-mqtt-tls asks for a secure transport, so the handshake with a plain broker must fail
        using var broker = StartMosquitto();
        var metric = Run(broker.Port, "requesttype: subscribe\ntopic: mivoria/test", "cp-mqtt-tls");

        Assert.Equal("cp-mqtt.results.error.connection-failure", metric["cp-mqtt.results.error-code"]);
    }

    [Fact]
    public void WildcardPublishTopic_IsInvalidTopic()
    {
        using var broker = StartMosquitto();
        // In MQTT, wildcards such as '#' are allowed only in subscriptions, not in publish topics.
        var metric = Run(broker.Port, "requesttype: publish\ntopic: mivoria/#\nmessage: hello");

        Assert.Equal("cp-mqtt.results.error.invalid-topic", metric["cp-mqtt.results.error-code"]);
        // The connection is still made, so its timing is expected even though the publish is
        // rejected.
        Hosting.AssertPhases(metric, "common.results.metrics.timeframe.connect");
    }
}

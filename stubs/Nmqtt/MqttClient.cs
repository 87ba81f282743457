// Replaces the in-house fork of Nmqtt (github.com/markallanson/nmqtt shape): the MqttClient that plug-in
// MivoRia.Agent.Monitor.Plugins.MqttTestMonitor builds with the agent's sockets, logging and timing services. The MQTT
// work is handed on to MQTTnet 5 over its own TCP/TLS channel (the socket provider is accepted but not used).
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MQTTnet;
using MQTTnet.Protocol;

namespace Nmqtt
{
    public enum MqttQos
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2,
        /// <summary>The SUBACK return code of a subscription that was not granted (MQTT 3.1.1, 3.9.3).</summary>
        Failure = 0x80
    }

    public enum ConnectionState
    {
        Disconnecting,
        Disconnected,
        Connecting,
        Connected,
        Faulted
    }

    public class ConnectionException : Exception
    {
        public ConnectionException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public class InvalidTopicException : Exception
    {
        public InvalidTopicException(string message, string topic) : base($"{message} (topic '{topic}')") { }
    }

    public sealed class MqttClient : IDisposable
    {
        private readonly IMqttClient _client;
        private readonly MqttClientOptionsBuilder _options;
        private readonly ILog _log;
        private readonly ITimingProvider _timing;

        /// <summary>How long ListenTo waits for the broker's SUBACK.</summary>
        public int SubscribeAckTimOutMSec { get; set; } = 1500;

        public MqttClient(string server, int port, bool secure, string clientIdentifier, ISocketServicesProvider socketServicesProvider,
                          bool ignoreSslErrors, X509Certificate2Collection clientCertificates, EncryptionPolicy encryptionPolicy,
                          SslProtocols sslProtocols, bool checkCertificateRevocation, ILoggerServices loggerServices, ITimingProvider timingProvider)
        {
            _log = loggerServices?.GetLogger(typeof(MqttClient));
            _timing = timingProvider ?? throw new ArgumentNullException(nameof(timingProvider));
            _options = new MqttClientOptionsBuilder()
                .WithTcpServer(server, port < 0 ? (secure ? 8883 : 1883) : port)
                .WithClientId(clientIdentifier)
                .WithCleanSession();
            if (secure)
            {
                _options.WithTlsOptions(tls =>
                {
                    tls.UseTls()
                       .WithSslProtocols(sslProtocols)
                       .WithRevocationMode(checkCertificateRevocation ? X509RevocationMode.Online : X509RevocationMode.NoCheck);
                    if (clientCertificates != null)
                        tls.WithClientCertificates(clientCertificates.Cast<X509Certificate2>());
                    if (ignoreSslErrors)
                        tls.WithCertificateValidationHandler(_ => true);
                });
            }
            _client = new MqttClientFactory().CreateMqttClient();
        }

        /// <summary>Connects and logs in (empty user name: anonymous); throws ConnectionException when refused.</summary>
        public ConnectionState Connect(string username, string password)
        {
            if (!string.IsNullOrEmpty(username))
                _options.WithCredentials(username, password);
            try
            {
                var result = _client.ConnectAsync(_options.Build()).GetAwaiter().GetResult();
                if (result.ResultCode != MqttClientConnectResultCode.Success)
                    throw new ConnectionException($"Connection refused: {result.ResultCode}");
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
            _log?.Debug($"MQTT connected as {_options.Build().ClientId}");
            return ConnectionState.Connected;
        }

        /// <summary>Publishes at QoS 1 and waits for the PUBACK; returns the message id, 0 on failure.</summary>
        public short PublishMessage(string topic, byte[] payload)
        {
            ValidateTopic(topic, isSubscription: false);
            EnsureConnected();
            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();
            var result = _client.PublishAsync(message).GetAwaiter().GetResult();
            return result.IsSuccess && result.PacketIdentifier.HasValue ? unchecked((short)result.PacketIdentifier.Value) : (short)0;
        }

        /// <summary>
        /// Subscribes and waits up to SubscribeAckTimOutMSec for the SUBACK. Returns the granted QoS
        /// (Failure when the SUBACK did not come) and the time taken (then the full wait).
        /// </summary>
        public Tuple<MqttQos, TimeFrame> ListenTo(string topic, MqttQos qos)
        {
            ValidateTopic(topic, isSubscription: true);
            EnsureConnected();
            var granted = MqttQos.Failure;
            var frame = _timing.TimeExecution(() =>
            {
                var begin = _timing.GetTimestamp();
                using var timeout = new CancellationTokenSource(SubscribeAckTimOutMSec);
                try
                {
                    var options = new MqttClientSubscribeOptionsBuilder().WithTopicFilter(topic, (MqttQualityOfServiceLevel)qos).Build();
                    var result = _client.SubscribeAsync(options, timeout.Token).GetAwaiter().GetResult();
                    var code = result.Items.First().ResultCode;
                    if (code > MqttClientSubscribeResultCode.GrantedQoS2)
                        throw new ConnectionException($"Subscription refused: {code}");
                    granted = (MqttQos)(int)code;
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is MQTTnet.Exceptions.MqttCommunicationTimedOutException)
                {
                    // The token's timer may fire a little early; the wait ends only once the full timeout has passed by _timing's clock.
                    double remaining;
                    while ((remaining = SubscribeAckTimOutMSec - (_timing.ToTimeMetric(new TimeFrame(begin, _timing.GetTimestamp())).ToMilliseconds() ?? 0)) > 0)
                        Thread.Sleep(TimeSpan.FromMilliseconds(Math.Max(remaining, 1)));
                    _log?.Debug($"MQTT SUBACK for '{topic}' not received within {SubscribeAckTimOutMSec} ms");
                }
            });
            return Tuple.Create(granted, frame);
        }

        public void Dispose()
        {
            try
            {
                if (_client.IsConnected)
                    _client.DisconnectAsync().GetAwaiter().GetResult();
            }
            finally
            {
                _client.Dispose();
            }
        }

        private void EnsureConnected()
        {
            if (!_client.IsConnected)
                throw new ConnectionException("Not connected to the broker.");
        }

        /// <summary>MQTT 3.1.1 topic rules: not empty, at most 65535 bytes, no NUL; wildcards only in subscriptions, alone in their level, '#' last.</summary>
        private static void ValidateTopic(string topic, bool isSubscription)
        {
            if (string.IsNullOrEmpty(topic))
                throw new InvalidTopicException("Topic must not be empty", topic);
            if (System.Text.Encoding.UTF8.GetByteCount(topic) > 65535 || topic.Contains('\0'))
                throw new InvalidTopicException("Topic is too long or holds a NUL character", topic);
            var levels = topic.Split('/');
            for (int i = 0; i < levels.Length; i++)
            {
                var level = levels[i];
                bool wildcard = level.Contains('#') || level.Contains('+');
                if (wildcard && !isSubscription)
                    throw new InvalidTopicException("Wildcards are not allowed in a publish topic", topic);
                if (wildcard && (level.Length != 1 || (level == "#" && i != levels.Length - 1)))
                    throw new InvalidTopicException("Misplaced wildcard", topic);
            }
        }
    }
}

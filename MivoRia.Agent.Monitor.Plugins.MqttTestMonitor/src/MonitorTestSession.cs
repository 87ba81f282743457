/*
 * Runs one MQTT check per Get. The prefixed scheme is mapped back to a plain one, the host is
 * resolved, a client connects, and the post data is parsed into subscribe and publish requests
 * that run in order. Each stage returns a tuple of timing, error code and exception, and DoGet
 * moves to the next stage only while no exception has come back. Whatever stage is reached, the
 * finally block disposes the client and writes URL, address, port, timings, sizes and any error
 * code into the current metric.
 */
namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    using MivoRia.Agent.Monitor.Domain.DataTypes;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Monitor.Plugins.MqttTestMonitor.Domain.DataTypes;
    using MivoRia.Agent.Monitor.Sdk.Support;
    using Nmqtt;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;

    internal class MonitorTestSession : TestSessionBase
    {
        #region Fields
        private static readonly Regex RegexMessage;
        private static readonly Regex RegexRequestType;
        private static readonly Regex RegexTopic;
        /// <summary>
        /// Static and set by the first instance's constructor while still null, so all sessions
        /// share one logger.
        /// </summary>
        private static MivoRia.Agent.Monitor.Sdk.Interfaces.ILog _log;
        private MqttClient _mqttClient;

        #endregion Fields

        #region Constructors

        public MonitorTestSession(MonitorContext context) : base(context)
        {
            if (_log == null)
            {
                _log = context.LoggerServices.GetLogger(GetType());
            }
        }

        #endregion Constructors
        #region Methods

        public override TestResults EndSession()
        {
            return base.EndSession();
        }

        public override void Get(Uri url)
        {
            Uri recoveredUri = UriSchemeRecover(url);
            base.Get(recoveredUri);

            var timing = Context.TimingProvider.TimeExecution(() => DoGet(recoveredUri));
            CurrentStep.StepTiming = timing;
        }

        private void DoGet(Uri url)
        {
            // Timings start as TimeFrame.Invalid and sizes as 0, so stages that are never reached
            // leave invalid values in the metric.
            var connectTime = TimeFrame.Invalid;
            string userName = Policy.UserName.ToString();
            string password = Policy.Password.ToString();
            string clientId = string.IsNullOrWhiteSpace(Policy.ClientId.ToString()) ? url.Scheme : Policy.ClientId.ToString();
            string errorCode = null;
            Exception exception = null;
            IPAddress hostAddress = null;
            var dnsTime = TimeFrame.Invalid;
            var doPostDataResult = Tuple.Create(TimeFrame.Invalid, TimeFrame.Invalid, 0, 0, errorCode, exception);

            try
            {
                // The address resolved here is only recorded in the metric; the client below is
                // given url.Host, not this address.
                var dnsResult = SafeTimedResolveHost(url.DnsSafeHost);
                errorCode = dnsResult.Item3;
                exception = dnsResult.Item4;
                if (exception == null)
                {
                    dnsTime = dnsResult.Item1;
                    hostAddress = dnsResult.Item2;

                    _mqttClient = new MqttClient(url.Host, url.Port, IsSecure(url), clientId, Context.SocketsProvider, Policy.IgnoreSslErrors, Policy.ClientCertificates, Policy.DefaultEncryptionPolicy, Policy.DefaultSecureProtocols, Policy.DefaultSecureCheckCertificateRevocation, Context.LoggerServices, Context.TimingProvider);
                    var connectResult = Connect(_mqttClient, userName, password);
                    connectTime = connectResult.Item1;
                    errorCode = connectResult.Item2;
                    exception = connectResult.Item3;

                    if (exception == null)
                    {
                        // Set after a successful connect and before any request runs, from the
                        // policy value cast to int.
                        _mqttClient.SubscribeAckTimOutMSec = (int)Policy.SubscribeTimeoutMSec;

                        doPostDataResult = HandleRequestPostData(Policy.RequestPostData);
                        errorCode = doPostDataResult.Item5;
                        exception = doPostDataResult.Item6;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for exceptions the stage helpers do not turn into tuples, such as one
                // thrown by the MqttClient constructor.
                errorCode = "common.results.error.unknown-failure";
                exception = ex;
            }
            finally
            {
                // Disposal has its own try, so a failing Dispose is only logged and the metric
                // below is still written.
                try
                {
                    if (_mqttClient != null)
                    {
                        _mqttClient.Dispose();
                        _mqttClient = null;
                    }
                }
                catch (Exception disposeEx)
                {
                    LogInfoException(() => Tuple.Create($"{nameof(DoGet)}", disposeEx));
                }

                var mm = CurrentMetric;
                CurrentMetric.Url = url;
                // The host name is recorded when any stage failed, even if DNS itself succeeded,
                // or when DNS produced both a valid timing and an address.
                if (errorCode != null || (!dnsTime.IsInvalid && hostAddress != null))
                {
                    mm.HostName = url.DnsSafeHost;
                }
                mm.Address = hostAddress;
                mm.Port = (ushort)url.Port;
                // Only a set error code is written, so a successful run leaves the metric's error
                // code as it was.
                if (errorCode != null)
                {
                    mm.ErrorCode = errorCode;
                }
                mm.DnsTiming = dnsTime;
                mm.ConnectTime = connectTime;
                mm.SubscribeTime = doPostDataResult.Item1;
                mm.PublishTime = doPostDataResult.Item2;
                mm.SubscribeMessageSize = doPostDataResult.Item3;
                mm.PublishMessageSize = doPostDataResult.Item4;
            }
        }

        /// <summary>
        /// Uri keeps schemes in lowercase, so the exact comparison works: mqtts, tls and wss
        /// connect securely, while mqtt, tcp and ws do not.
        /// </summary>
        private bool IsSecure(Uri url)
        {
            return Constants.MqttSecureSchemes.Any(s => url.Scheme.Equals(s));
        }

        /// <summary>
        /// Failures are caught inside the timed lambda, so a failed connect still yields a timing.
        /// C# evaluates the tuple arguments left to right, so errorCode and ex are read after
        /// TimeExecution returns and carry what the lambda set.
        /// </summary>
        private Tuple<TimeFrame, string, Exception> Connect(MqttClient client, string username, string password)
        {
            Exception ex = null;
            string errorCode = null;

            return Tuple.Create(Context.HostContext.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    client.Connect(username, password);
                }
                catch (Exception e)
                {
                    Log.Debug($"{nameof(Connect)} - Connect failed: {e.Message}{Environment.NewLine}{e.InnerException?.Message}".ToString(CultureInfo.InvariantCulture));
                    errorCode = "cp-mqtt.results.error.connection-failure";
                    ex = e;
                }
            }), errorCode, ex);
        }

        /// <summary>
        /// Runs the parsed requests in order and stops at the first one that sets an error code or
        /// an exception. A later request of the same kind overwrites the earlier timing and size,
        /// so for subscribe, publish, publish the result holds the second publish. A parse error
        /// returns before any request runs, leaving invalid timings and zero sizes.
        /// </summary>
        private Tuple<TimeFrame, TimeFrame, int, int, string, Exception> HandleRequestPostData(RequestPostData requestPostData)
        {
            TimeFrame requestTimeFrame = TimeFrame.Invalid;
            TimeFrame responseTimeFrame = TimeFrame.Invalid;

            int subscribeMesaageSize = 0;
            int publishMesaageSize = 0;
            string errorCode = null;
            Exception exception = null;

            var requestResult = ExtractMqttRequest(requestPostData);
            List<MqttRequest> mqttRequests = requestResult.Item1;
            errorCode = requestResult.Item2;
            if (errorCode == null)
            {
                foreach (var req in mqttRequests)
                {
                    if (req.RequestType == MqttRequestType.Subscribe)
                    {
                        var requestResult2 = ExecuteSubscribeRequest(req);
                        requestTimeFrame = requestResult2.Item1;
                        errorCode = requestResult2.Item2;

                        subscribeMesaageSize = req.GetRequestSizeInBytes();
                    }
                    else if (req.RequestType == MqttRequestType.Publish)
                    {
                        var execPublishRequestResult = ExecutePublishRequest(req);
                        responseTimeFrame = execPublishRequestResult.Item1;
                        errorCode = execPublishRequestResult.Item2;
                        exception = execPublishRequestResult.Item3;

                        publishMesaageSize = req.GetRequestSizeInBytes();
                    }
                    else
                    {
                        // Any other request type ends the loop with this error.
                        errorCode = "cp-mqtt.results.error.invalid-request";
                    }

                    if (errorCode != null)
                    {
                        break;
                    }

                    if (exception != null)
                    {
                        break;
                    }
                }
            }

            return Tuple.Create(requestTimeFrame, responseTimeFrame, subscribeMesaageSize, publishMesaageSize, errorCode, exception);
        }

        /// <summary>
        /// The publish runs inside the timed lambda, so the frame covers the call and its error
        /// handling. When Topic or Message is null, nothing is sent and no error is set, yet a
        /// timing is still returned. A return value of 0 from PublishMessage counts as a failed
        /// publish with no exception.
        /// </summary>
        private Tuple<TimeFrame, string, Exception> ExecutePublishRequest(MqttRequest request)
        {
            string errorCode = null;
            Exception exception = null;
            return Tuple.Create(Context.HostContext.TimingProvider.TimeExecution(() =>
            {
                if (request.Topic != null && request.Message != null)
                {
                    try
                    {
                        if (_mqttClient.PublishMessage(request.Topic, GetBytes(request.Message)) == 0)
                        {
                            errorCode = "cp-mqtt.results.error.publish-failure";
                        }
                    }
                    catch (ConnectionException ce)
                    {
                        errorCode = "cp-mqtt.results.error.connection-failure";
                        exception = ce;
                    }
                    catch (InvalidTopicException ite)
                    {
                        errorCode = "cp-mqtt.results.error.invalid-topic";
                        exception = ite;
                    }
                    catch (Exception ex)
                    {
                        errorCode = "common.results.error.unknown-internal-failure";
                        exception = ex;
                    }
                }
            }), errorCode, exception);
        }

        /// <summary>
        /// Not wrapped in TimeExecution; the timing is the frame ListenTo reports as Item2. A frame
        /// that reaches the policy limit counts as a timeout with no exception: with
        /// SubscribeTimeoutMSec 5000, a frame of 5000 ms sets subscribe-time-out.
        /// </summary>
        private Tuple<TimeFrame, string, Exception> ExecuteSubscribeRequest(MqttRequest request)
        {
            string errorCode = null;
            TimeFrame requestTimeFrame = TimeFrame.Invalid;

            Exception exception = null;
            try
            {
                requestTimeFrame = _mqttClient.ListenTo(request.Topic, Policy.QoS).Item2;
                if (Context.TimingProvider.ToTimeMetric(requestTimeFrame).ToMilliseconds() >= (double)Policy.SubscribeTimeoutMSec)
                {
                    errorCode = "cp-mqtt.results.error.subscribe-time-out";
                }
            }
            catch (InvalidTopicException ite)
            {
                errorCode = "cp-mqtt.results.error.invalid-topic";
                exception = ite;
            }
            catch (ConnectionException ce)
            {
                errorCode = "cp-mqtt.results.error.connection-failure";
                exception = ce;
            }
            catch (Exception ex)
            {
                errorCode = "common.results.error.unknown-internal-failure";
                exception = ex;
            }

            return Tuple.Create(requestTimeFrame, errorCode, exception);
        }

        /// <summary>
        /// A requesttype line must be followed directly by a topic line, or parsing stops with
        /// invalid-request. The line after the topic becomes the message only if it matches, and it
        /// is not consumed, so it is checked again as a possible requesttype line; other lines are
        /// skipped. Empty post data returns an empty list with no error, but non-empty data that
        /// yields no request gets invalid-request.
        /// </summary>
        private Tuple<List<MqttRequest>, string> ExtractMqttRequest(RequestPostData requestPostData)
        {
            List<MqttRequest> mqttRequests = new List<MqttRequest>();
            var requestPostDataStr = requestPostData.ToString();
            string errorCode = null;
            if (string.IsNullOrEmpty(requestPostDataStr))
            {
                return Tuple.Create(mqttRequests, errorCode);
            }

            // Splitting on '\n' leaves a trailing '\r' on CRLF lines; '.' in the patterns matches
            // it, and Trim removes it from the captured values.
            string[] lines = requestPostDataStr.Split('\n');

            string line;
            Match match;
            string requestType;
            string messageTopic;
            string messageString = string.Empty;
            // For the three lines requestType: publish, topic: MonitorTest/MqttTest1 and message:
            // sampletestmessage, this yields one publish request with that topic and message.
            for (int i = 0; i < lines.Length;)
            {
                line = lines[i++];
                match = RegexRequestType.Match(line);
                if (match.Success)
                {
                    requestType = match.Groups[2].ToString().Trim();
                    // A requesttype on the last line reads an empty topic line, which fails the
                    // topic pattern and ends parsing with an error.
                    line = i < lines.Length ? lines[i++] : string.Empty;
                    match = RegexTopic.Match(line);
                    if (match.Success)
                    {
                        messageTopic = match.Groups[2].ToString().Trim();
                        line = i < lines.Length ? lines[i] : string.Empty;
                        match = RegexMessage.Match(line);
                        if (match.Success)
                        {
                            messageString = match.Groups[2].ToString().Trim();
                        }

                        mqttRequests.Add(new MqttRequest(requestType, messageTopic, messageString));
                    }
                    else
                    {
                        errorCode = "cp-mqtt.results.error.invalid-request";
                        break;
                    }
                }
            }

            if (mqttRequests.Count == 0)
            {
                errorCode = "cp-mqtt.results.error.invalid-request";
            }
            return Tuple.Create(mqttRequests, errorCode);
        }

        /// <summary>
        /// The DNS call runs inside the timed lambda, so the returned frame is this method's own
        /// measurement, and the provider's timing in Item1 is not used.
        /// </summary>
        private Tuple<TimeFrame, IPAddress, string, Exception> SafeTimedResolveHost(string hostNameOrAddress)
        {
            string errorCode = null;
            Exception exception = null;
            IPAddress address = null;

            return Tuple.Create(Context.TimingProvider.TimeExecution(() =>
            {
                // ArgumentNullException and ArgumentOutOfRangeException derive from
                // ArgumentException, so they are caught before it to keep their own error codes.
                // Exception types not listed are not caught here.
                try
                {
                    address = Context.DnsProvider.TimedResolveHost(hostNameOrAddress, Policy.DnsAddressSelectionStrategy).Item2;
                }
                catch (ArgumentNullException e)
                {
                    errorCode = "common.results.error.missing-host-name-or-address";
                    exception = e;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    errorCode = "common.results.error.host-name-too-long";
                    exception = e;
                }
                catch (ArgumentException e)
                {
                    errorCode = "common.results.error.invalid-host-name";
                    exception = e;
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    errorCode = "common.results.error.dns-resolution-failure";
                    exception = e;
                }
            }), address, errorCode, exception);
        }
        /// <summary>
        /// Copies each char's two UTF-16 bytes as they lie in memory, with no text encoding
        /// applied, so "ab" becomes 4 bytes.
        /// </summary>
        static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Maps the prefixed scheme ids back to protocol schemes, while UriBuilder keeps host, port
        /// and path. Anything not listed, including cp-mqtt itself, becomes mqtt.
        /// </summary>
        private Uri UriSchemeRecover(Uri url)
        {
            UriBuilder builder = new UriBuilder(url);
            switch (builder.Scheme)
            {
                case Constants.MonitorMqttsSchemeId:
                    builder.Scheme = Constants.MqttSecureSchemeId;
                    break;

                case Constants.MonitorTcpSchmeId:
                    builder.Scheme = Constants.TcpSchmeId;
                    break;

                case Constants.MonitorTlsSchmeId:
                    builder.Scheme = Constants.TlsSchmeId;
                    break;

                case Constants.MonitorWebSocketSchemeId:
                    builder.Scheme = Constants.WebSocketSchemeId;
                    break;

                case Constants.MonitorSecureWebSocketSchemeId:
                    builder.Scheme = Constants.SecureWebSocketSchemeId;
                    break;

                default:
                    builder.Scheme = Constants.MqttNonSecureSchemeId;
                    break;
            }

            return builder.Uri;
        }
        #endregion Methods
        #region Constructors
        /// <remarks>
        /// Request format <br/>
        /// requestType: publish <br/>
        /// topic: MonitorTest/MqttTest1 <br/>
        /// message: sampletestmessage
        /// </remarks>
        static MonitorTestSession()
        {
            // Group 1 is the key and group 2 the value, which must start with a non-space
            // character. Keys match in any case but must start the line, so leading spaces make a
            // line fail to match.
            RegexMessage = new Regex("^(message):\\s*(\\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            RegexRequestType = new Regex("^(requesttype):\\s*(\\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            RegexTopic = new Regex("^(topic):\\s*(\\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }
        #endregion Constructors
    }
}

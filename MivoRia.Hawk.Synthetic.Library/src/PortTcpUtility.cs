/*
 * Runs one TCP or UDP port check for a synthetic test. It parses a host and port from the test
 * URL, resolves the host through DNS when it is not already an IP address, optionally connects,
 * sends the request bytes and reads the reply, filling a PortTcpData with error code, sizes,
 * received text and per-phase timings. PortTcp is the entry point and picks the blocking or the
 * callback-driven path from the static async flag. Both paths build a socket with CreateSocket and
 * a PortTcpDataAsync that carries the socket, buffer, stopwatch and completion event through
 * connect, send and receive in that order, and each phase runs only when the previous one left no
 * error. Buffer size, byte cap and timeouts live in static fields shared by every test in the
 * process, set by the handlers that AddParameters attaches to configuration parameters.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.Threading;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// All settings are static fields, so a value changed through a configuration parameter applies
    /// to every test started after the change, whichever thread runs it.
    /// </summary>
    public static class PortTcpUtility
    {
        /// <summary>
        /// Limits for each tunable setting. The backing fields below start from each one's
        /// DefaultInt and keep it until a configuration value arrives.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterBufferSizeLimits = new ConfigParameterIntegerLimits(4096, 1024, 65535);
        private static readonly ConfigParameterIntegerLimits ParameterMaxReceiveBytesLimits = new ConfigParameterIntegerLimits(3000000, 1000, 50000000);
        private static readonly ConfigParameterIntegerLimits ParameterConnectTimeoutMSecLimits = new ConfigParameterIntegerLimits(5000, 2500, 10000);
        private static readonly ConfigParameterIntegerLimits ParameterSendTimeoutMSecLimits = new ConfigParameterIntegerLimits(5000, 2500, 10000);
        private static readonly ConfigParameterIntegerLimits ParameterReceiveTimeoutMSecLimits = new ConfigParameterIntegerLimits(10000, 5000, 20000);

        /// <summary>
        /// Parameter names under which AddParameters registers each setting. Each description
        /// string is registered together with its name.
        /// </summary>
        private const string ParameterAsync = "PortTcpAsync";
        private const string ParameterAsyncDescription = "Controls whether the PORT-TCP test is run asynchronously or not.";
        private const string ParameterBufferSize = "PortTcpBufferSize";
        private const string ParameterBufferSizeDescription = "Specifies the fixed buffer size used for PORT-TCP receive data.";
        private const string ParameterMaxReceiveBytes = "PortTcpMaxReceiveBytes";
        private const string ParameterMaxReceiveBytesDescription = "Specifies the max-#-of-bytes to receive for PORT-TCP data.";
        private const string ParameterConnectTimeoutMSec = "PortTcpConnectTimeoutMSec";
        private const string ParameterConnectTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of a PORT-TCP 'connect'.";
        private const string ParameterSendTimeoutMSec = "PortTcpSendTimeoutMSec";
        private const string ParameterSendTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of a PORT-TCP 'send'.";
        private const string ParameterReceiveTimeoutMSec = "PortTcpReceiveTimeoutMSec";
        private const string ParameterReceiveTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of a PORT-TCP 'receive'.";

        /// <summary>
        /// Starts false, so PortTcp takes the blocking path unless the PortTcpAsync parameter turns
        /// it on.
        /// </summary>
        private static bool _async;
        private static int _bufferSize = ParameterBufferSizeLimits.DefaultInt;
        private static int _connectTimeoutMSec = ParameterConnectTimeoutMSecLimits.DefaultInt;
        private static int _sendTimeoutMSec = ParameterSendTimeoutMSecLimits.DefaultInt;
        private static int _maxReceiveBytes = ParameterMaxReceiveBytesLimits.DefaultInt;
        private static int _receiveTimeoutMSec = ParameterReceiveTimeoutMSecLimits.DefaultInt;

        /// <summary>
        /// Read-only views of the current settings. Only the OnSetValue handlers in this class
        /// write the backing fields.
        /// </summary>
        public static int BufferSize { get { return _bufferSize; } }
        public static int ConnectTimeoutMSec { get { return _connectTimeoutMSec; } }
        public static int SendTimeoutMSec { get { return _sendTimeoutMSec; } }
        public static int MaxReceiveBytes { get { return _maxReceiveBytes; } }
        public static int ReceiveTimeoutMSec { get { return _receiveTimeoutMSec; } }

        /// <summary>
        /// Registers one parameter per setting and hooks its OnSetValue event to the matching
        /// handler, so later value changes land in the static fields. Without this call the fields
        /// keep their defaults and the async flag stays false.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter param = new ConfigParameter(ParameterMaxReceiveBytes, ParameterMaxReceiveBytesDescription, ParameterMaxReceiveBytesLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueMaxReceiveBytes);
            parameters.Add(param);
            param = new ConfigParameter(ParameterAsync, ParameterAsyncDescription, false, ConfigParameter.ParameterType.Bool);
            param.OnSetValue += new EventHandler(param_OnSetValueAsync);
            parameters.Add(param);
            param = new ConfigParameter(ParameterSendTimeoutMSec, ParameterSendTimeoutMSecDescription, ParameterSendTimeoutMSecLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueSendTimeoutMSec);
            parameters.Add(param);
            param = new ConfigParameter(ParameterBufferSize, ParameterBufferSizeDescription, ParameterBufferSizeLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueBufferSize);
            parameters.Add(param);
            param = new ConfigParameter(ParameterConnectTimeoutMSec, ParameterConnectTimeoutMSecDescription, ParameterConnectTimeoutMSecLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueConnectTimeoutMSec);
            parameters.Add(param);
            param = new ConfigParameter(ParameterReceiveTimeoutMSec, ParameterReceiveTimeoutMSecDescription, ParameterReceiveTimeoutMSecLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueReceiveTimeoutMSec);
            parameters.Add(param);
        }

        #region Config Parameters
        /// <summary>
        /// Each handler casts the sender to ConfigParameter, so it must be raised only by the
        /// parameter it was attached to in AddParameters. The value is stored straight into the
        /// shared field.
        /// </summary>
        private static void param_OnSetValueAsync(object sender, EventArgs e)
        {
            _async = ((ConfigParameter)sender).ValueBool;
        }
        private static void param_OnSetValueMaxReceiveBytes(object sender, EventArgs e)
        {
            _maxReceiveBytes = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueSendTimeoutMSec(object sender, EventArgs e)
        {
            _sendTimeoutMSec = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueBufferSize(object sender, EventArgs e)
        {
            // A new size reaches both the socket receive-buffer option and the PortTcpDataAsync
            // read buffer, but only for sockets and helpers created after the change.
            _bufferSize = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueConnectTimeoutMSec(object sender, EventArgs e)
        {
            _connectTimeoutMSec = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueReceiveTimeoutMSec(object sender, EventArgs e)
        {
            _receiveTimeoutMSec = ((ConfigParameter)sender).ValueInt;
        }
        #endregion

        #region PortTcp methods

        /// <summary>
        /// Runs one port test and returns a PortTcpData instead of throwing for parsing, DNS or
        /// socket failures; outcomes are reported through ErrorCode. isUdp selects datagram sockets
        /// and skips the connect step, and the UDP path always has some bytes to send.
        /// </summary>
        public static PortTcpData PortTcp(SyntheticNodeTest test, bool isUdp, Logger log)
        {
            // Overall stopwatch. Its reading becomes SpanMSec only when the test never reached the
            // socket phase.
            StopWatch watch = new StopWatch(true);
            PortTcpData portTcpData = new PortTcpData();
            string url = test.Url ?? string.Empty;
            Uri uri;
            string host = null;
            int port = 0;
            // Position of the first colon. A value of 0 or -1 rules out the 'host:port' form, so
            // parsing falls through to the URI branch.
            int indPort = url.IndexOf(':');
            IPAddress address;
            byte[] sendData = null;
            bool debug = (log != null) && log.AllowDebug;
            bool tested = false;
            // Per-test timeout converted from seconds to milliseconds and clamped at 0. For
            // example, an override of 3 gives 3000, while 0 or a negative value gives 0, which
            // means the configured timeouts are used.
            int timeoutMSecOverride = Math.Max(0, test.MaxStepRuntimeSecOverride * 1000);

            try
            {
                // find if host:port
                if (0 < indPort)
                {
                    // For 'example.com:8080', indPort is 11, host becomes 'example.com', and the
                    // digits after the colon are parsed into port 8080.
                    host = url.Substring(0, indPort);
                    // look for '.' in host because it could be unstructured URL (no protocol/no uri) with port
                    if (0 < host.IndexOf('.'))
                    {
                        // The port is parsed only when something follows the colon. With a
                        // trailing colon, as in 'example.com:', port stays 0 and the host is kept,
                        // so the range check below rejects it as HostInvalid. A non-numeric port
                        // clears host so the URI branch gets a try.
                        if ((indPort < (url.Length - 1)) && !int.TryParse(url.Substring(indPort + 1), out port))
                        {
                            host = null;
                        }
                    }
                    else
                    {
                        host = null;
                    }
                }
                // otherwise, try to parse it as a structured URI
                if (null == host)
                {
                    // Absolute URIs supply host and port. Without an explicit port, Uri gives the
                    // scheme's default, such as 80 for http, or -1 for an unknown scheme, which
                    // the range check rejects.
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                    {
                        host = uri.Host;
                        port = uri.Port;
                    }
                }
                // check to ensure we have valid 'host' and 'port'
                if ((null != host) && (0 < port) && (ushort.MaxValue >= port))
                {
                    // Port is between 1 and 65535 here, so the ushort cast cannot wrap.
                    portTcpData.Host = host;
                    portTcpData.Port = (ushort)port;
                    // first, lookup the host if not already an IP address
                    if (!IPAddress.TryParse(host, out address))
                    {
                        StopWatch dnsWatch = new StopWatch(true);
                        try
                        {
                            // Takes the first address DNS returns. Any exception, including one
                            // from an empty address list, becomes HostLookupFailure, and the DNS
                            // time is recorded in both cases.
                            address = Dns.GetHostEntry(host).AddressList[0];
                            portTcpData.Address = address;
                        }
                        catch (Exception)
                        {
                            portTcpData.ErrorCode = AvailablePortTcpErrorCode.HostLookupFailure;
                        }
                        finally
                        {
                            portTcpData.DnsTimeMSec = BaseWaterfallMetric.GetTimingMSec(dnsWatch.Stop(false));
                        }
                    }
                    // send the specified data to the specified host:port
                    if (portTcpData.ErrorCode == AvailablePortTcpErrorCode.NoError)
                    {
                        // Request body bytes come from the test. For TCP, a null result means the
                        // test only connects. UDP has no connect step, so without the fixed no-op
                        // buffer nothing would reach the network.
                        sendData = test.GetRequestPostDataBytes(null, null, true);
                        if ((null == sendData) && isUdp)
                        {
                            sendData = PingUtility.TCPPING_NOOP_BUFFER_SEND;
                        }
                        if (debug && (null != sendData))
                        {
                            // Debug logging decodes the payload as UTF-8 and logs at most its
                            // first 10000 characters.
                            string sendDataStr = System.Text.Encoding.UTF8.GetString(sendData);

                            log.Debug("PortTcpUtility.Port{0}:  url={1}\r\n<< SEND-DATA (1st-10K) >>\r\n{2}",
                                isUdp ? "Udp" : "Tcp", url, sendDataStr.Substring(0, Math.Min(10000, sendDataStr.Length)));
                        }
                        // Both helpers take the same arguments and fill the same PortTcpData. They
                        // differ only in how connect, send and receive wait for completion.
                        if (!_async)
                        {
                            PortTcpSync(portTcpData, isUdp, address, port, sendData, log, timeoutMSecOverride);
                        }
                        else
                        {
                            PortTcpAsync(portTcpData, isUdp, address, port, sendData, log, timeoutMSecOverride);
                        }
                        // Set once a socket helper has run, which switches SpanMSec to the
                        // normalized load time in the finally block.
                        tested = true;
                        if (debug && !string.IsNullOrEmpty(portTcpData.ReceiveData))
                        {
                            log.Debug("PortTcpUtility.Port{0}:  url={1}\r\n<< RECEIVE-DATA (1st-10K)>>\r\n{2}",
                                isUdp ? "Udp" : "Tcp", url, portTcpData.ReceiveData.Substring(0, Math.Min(10000, portTcpData.ReceiveData.Length)));
                        }
                    }
                }
                else
                {
                    // Unparseable URL or port outside 1-65535. The raw URL is recorded as the host
                    // so the result still shows what was attempted.
                    portTcpData.Host = url;
                    portTcpData.ErrorCode = AvailablePortTcpErrorCode.HostInvalid;
                }
            }
            catch (Exception ex)
            {
                // Catches anything the parsing, lookup or logging steps throw. The socket helpers
                // map their own exceptions before returning.
                portTcpData.ErrorCode = AvailablePortTcpErrorCode.OtherException;
                if ((null != log) && log.AllowDebug)
                {

                    log.Debug("PortTcpUtility.Port{0}:  {1} - url={2}, msg=\"{3}\"",
                        isUdp ? "Udp" : "Tcp", ex.GetType().Name, url, ex.Message);
                }
            }
            finally
            {
                //  SpanMSec should not exceed LoadTimeMSec 
                portTcpData.SpanMSec = tested ? portTcpData.LoadTimeMSecNormalized : BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
            }
            return portTcpData;
        }

        #endregion

        #region implementation methods

        /// <summary>
        /// Blocking variant of the test. Send and receive timeouts come from the socket options set in
        /// CreateSocket; the connect step waits for the configured connect timeout.
        /// </summary>
        private static void PortTcpSync(
            PortTcpData portTcpData, bool isUdp,
            System.Net.IPAddress address, int port,
            byte[] sendData, Logger log,
            int timeoutMSecOverride)
        {
            PortTcpDataAsync pta;
            Socket utpSocket = null;
            try
            {
                utpSocket = CreateSocket(isUdp, address, timeoutMSecOverride);
                pta = new PortTcpDataAsync(portTcpData, utpSocket, address, port, isUdp, false, timeoutMSecOverride);
                // UDP has no connection, so it goes straight to sending. Each later step runs only
                // when the previous one returned true, meaning no ErrorCode was set.
                if (isUdp || ConnectSync(pta))
                {
                    // With no data to send, a TCP test ends after the connect, and no receive is
                    // attempted.
                    if ((null != sendData) && SendSync(pta, sendData))
                    {
                        ReceiveSync(pta);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures not mapped by the step helpers, such as socket creation throwing, are
                // reported as OtherException.
                portTcpData.ErrorCode = AvailablePortTcpErrorCode.OtherException;

                if ((null != log) && log.AllowDebug)
                {
                    log.Debug("PortTcpUtility.Port{0}:  {1} - url={2}, msg=\"{3}\"",
                        isUdp ? "Udp" : "Tcp", ex.GetType().Name, portTcpData.HostAddress, ex.Message);
                }
            }
            finally
            {
                if (null != utpSocket)
                {
                    // Closing in finally releases the socket whichever step failed or timed out.
                    utpSocket.Close();
                }
            }
        }

        /// <summary>
        /// Callback-driven twin of PortTcpSync. Each step starts a Begin call, and the calling
        /// thread blocks on the shared AsyncEvent until the callback signals or the step's timeout
        /// passes.
        /// </summary>
        private static void PortTcpAsync(
            PortTcpData portTcpData, bool isUdp,
            System.Net.IPAddress address, int port,
            byte[] sendData, Logger log,
            int timeoutMSecOverride)
        {
            PortTcpDataAsync pta;
            Socket utpSocket = null;
            try
            {
                utpSocket = CreateSocket(isUdp, address, timeoutMSecOverride);
                // isAsync is true here. The helper object is passed as the state of every Begin
                // call so the static callbacks can find it.
                pta = new PortTcpDataAsync(portTcpData, utpSocket, address, port, isUdp, true, timeoutMSecOverride);
                if (isUdp || ConnectAsync(pta))
                {
                    if ((null != sendData) && SendAsync(pta, sendData))
                    {
                        ReceiveAsync(pta);
                    }
                }
            }
            catch (Exception ex)
            {
                portTcpData.ErrorCode = AvailablePortTcpErrorCode.OtherException;

                if ((null != log) && log.AllowDebug)
                {
                    log.Debug("PortTcpUtility.Port{0}:  {1} - url={2}, msg=\"{3}\"",
                        isUdp ? "Udp" : "Tcp", ex.GetType().Name, portTcpData.HostAddress, ex.Message);
                }
            }
            finally
            {
                if (null != utpSocket)
                {
                    utpSocket.Close();
                }
            }
        }

        /// <summary>
        /// Builds a stream or datagram socket matching the target's address family, then applies
        /// the receive-buffer size and the send and receive timeouts.
        /// </summary>
        private static Socket CreateSocket(bool isUdp, IPAddress address, int timeoutMSecOverride)
        {
            Socket socket;
            if (!isUdp)
            {
                socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            }
            else
            {
                socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            }
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 128); 
            // Uses the same size as the helper's read buffer, taken from the current _bufferSize.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, _bufferSize);
            int receiveTimeoutMSec;
            int sendTimeOutMSec;
            // A positive override replaces both timeouts. With an override of 3000, send and
            // receive both get 3000 ms; with 0, the configured values apply.
            if (timeoutMSecOverride <= 0)
            {
                receiveTimeoutMSec = _receiveTimeoutMSec;
                sendTimeOutMSec = _sendTimeoutMSec;
            }
            else
            {
                receiveTimeoutMSec = sendTimeOutMSec = timeoutMSecOverride;
            }
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, receiveTimeoutMSec);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, sendTimeOutMSec);
            return socket;
        }
        #endregion

        #region Callback methods

        /// <summary>
        /// Callbacks may run on another thread. Each one forwards to the helper carried in
        /// AsyncState, which records the outcome and signals AsyncEvent.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {
            PortTcpDataAsync pta = (PortTcpDataAsync)ar.AsyncState;
            pta.NotifyConnectComplete(ar);
        }
        private static void SendCallback(IAsyncResult ar)
        {
            PortTcpDataAsync pta = (PortTcpDataAsync)ar.AsyncState;
            pta.NotifySendComplete(ar);
        }
        private static void ReceiveCallback(IAsyncResult ar)
        {
            PortTcpDataAsync pta = (PortTcpDataAsync)ar.AsyncState;
            // Locks the same helper object that EndReceiveWait locks, and drops the result once
            // the event is already set. This keeps a late callback from finishing the receive a
            // second time after the timeout path has completed it.
            lock (pta)
            {
                if (!pta.AsyncEvent.WaitOne(0))
                {
                    pta.NotifyReceiveComplete(ar);
                }
            }
        }
        #endregion

        #region socket async/sync methods

        /// <summary>
        /// ResetWatch clears AsyncEvent and restarts the stopwatch before BeginConnect, so the wait
        /// below sees only this connect's signal and the connect time starts here.
        /// </summary>
        private static bool ConnectAsync(PortTcpDataAsync portTcpDataAsync)
        {
            PortTcpData portTcpData = portTcpDataAsync.Data;
            portTcpDataAsync.ResetWatch();
            portTcpDataAsync.SocketObject.BeginConnect(
                portTcpDataAsync.Address, portTcpDataAsync.Port,
                new AsyncCallback(ConnectCallback), portTcpDataAsync);

            var connectTimeout = portTcpDataAsync.TimeoutMSecOverride > 0 ? portTcpDataAsync.TimeoutMSecOverride : _connectTimeoutMSec;
            // A missed wait becomes ConnectTimeout only when the callback has not already stored
            // an error. If the callback failed first, its error code and connect time stand.
            if (!portTcpDataAsync.AsyncEvent.WaitOne(connectTimeout) && !portTcpData.HasError)
            {
                portTcpData.ErrorCode = AvailablePortTcpErrorCode.ConnectTimeout;
                portTcpData.ConnectTimeMSec = BaseWaterfallMetric.GetTimingMSec(portTcpDataAsync.StopWatch());
            }
            return !portTcpData.HasError;
        }

        private static bool ConnectSync(PortTcpDataAsync portTcpDataAsync)
        {
            PortTcpData portTcpData = portTcpDataAsync.Data;
            portTcpDataAsync.ResetWatch();
            try
            {
                var connectTimeout = portTcpDataAsync.TimeoutMSecOverride > 0 ? portTcpDataAsync.TimeoutMSecOverride : _connectTimeoutMSec;
                // Waits on the Begin call's own handle for at most the connect timeout, instead of
                // issuing a blocking Connect.
                IAsyncResult connectResult = portTcpDataAsync.SocketObject.BeginConnect(portTcpDataAsync.Address, portTcpDataAsync.Port, null, null);
                if (!connectResult.AsyncWaitHandle.WaitOne(connectTimeout))
                {
                    // A timeout is turned into a SocketException with TimedOut, so the catch below
                    // maps it to ConnectTimeout like a real socket timeout. Errors raised by
                    // EndConnect become ConnectException.
                    throw new SocketException((int)SocketError.TimedOut);
                }
                portTcpDataAsync.SocketObject.EndConnect(connectResult);
            }
            catch (Exception ex)
            {
                if (null != ex)
                {
                    SocketException soEx = ex as SocketException;
                    if ((null != soEx) && (SocketError.TimedOut == soEx.SocketErrorCode))
                    {
                        portTcpData.ErrorCode = AvailablePortTcpErrorCode.ConnectTimeout;
                    }
                    else
                    {
                        portTcpData.ErrorCode = AvailablePortTcpErrorCode.ConnectException;
                    }
                }
            }
            finally
            {
                // Connect time is recorded whether the connect succeeded, timed out or failed.
                portTcpData.ConnectTimeMSec = BaseWaterfallMetric.GetTimingMSec(portTcpDataAsync.StopWatch());
            }

            return !portTcpData.HasError;
        }

        private static bool SendAsync(PortTcpDataAsync portTcpDataAsync, byte[] sendData)
        {
            PortTcpData portTcpData = portTcpDataAsync.Data;
            // BeginSend resets the event and stopwatch itself. The send callback records SendSize
            // and SendTimeMSec.
            portTcpDataAsync.BeginSend(sendData);

            var sendTimeout = portTcpDataAsync.TimeoutMSecOverride > 0 ? portTcpDataAsync.TimeoutMSecOverride : _sendTimeoutMSec;
            // As with connect, the timeout code is written only when the callback has not already
            // recorded an error.
            if (!portTcpDataAsync.AsyncEvent.WaitOne(sendTimeout) && !portTcpData.HasError)
            {
                portTcpData.ErrorCode = AvailablePortTcpErrorCode.SendTimeout;
                portTcpData.SendTimeMSec = BaseWaterfallMetric.GetTimingMSec(portTcpDataAsync.StopWatch());
            }
            return !portTcpData.HasError;
        }

        private static bool SendSync(PortTcpDataAsync portTcpDataAsync, byte[] sendData)
        {
            PortTcpData portTcpData = portTcpDataAsync.Data;
            SocketError socketError = SocketError.Success;
            Socket utpSocket = portTcpDataAsync.SocketObject;
            portTcpDataAsync.ResetWatch();

            try
            {
                if (!portTcpDataAsync.IsUdp)
                {
                    // This Send overload reports socket failures through socketError instead of
                    // throwing. UDP SendTo reports failures only by exception, so socketError
                    // stays Success on that path.
                    portTcpData.SendSize = utpSocket.Send(sendData, 0, sendData.Length, SocketFlags.None, out socketError);
                }
                else
                {
                    portTcpData.SendSize = utpSocket.SendTo(sendData, new IPEndPoint(portTcpDataAsync.Address, portTcpDataAsync.Port));
                }
                // Maps the reported code: TimedOut becomes SendTimeout, and any other non-success
                // code becomes SendException.
                switch (socketError)
                {
                    case SocketError.Success: { break; }
                    case SocketError.TimedOut: { portTcpData.ErrorCode = AvailablePortTcpErrorCode.SendTimeout; break; }
                    default: { portTcpData.ErrorCode = AvailablePortTcpErrorCode.SendException; break; }
                }
            }
            catch (Exception ex)
            {
                if (null != ex)
                {
                    SocketException soEx = ex as SocketException;
                    if ((null != soEx) && (SocketError.TimedOut == soEx.SocketErrorCode))
                    {
                        portTcpData.ErrorCode = AvailablePortTcpErrorCode.SendTimeout;
                    }
                    else
                    {
                        portTcpData.ErrorCode = AvailablePortTcpErrorCode.SendException;
                    }
                }
            }
            finally
            {
                portTcpData.SendTimeMSec = BaseWaterfallMetric.GetTimingMSec(portTcpDataAsync.StopWatch());
            }
            return !portTcpData.HasError;
        }

        /// <summary>
        /// Unlike the sync path, where the receive timeout bounds each Receive call,
        /// _receiveTimeoutMSec here bounds the whole receive across all chunks, from BeginReceive
        /// until Complete sets the event.
        /// </summary>
        private static bool ReceiveAsync(PortTcpDataAsync portTcpDataAsync)
        {
            PortTcpData portTcpData = portTcpDataAsync.Data;
            portTcpDataAsync.BeginReceive();
            if (!portTcpDataAsync.AsyncEvent.WaitOne(_receiveTimeoutMSec))
            {
                // On timeout, EndReceiveWait finishes under the lock and keeps whatever chunks
                // already arrived.
                portTcpDataAsync.EndReceiveWait();
            }
            return !portTcpData.HasError;
        }

        /// <summary>
        /// Reads chunks into the helper's buffer and appends each one as UTF-8 text. The loop ends
        /// when the peer closes with a zero-length read, on an error or timeout, or when the byte
        /// cap is hit.
        /// </summary>
        private static bool ReceiveSync(PortTcpDataAsync portTcpDataAsync)
        {
            PortTcpData portTcpData = portTcpDataAsync.Data;
            byte[] buffer = portTcpDataAsync.Buffer;
            int receivedLength = 0;
            int receiveDataLength;
            Socket utpSocket = portTcpDataAsync.SocketObject;
            SocketError socketError = SocketError.Success;
            StringBuilder receiveData = null;
            // Receives the sender address of each datagram on the UDP path, passed by reference to
            // ReceiveFrom.
            EndPoint endPointReceive = new IPEndPoint(IPAddress.Any, 0);
            bool isUdp = portTcpDataAsync.IsUdp;
            portTcpDataAsync.ResetWatch();

            try
            {
                while (true)
                {
                    if (!isUdp)
                    {
                        receivedLength = utpSocket.Receive(buffer, 0, buffer.Length, SocketFlags.None, out socketError);
                    }
                    else
                    {
                        receivedLength = utpSocket.ReceiveFrom(buffer, ref endPointReceive);
                    }

                    // A zero-length read reported with Success means the peer closed the
                    // connection and ends the loop without an error. A non-success code becomes
                    // ReceiveTimeout or ReceiveException.
                    if (0 >= receivedLength)
                    {
                        if (SocketError.Success != socketError)
                        {
                            if (SocketError.TimedOut == socketError)
                            {
                                portTcpData.ErrorCode = AvailablePortTcpErrorCode.ReceiveTimeout;
                            }
                            else
                            {
                                portTcpData.ErrorCode = AvailablePortTcpErrorCode.ReceiveException;
                            }
                        }
                        break;
                    }

                    if (null == receiveData)
                    {
                        // Created on the first chunk, so ReceiveData stays unset when nothing
                        // arrives.
                        receiveData = new StringBuilder(_maxReceiveBytes);
                    }
                    // Remaining room under the cap. With a cap of 3000000, 2999000 bytes already
                    // stored and a 4096-byte chunk, only 1000 remain. Those 1000 bytes are kept,
                    // ReceiveSize reaches 3000000, and ReceiveDataExceeded ends the loop.
                    receiveDataLength = (_maxReceiveBytes - portTcpData.ReceiveSize);
                    if (receiveDataLength < receivedLength)
                    {
                        portTcpData.ErrorCode = AvailablePortTcpErrorCode.ReceiveDataExceeded;
                        if (0 < receiveDataLength)
                        {
                            receiveData.Append(System.Text.Encoding.UTF8.GetString(buffer, 0, receiveDataLength));
                            portTcpData.ReceiveSize += receiveDataLength;
                        }
                        break;
                    }
                    receiveData.Append(System.Text.Encoding.UTF8.GetString(buffer, 0, receivedLength));
                    // Checked before ReceiveSize grows, so only the first chunk ends the wait
                    // phase. Time to first byte goes to WaitTimeMSec, and the watch restarts to
                    // time the rest of the transfer.
                    if (0 == portTcpData.ReceiveSize)
                    {
                        portTcpData.WaitTimeMSec = BaseWaterfallMetric.GetTimingMSec(portTcpDataAsync.StopWatch());
                        portTcpDataAsync.ResetWatch();
                    }
                    portTcpData.ReceiveSize += receivedLength;
                }
            }
            catch (Exception ex)
            {
                if (null != ex)
                {
                    SocketException soEx = ex as SocketException;
                    // UDP ReceiveFrom reports a timeout by throwing, which lands here as
                    // ReceiveTimeout. TCP socket errors come back through socketError instead.
                    if ((null != soEx) && (SocketError.TimedOut == soEx.SocketErrorCode))
                    {
                        portTcpData.ErrorCode = AvailablePortTcpErrorCode.ReceiveTimeout;
                    }
                    else
                    {
                        portTcpData.ErrorCode = AvailablePortTcpErrorCode.ReceiveException;
                    }
                }
            }
            finally
            {
                // WaitTimeMSec still 0 means no chunk arrived, so the whole elapsed time counts as
                // waiting. Otherwise the time since the first chunk is the receive time.
                if (0 == portTcpData.WaitTimeMSec)
                {
                    portTcpData.WaitTimeMSec = BaseWaterfallMetric.GetTimingMSec(portTcpDataAsync.StopWatch());
                }
                else
                {
                    portTcpData.ReceiveTimeMSec = BaseWaterfallMetric.GetTimingMSec(portTcpDataAsync.StopWatch());
                }

                if (null != receiveData)
                {
                    portTcpData.ReceiveData = receiveData.ToString();
                }
            }

            return !portTcpData.HasError;
        }

        #endregion

        #region PortTcpDataAsync
        // helper to support "sync" with async socket operations (asynchronously)
        private class PortTcpDataAsync
        {
            public System.Net.IPAddress Address { get { return _address; } }
            /// <summary>
            /// AsyncEvent is the one completion signal reused by connect, send and receive.
            /// ResetWatch clears it before each phase, and the callbacks or Complete set it.
            /// </summary>
            public ManualResetEvent AsyncEvent { get { return _asyncEvent; } }
            public byte[] Buffer { get { return _buffer; } }
            public PortTcpData Data { get { return _data; } }
            public bool IsUdp { get { return _isUdp; } }
            public int Port { get { return _port; } }
            public Socket SocketObject { get { return _socket; } }

            private bool _isUdp;
            /// <summary>
            /// Allocated with the buffer size current at construction. Both the sync and async
            /// receive paths read into this buffer.
            /// </summary>
            private byte[] _buffer = new byte[_bufferSize];
            /// <summary>
            /// Accumulates async receive text across callbacks. It is copied to Data only by
            /// Complete.
            /// </summary>
            private StringBuilder _receiveData;
            private System.Net.IPAddress _address;
            private ManualResetEvent _asyncEvent = new ManualResetEvent(false);
            /// <summary>
            /// Datagram sender slot that BeginReceiveFrom and EndReceiveFrom take by reference on
            /// the UDP path.
            /// </summary>
            private System.Net.EndPoint _udpEndPointReceive;
            private int _port;
            private StopWatch _watch = new StopWatch();
            private PortTcpData _data;
            private Socket _socket;

            /// <summary>
            /// The override is stored for the step helpers, where a positive value replaces the
            /// configured connect and send timeouts.
            /// </summary>
            public PortTcpDataAsync(PortTcpData data, Socket socket, IPAddress address, int port, bool isUdp, bool isAsync, int timeoutMSecOverride)
            {
                _data = data;
                _socket = socket;
                _address = address;
                _port = port;
                _isUdp = isUdp;
                _maxTimeoutAllowed = timeoutMSecOverride;

                if (isAsync)
                {
                    _asyncEvent = new ManualResetEvent(false);
                }
                if (_isUdp)
                {
                    _udpEndPointReceive = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                }
            }
            /// <summary>
            /// Starts a phase by clearing the completion signal and restarting the stopwatch. Each
            /// step calls it first, so waits and timings cover only that phase.
            /// </summary>
            public void ResetWatch()
            {
                if (null != _asyncEvent)
                {
                    _asyncEvent.Reset();
                }
                _watch.Start();
            }
            /// <summary>
            /// Stops the watch and returns the elapsed reading without restarting it.
            /// </summary>
            public double StopWatch()
            {
                return _watch.Stop(false);
            }

            /// <summary>
            /// EndConnect surfaces the connect outcome, and failures map to ConnectTimeout or
            /// ConnectException. The finally block records connect time and sets the event so the
            /// waiting ConnectAsync wakes.
            /// </summary>
            public void NotifyConnectComplete(IAsyncResult ar)
            {
                try
                {
                    _socket.EndConnect(ar);
                }
                catch (Exception ex)
                {
                    if (null != ex)
                    {
                        SocketException soEx = ex as SocketException;
                        if ((null != soEx) && (SocketError.TimedOut == soEx.SocketErrorCode))
                        {
                            _data.ErrorCode = AvailablePortTcpErrorCode.ConnectTimeout;
                        }
                        else
                        {
                            _data.ErrorCode = AvailablePortTcpErrorCode.ConnectException;
                        }
                    }
                }
                finally
                {
                    _data.ConnectTimeMSec = BaseWaterfallMetric.GetTimingMSec(_watch.Stop(false));
                    _asyncEvent.Set();
                }
            }

            /// <summary>
            /// Uses EndSend for TCP and EndSendTo for UDP, matching the Begin call chosen in
            /// BeginSend. The finally block records send time and wakes SendAsync whatever the
            /// outcome.
            /// </summary>
            public void NotifySendComplete(IAsyncResult ar)
            {
                try
                {
                    if (!_isUdp)
                    {
                        _data.SendSize = _socket.EndSend(ar);
                    }
                    else
                    {
                        _data.SendSize = _socket.EndSendTo(ar);
                    }
                }
                catch (Exception ex)
                {
                    if (null != ex)
                    {
                        SocketException soEx = ex as SocketException;
                        if ((null != soEx) && (SocketError.TimedOut == soEx.SocketErrorCode))
                        {
                            _data.ErrorCode = AvailablePortTcpErrorCode.SendTimeout;
                        }
                        else
                        {
                            _data.ErrorCode = AvailablePortTcpErrorCode.SendException;
                        }
                    }
                }
                finally
                {
                    _data.SendTimeMSec = BaseWaterfallMetric.GetTimingMSec(_watch.Stop(false));
                    _asyncEvent.Set();
                }
            }

            /// <summary>
            /// UDP uses BeginSendTo with the target endpoint because its socket was never
            /// connected. TCP sends on the connected stream.
            /// </summary>
            public void BeginSend(byte[] sendData)
            {
                ResetWatch();

                if (!_isUdp)
                {
                    _socket.BeginSend(sendData, 0, sendData.Length, SocketFlags.None, new AsyncCallback(SendCallback), this);
                }
                else
                {
                    _socket.BeginSendTo(sendData, 0, sendData.Length, SocketFlags.None, new IPEndPoint(_address, _port), new AsyncCallback(SendCallback), this);
                }
            }

            /// <summary>
            /// Starts the first read with ReceiveCallback. Later reads are chained from
            /// NotifyReceiveComplete.
            /// </summary>
            public void BeginReceive()
            {
                ResetWatch();
                if (!_isUdp)
                {
                    _socket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), this);
                }
                else
                {
                    _socket.BeginReceiveFrom(_buffer, 0, _buffer.Length, SocketFlags.None, ref _udpEndPointReceive, new AsyncCallback(ReceiveCallback), this);
                }
            }

            /// <summary>
            /// Handles one chunk. A zero-length read ends the receive; otherwise the chunk is
            /// appended if it fits under the cap and the next read is started. Overflow stores only
            /// the bytes that fit and finishes with ReceiveDataExceeded. An exception records an
            /// error but does not call Complete, so ReceiveAsync waits out its timeout and
            /// EndReceiveWait then finishes while keeping that error.
            /// </summary>
            public void NotifyReceiveComplete(IAsyncResult ar)
            {
                bool done = false;
                try
                {
                    int receiveLength;
                    if (!_isUdp)
                    {
                        receiveLength = _socket.EndReceive(ar);
                    }
                    else
                    {
                        receiveLength = _socket.EndReceiveFrom(ar, ref _udpEndPointReceive);
                    }
                    done = (0 >= receiveLength);

                    if (!done)
                    {
                        if (null == _receiveData)
                        {
                            _receiveData = new StringBuilder(_maxReceiveBytes);
                        }
                        int length = (_maxReceiveBytes - _data.ReceiveSize);
                        if (length >= receiveLength)
                        {
                            _receiveData.Append(System.Text.Encoding.UTF8.GetString(_buffer, 0, receiveLength));

                            // The first chunk closes the wait phase and restarts the watch to time
                            // the remaining transfer, as in ReceiveSync.
                            if (0 == _data.ReceiveSize)
                            {
                                _data.WaitTimeMSec = BaseWaterfallMetric.GetTimingMSec(_watch.Stop(false));
                                _watch.Start();
                            }
                            _data.ReceiveSize += receiveLength;

                            // Chains the next read on the same buffer. The receive stays open
                            // until a zero-length read, the cap, an exception or the caller's
                            // timeout.
                            _socket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), this);
                        }
                        else
                        {
                            _data.ErrorCode = AvailablePortTcpErrorCode.ReceiveDataExceeded;
                            if (0 < length)
                            {
                                _receiveData.Append(System.Text.Encoding.UTF8.GetString(_buffer, 0, length));
                                _data.ReceiveSize += length;
                            }
                            done = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (null != ex)
                    {
                        SocketException soEx = ex as SocketException;
                        if ((null != soEx) && (SocketError.TimedOut == soEx.SocketErrorCode))
                        {
                            _data.ErrorCode = AvailablePortTcpErrorCode.ReceiveTimeout;
                        }
                        else
                        {
                            _data.ErrorCode = AvailablePortTcpErrorCode.ReceiveException;
                        }
                    }
                }
                finally
                {
                    if (done)
                    {
                        Complete();
                    }
                }
            }
            /// <summary>
            /// Publishes the receive result. It splits elapsed time into wait or receive time as
            /// the sync path does, copies the accumulated text into ReceiveData, and sets the event
            /// ReceiveAsync waits on. Its callers hold the helper's lock and check the event first,
            /// so it runs at most once per receive.
            /// </summary>
            private void Complete()
            {
                if (0 == _data.WaitTimeMSec)
                {
                    _data.WaitTimeMSec = BaseWaterfallMetric.GetTimingMSec(_watch.Stop(false));
                }
                else
                {
                    _data.ReceiveTimeMSec = BaseWaterfallMetric.GetTimingMSec(_watch.Stop(false));
                }

                if (null != _receiveData)
                {
                    _data.ReceiveData = _receiveData.ToString();
                }
                _asyncEvent.Set();
            }
            /// <summary>
            /// Called when ReceiveAsync's wait expires. Under the lock it checks the event again,
            /// so a callback that completed just before is not overwritten. An error already
            /// recorded, such as ReceiveException from a failed callback, is kept instead of
            /// ReceiveTimeout.
            /// </summary>
            public void EndReceiveWait()
            {
                lock (this)
                {
                    if (!_asyncEvent.WaitOne(0))
                    {
                        if (!_data.HasError)
                        {
                            _data.ErrorCode = AvailablePortTcpErrorCode.ReceiveTimeout;
                        }
                        Complete();
                    }
                }
            }
            /// <summary>
            /// Per-test timeout override in milliseconds. 0 means the configured timeouts apply.
            /// </summary>
            private int _maxTimeoutAllowed;

            public int TimeoutMSecOverride {
                get { return _maxTimeoutAllowed; }
            }
        }
        #endregion
    }
}

/*
 * Accumulates the results of one port test into a single mutable object and exposes them as a
 * keyed dictionary. The three Accept overloads map a DNS result, a connect/send/receive result and
 * the response content onto With. With overwrites only the arguments passed as non-null and
 * returns the same instance, so stages can be chained. MetricData builds its dictionary lazily on
 * first read and caches it, so every Accept or With call must come before that first read.
 * Optional entries are left out when null, empty or invalid, while the port and both sizes are
 * always present.
 */
namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities {
    using System;
    using System.Collections.Generic;
    using System.Net;
    using MivoRia.Agent.Domain.ValueTypes.Net;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using Monitor.Domain.DataTypes;
    using Monitor.Domain.Entities;
    using Monitor.Sdk.Entities;

    /// <inheritdoc />
    internal class PortTcpMetrics : IMetricItem {
        /// <summary>
        /// Built on the first read of MetricData and returned unchanged afterwards, even if later
        /// With calls change the properties.
        /// </summary>
        Dictionary<String, Object> _results;
        public TimeFrame ConnectTiming { get; private set; }
        public TimeFrame DnsTiming { get; private set; }
        public TimeFrame ReceiveTiming { get; private set; }
        public TimeFrame SendTiming { get; private set; }
        public TimeFrame SslTiming { get; private set; }
        
        /// <inheritdoc />
        public IPAddress Address { get; private set; }

        /// <inheritdoc />
        public String ErrorCode { get; private set; }

        /// <inheritdoc />
        public String HostName { get; private set; }
        
        /// <inheritdoc />
        public InternetPort Port { get; private set; }

        /// <summary>
        ///     Size of data sent (total).
        /// </summary>
        public Int32 SendSize { get; private set; }

        /// <summary>
        ///     Size of data received (total).
        /// </summary>
        public Int32 ReceiveSize { get; private set; }

        /// <summary>
        ///  Data received in an encoded format.
        /// </summary>
        public EncodedDataBuffer ResponseDataBufferEncoded { get; private set; }

        /// <summary>
        /// Data received in a raw binary format.
        /// </summary>
        public Byte[] ResponseDataBufferRaw { get; private set; }

        /// <inheritdoc />
        public IReadOnlyDictionary<String, Object> MetricData 
        {
            // Optional entries are added only when present. For timings, this means only when
            // IsInvalid is false.
            get {
                if (_results == null) {
                    _results = new Dictionary<String, object>();

                    if (Address != null) {
                        _results["common.results.host.address"] = Address;
                    }

                    if (!String.IsNullOrEmpty(ErrorCode)) {
                        _results["common.results.error-code"] = ErrorCode;
                    }

                    if (!String.IsNullOrEmpty(HostName)) {
                        _results["common.results.host.name"] = HostName;
                    }

                    // The port is written even if it was never set, in which case it holds the
                    // default InternetPort value.
                    _results["common.results.host.address.port"] = Port;
                    
					if (!DnsTiming.IsInvalid) {
                        _results["common.results.metrics.timeframe.dns"] = DnsTiming;
                    }
					
                    if (!ConnectTiming.IsInvalid) {
                        _results["common.results.metrics.timeframe.connect"] = ConnectTiming;
                    }

                    if (!SslTiming.IsInvalid) {
                        _results["common.results.metrics.timeframe.ssl"] = SslTiming;
                    }

                    if (!SendTiming.IsInvalid) {
                        _results["common.results.metrics.timeframe.send"] = SendTiming;
                    }
					
					if (!ReceiveTiming.IsInvalid) {
                        _results["common.results.metrics.timeframe.receive"] = ReceiveTiming;
                    }

                    // Both sizes are always written and are 0 when no stage supplied them.
                    _results["cp-tcp.results.metrics.send-size"] = SendSize;
                    _results["cp-tcp.results.metrics.recv-size"] = ReceiveSize;

                    if (ResponseDataBufferEncoded != null) {
                        _results["cp-tcp.results.metrics.response-data"] = ResponseDataBufferEncoded;
                    }

                    // This uses the same key as the encoded buffer, so when both buffers are set
                    // the raw bytes replace the encoded entry.
                    if (ResponseDataBufferRaw != null) {
                        _results["cp-tcp.results.metrics.response-data"] = ResponseDataBufferRaw;
                    }
					               
                }

                return _results;
            }
        }

        /// <summary>
        /// Returns an empty instance that is meant to be filled by the Accept calls.
        /// </summary>
        public static PortTcpMetrics Create() {
            return new PortTcpMetrics();
        }

        /// <summary>
        /// Unlike With, this factory assigns every argument directly, so it can store null
        /// references and starts from the given timings rather than defaults.
        /// </summary>
        public static PortTcpMetrics Create(TimeFrame connectTiming,
                                            TimeFrame dnsTiming,
                                            TimeFrame receiveTiming,
                                            TimeFrame sendTiming,
                                            TimeFrame sslTiming,
                                            IPAddress address,
                                            String errorCode,
                                            String hostName,
                                            InternetPort port,
                                            Int32 sendSize,
                                            Int32 receiveSize,
                                            EncodedDataBuffer responseDataBufferEncoded,
                                            Byte[] responseDataBufferRaw = null) {

            return new PortTcpMetrics {
                ConnectTiming = connectTiming,
                DnsTiming = dnsTiming,
                ReceiveTiming = receiveTiming,
                SendTiming = sendTiming,
                SslTiming = sslTiming,

                Address = address,
                ErrorCode = errorCode,
                HostName = hostName,
                Port = port,

                SendSize = sendSize,
                ReceiveSize = receiveSize,

                ResponseDataBufferEncoded = responseDataBufferEncoded,
                ResponseDataBufferRaw = responseDataBufferRaw
            };
        }

        //
        // Accepts
        //

        public PortTcpMetrics Accept(DnsResult dnsResult) {

            // okay is true only when the DNS timing is valid and an address was resolved.
            var okay = !dnsResult.DnsTiming.IsInvalid && dnsResult.Address != null;

            // An empty error code becomes null, so an earlier error code is kept. The host name is
            // passed when there is no error code or when okay is true. For example, with an error
            // code and a null address, null is passed and With keeps any host name set earlier.
            return With(dnsTiming: dnsResult.DnsTiming,
                        address: dnsResult.Address,errorCode: String.IsNullOrEmpty(dnsResult.ErrorCode) ? null : dnsResult.ErrorCode,
                        hostName: String.IsNullOrEmpty(dnsResult.ErrorCode) | okay ? dnsResult.HostName : null);
        }

        public PortTcpMetrics Accept(PortGetResult getResult) {

            // Only the connect, SSL, send and receive timings, the error code and the sizes are
            // taken; address, host name and port stay as set earlier. For example, an empty
            // ErrorCode here becomes null, so an error recorded by the DNS stage is kept.
            return With(connectTiming: getResult.ConnectTiming,
                        sslTiming: getResult.SslTiming,
                        sendTiming: getResult.SendTiming,
                        receiveTiming: getResult.ReceiveTiming,
                        errorCode: String.IsNullOrEmpty(getResult.ErrorCode) ? null : getResult.ErrorCode,
                        sendSize: getResult.SendSize,
                        receiveSize: getResult.ReceiveSize
                );
        }

        /// <summary>
        /// If either buffer is null, With keeps any buffer stored earlier.
        /// </summary>
        public PortTcpMetrics Accept(PortResponseContent processResult) {
            var responseDataBufferEncoded = processResult.ResponseDataBufferEncoded;
            var responseDataBufferRaw = processResult.ResponseDataBufferRaw;

            return With(errorCode: String.IsNullOrEmpty(processResult.ErrorCode) ? null : processResult.ErrorCode, 
                        responseDataBufferEncoded:responseDataBufferEncoded,
                        responseDataBufferRaw: responseDataBufferRaw);
        }

        
        // With.  Updates the supplied values on this instance and returns it.
        public PortTcpMetrics With(TimeFrame? connectTiming = null,
                                   TimeFrame? dnsTiming = null,
                                   TimeFrame? receiveTiming = null,
                                   TimeFrame? sendTiming = null,
                                   TimeFrame? sslTiming = null,
                                   IPAddress address = null,
                                   String errorCode = null,
                                   String hostName = null,
                                   InternetPort? port = null,
                                   Int32? sendSize = null,
                                   Int32? receiveSize = null,
                                   EncodedDataBuffer responseDataBufferEncoded = null,
                                   Byte[] responseDataBufferRaw = null
            ) {

            // Each `??` keeps the current value when the argument is null. As a result, no
            // argument can clear a property back to null or to an unset state.
            ConnectTiming = connectTiming ?? ConnectTiming;
            DnsTiming = dnsTiming ?? DnsTiming;
            ReceiveTiming = receiveTiming ?? ReceiveTiming;
            SendTiming = sendTiming ?? SendTiming;
            SslTiming = sslTiming ?? SslTiming;
            Address = address ?? Address;
            ErrorCode = errorCode ?? ErrorCode;
            HostName = hostName ?? HostName;
            Port = port ?? Port;
            SendSize = sendSize ?? SendSize;
            ReceiveSize = receiveSize ?? ReceiveSize;
            ResponseDataBufferEncoded = responseDataBufferEncoded ?? ResponseDataBufferEncoded;
            ResponseDataBufferRaw = responseDataBufferRaw ?? ResponseDataBufferRaw;
            // Returns this instance, not a copy, so the results of the Accept calls refer to the
            // caller's object.
            return this;
        }
    }
}

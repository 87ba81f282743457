using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#if !CP_DO
using MivoRia.Common.Core;
#endif
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    public class SyntheticNodeSmtpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeSmtpRawData> {
        /// <summary>
        /// The Json subkey for the Json key JsonKeyTimings.
        /// </summary>
        internal const string JsonSubKeyAuthenticationTimeMSec = "Auth";

        /// <summary>
        /// The Json sub key for the Json key JsonKeyTimings.
        /// </summary>
        private const string JsonSubKeyMailGreetingTimeMSec = "Wait";

        /// <summary>
        /// The Json sub key for the Json key JsonKeyTimings.
        /// </summary>
        private const string JsonSubKeyMailSendTimeMSec = "Send";

        /// <summary>
        /// The Json sub key for the Json key JsonKeyByteCounters.
        /// </summary>
        private const string JsonSubKeyMailSize = "Mail";

        /// <summary>
        ///   Current version value for Smtp
        /// </summary>
        public const byte CurrentVersionValueSmtp = 2;

        /// <summary>
        ///   Protobuf data contract name
        /// </summary>
        public const string ClassName = "SyntheticNodeSmtpRawData";

        /// <summary>
        ///   Randomize version parameter.
        /// </summary>
        public const string RandomizeVersionSmtpKey = "SyntheticNodeSmtpRawData.Version";

        // ReSharper disable UnusedMember.Global

        /// <summary>
        ///   Randomize error code parameter.
        /// </summary>
        public const string RandomizeErrorCodeKey = "SyntheticNodeSmtpRawData.ErrorCode";

        // ReSharper restore UnusedMember.Global

        // ReSharper disable UnusedMember.Global

        /// <summary>
        ///   Randomize dns time parameter.
        /// </summary>
        public const string RandomizeDnsTimeMSecKey = "SyntheticNodeSmtpRawData.DnsTimeMSec";

        // ReSharper restore UnusedMember.Global

        // ReSharper disable UnusedMember.Global

        /// <summary>
        ///   Randomize connect time parameter.
        /// </summary>
        public const string RandomizeConnectTimeMSecKey = "SyntheticNodeSmtpRawData.ConnectTimeMSec";

        // ReSharper restore UnusedMember.Global

        // ReSharper disable UnusedMember.Global

        /// <summary>
        ///   Randomize email authentication time parameter.
        /// </summary>
        public const string RandomizeMailAuthenticationTimeMSecKey = "SyntheticNodeSmtpRawData.MailAuthenticationTimeMSec";

        // ReSharper restore UnusedMember.Global

        // ReSharper disable UnusedMember.Global

        /// <summary>
        ///   Randomize email greeting time parameter.
        /// </summary>
        public const string RandomizeMailGreetingTimeMSecKey = "SyntheticNodeSmtpRawData.MailGreetingTimeMSec";

        // ReSharper restore UnusedMember.Global

        // ReSharper disable UnusedMember.Global

        /// <summary>
        ///   Randomize email helo time parameter.
        /// </summary>
        public const string RandomizeMailHeloTimeMSecKey = "SyntheticNodeSmtpRawData.MailHeloTimeMSec";

        // ReSharper restore UnusedMember.Global

        // ReSharper disable UnusedMember.Global

        /// <summary>
        ///   Randomize mail send time parameter.
        /// </summary>
        public const string RandomizeMailSendTimeMSecKey = "SyntheticNodeSmtpRawData.MailSendTimeMSec";

        // ReSharper restore UnusedMember.Global

        // ReSharper disable UnusedMember.Global

        /// <summary>
        ///   Randomize mail ssl time parameter.
        /// </summary>
        public const string RandomizeMailSslTimeMSecKey = "SyntheticNodeSmtpRawData.MailSslTimeMSec";

        // ReSharper restore UnusedMember.Global

        // ReSharper disable UnusedMember.Global

        /// <summary>
        ///   Randomize mail size parameter.
        /// </summary>
        public const string RandomizeMailSizeKey = "SyntheticNodeSmtpRawData.MailSize";

        // ReSharper restore UnusedMember.Global

        /// <summary>
        ///   Randomize version parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSmtp = new RandomizeParameter(RandomizeVersionSmtpKey, CurrentVersionValueSmtp);

        // ReSharper disable UnusedMember.Local
        /// <summary>
        ///   Randomize error parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, (long)AvailableSmtpErrorCode.ServerAvailabilityCorrectlyNoError,
                                                                                               (long)AvailableSmtpErrorCode.ServerAvailabilityCorrectlyNoError,
                                                                                               (long)AvailableSmtpErrorCode.ServerAvailabilityCorrectlyNoError,
                                                                                               (long)AvailableSmtpErrorCode.ServerAvailabilityCorrectlyNoError,
                                                                                               (long)AvailableSmtpErrorCode.ServerAvailabilityCorrectlyNoError,
                                                                                               (long)AvailableSmtpErrorCode.ServerAvailabilityCorrectlyConnectSocketTimeoutAttempt2Of3,
                                                                                               (long)AvailableSmtpErrorCode.ServerAvailabilityCorrectlyConnectWithinTimeout,
                                                                                               (long)AvailableSmtpErrorCode.ServerAvailabilityCorrectlySeReadTimeoutAttempt3Of3,
                                                                                               (long)AvailableSmtpErrorCode.ServerAvailabilityCorrectlyNoBackupMxDefined);
        // ReSharper restore UnusedMember.Local

        /// <summary>
        ///   Randomize dns time parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000);

        /// <summary>
        ///   Randomize connect time parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 2000);

        // ReSharper disable UnusedMember.Local
        /// <summary>
        ///   Randomize email authentication time parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMailAuthenticationTimeMSec = new RandomizeParameter(RandomizeMailAuthenticationTimeMSecKey, 0, 100);
        // ReSharper restore UnusedMember.Local

        // ReSharper disable UnusedMember.Local
        /// <summary>
        ///   Randomize email greeting time parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMailGreetingTimeMSec = new RandomizeParameter(RandomizeMailGreetingTimeMSecKey, 0, 100);
        // ReSharper restore UnusedMember.Local

        // ReSharper disable UnusedMember.Local
        /// <summary>
        ///   Randomize email helo time parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMailHeloTimeMSec = new RandomizeParameter(RandomizeMailHeloTimeMSecKey, 0, 100);
        // ReSharper restore UnusedMember.Local

        // ReSharper disable UnusedMember.Local
        /// <summary>
        ///   Randomize mail send time parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMailSendTimeMSec = new RandomizeParameter(RandomizeMailSendTimeMSecKey, 0, 100);
        // ReSharper restore UnusedMember.Local

        // ReSharper disable UnusedMember.Local
        /// <summary>
        ///   Randomize mail ssl time parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMailSslTimeMSec = new RandomizeParameter(RandomizeMailSslTimeMSecKey, 0, 100);
        // ReSharper restore UnusedMember.Local
        
        /// <summary>
        ///   Randomize mail size
        /// </summary>
        private static readonly RandomizeParameter RandomizeMailSize = new RandomizeParameter(RandomizeMailSizeKey, 10, 1000000);

        /// <summary>
        /// Version value
        /// </summary>
        private byte _versionSmtp = CurrentVersionValueSmtp;

        /// <summary>
        /// Last connect time.
        /// </summary>
        private int? _connectTimeMSec;

        /// <summary>
        /// Last dns time.
        /// </summary>
        private int? _dnsTimeMSec;

        /// <summary>
        /// The authentication time, in milliseconds.
        /// </summary>
        private int? _mailAuthenticationTimeMSec;

        /// <summary>
        /// The greeting time, in milliseconds.
        /// </summary>
        private int? _mailGreetingTimeMSec;

        /// <summary>
        /// The time to send the helo command to the mail server, in milliseconds.
        /// </summary>
        private int? _mailHeloTimeMSec;

        /// <summary>
        /// The send time, in milliseconds.
        /// </summary>
        private int? _mailSendTimeMSec;

        /// <summary>
        /// The time to send the ssl command to the mail server, in milliseconds.
        /// </summary>
        private int? _mailSslTimeMSec;

        /// <summary>
        /// Mail size.
        /// </summary>
        private int? _mailSize;

        public byte VersionSmtp
        {
            get
            {
                return _versionSmtp;
            }

            private set
            {
                _versionSmtp = value.ValidateVersionForReading(CurrentVersionValueSmtp);
            }
        }

        public int? ConnectTimeMSec
        {
            get
            {
                return _connectTimeMSec;
            }

            set
            {
                _connectTimeMSec = value;
            }
        }

        public int? DnsTimeMSec
        {
            get
            {
                return _dnsTimeMSec;
            }

            set
            {
                _dnsTimeMSec = value;
            }
        }

        public int? MailSize
        {
            get
            {
                return _mailSize;
            }

            set
            {
                _mailSize = value;
            }
        }

        public int? MailAuthenticationTimeMSec
        {
            get
            {
                return _mailAuthenticationTimeMSec;
            }

            set
            {
                _mailAuthenticationTimeMSec = value;
            }
        }

        public int? MailGreetingTimeMSec
        {
            get
            {
                return _mailGreetingTimeMSec;
            }

            set
            {
                _mailGreetingTimeMSec = value;
            }
        }

        public int? MailHeloTimeMSec
        {
            get
            {
                return _mailHeloTimeMSec;
            }

            set
            {
                _mailHeloTimeMSec = value;
            }
        }

        public int? MailSendTimeMSec
        {
            get
            {
                return _mailSendTimeMSec;
            }

            set
            {
                _mailSendTimeMSec = value;
            }
        }

        public int? MailSslTimeMSec
        {
            get
            {
                return _mailSslTimeMSec;
            }

            set
            {
                _mailSslTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets the throughput: = MailSize / MailSendTimeMSec.
        /// </summary>
        public double? Throughput
        {
            get
            {
                return SyntheticUtility.CalculateThroughput(_mailSize.GetValueOrDefault(), _mailSendTimeMSec.GetValueOrDefault());
            }
        }

        public override byte JsonVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the registered metrics.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var metrics = new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.MailAuthenticationTimeMSec,
                    AvailablePartitionTestReportMetricType.ConnectTimeMSec,
                    AvailablePartitionTestReportMetricType.DnsTimeMSec,
                    AvailablePartitionTestReportMetricType.MailBytes,
                    AvailablePartitionTestReportMetricType.MailHeloTimeMSec,
                    AvailablePartitionTestReportMetricType.MailSendTimeMSec,
                    AvailablePartitionTestReportMetricType.MailSslTimeMSec,
                    AvailablePartitionTestReportMetricType.MailThroughput,
                    AvailablePartitionTestReportMetricType.MailGreetingTimeMSec,
                };

                metrics.AddRange(base.RegisteredMetrics);

                return metrics;
            }
        }

        public SyntheticNodeSmtpRawData()
        {
            // Method intentionally left empty.
        }

        public SyntheticNodeSmtpRawData(SyntheticNodeSmtpRawData copyFrom)
            : base(copyFrom)
        {
            _versionSmtp = copyFrom._versionSmtp;

            _connectTimeMSec = copyFrom._connectTimeMSec;

            _dnsTimeMSec = copyFrom._dnsTimeMSec;

            _mailAuthenticationTimeMSec = copyFrom._mailAuthenticationTimeMSec;

            _mailGreetingTimeMSec = copyFrom._mailGreetingTimeMSec;

            _mailHeloTimeMSec = copyFrom._mailHeloTimeMSec;

            _mailSendTimeMSec = copyFrom._mailSendTimeMSec;

            _mailSslTimeMSec = copyFrom._mailSslTimeMSec;

            _mailSize = copyFrom._mailSize;
        }

        /// <summary>
        /// Gets the version parameters.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters collection.</param>
        /// <returns>The version parameters collection.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var currentParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);

            return RandomizeUtility.GetVersionParameters(version, currentParameters, CurrentVersionValueSmtp, RandomizeVersionSmtpKey);
        }

        public override object Clone()
        {
            return new SyntheticNodeSmtpRawData(this);
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            writer.Write(_versionSmtp.ValidateVersionForWriting(CurrentVersionValueSmtp));

            writer.WriteNullable(_dnsTimeMSec);

            writer.WriteNullable(_connectTimeMSec);

            writer.WriteNullable(_mailAuthenticationTimeMSec);

            // No more post connect timings required.

            writer.WriteNullable(_mailSendTimeMSec);

            writer.WriteNullable(_mailSize);

            if (_versionSmtp > 1)
            {
                writer.WriteNullable(_mailGreetingTimeMSec);

                writer.WriteNullable(_mailHeloTimeMSec);

                writer.WriteNullable(_mailSslTimeMSec);
            }
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            VersionSmtp = reader.ReadByte();

            reader.ReadNullable(out _dnsTimeMSec);

            reader.ReadNullable(out _connectTimeMSec);

            reader.ReadNullable(out _mailAuthenticationTimeMSec);

            // No more post connect timings required.

            reader.ReadNullable(out _mailSendTimeMSec);

            reader.ReadNullable(out _mailSize);

            _mailGreetingTimeMSec = null;

            _mailHeloTimeMSec = null;

            _mailSslTimeMSec = null;

            if (_versionSmtp > 1)
            {
                reader.ReadNullable(out _mailGreetingTimeMSec);

                reader.ReadNullable(out _mailHeloTimeMSec);

                reader.ReadNullable(out _mailSslTimeMSec);
            }
        }

        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);

            var timings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (_connectTimeMSec.HasValue)
            {
                timings["Connect"] = new JsonObject(_connectTimeMSec.Value);
            }

            if (_dnsTimeMSec.HasValue)
            {
                timings["Dns"] = new JsonObject(_dnsTimeMSec.Value);
            }

            if (_mailAuthenticationTimeMSec.HasValue)
            {
                timings[JsonSubKeyAuthenticationTimeMSec] = new JsonObject(_mailAuthenticationTimeMSec.Value);
            }

            // No need to output total times.

            if (_mailGreetingTimeMSec.HasValue)
            {
                timings[JsonSubKeyMailGreetingTimeMSec] = new JsonObject(_mailGreetingTimeMSec.Value);
            }

            // No HELO time (appears to be part of Wait).

            if (_mailSendTimeMSec.HasValue)
            {
                timings[JsonSubKeyMailSendTimeMSec] = new JsonObject(_mailSendTimeMSec.Value);
            }

            // No SSL time (appears to be part of Wait).

            // ***** Byte counters
            if (_mailSize.HasValue)
            {
                var byteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
                byteCounters[JsonSubKeyMailSize] = new JsonObject(_mailSize.Value);
            }
        }

        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);

            JsonObject value;

            var timings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (timings != null)
            {
                if (timings.TryGetValue("Connect", out value)
                    && value.IsInteger)
                {
                    _connectTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue);
                }

                if (timings.TryGetValue("Dns", out value)
                    && value.IsInteger)
                {
                    _dnsTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue);
                }

                if (timings.TryGetValue(JsonSubKeyAuthenticationTimeMSec, out value)
                    && value.IsInteger)
                {
                    _mailAuthenticationTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue);
                }

                if (timings.TryGetValue(JsonSubKeyMailGreetingTimeMSec, out value)
                    && value.IsInteger)
                {
                    _mailGreetingTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue);
                }

                if (timings.TryGetValue(JsonSubKeyMailSendTimeMSec, out value)
                    && value.IsInteger)
                {
                    _mailSendTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue);
                }
            }

            var byteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (byteCounters != null)
            {
                if (byteCounters.TryGetValue(JsonSubKeyMailSize, out value)
                    && value.IsInteger)
                {
                    _mailSize = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue);
                }
            }
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);

            var timingsNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);

            if (_connectTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, "Connect", _connectTimeMSec.Value);
            }

            if (_dnsTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, "Dns", _dnsTimeMSec.Value);
            }

            if (_mailAuthenticationTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, JsonSubKeyAuthenticationTimeMSec, _mailAuthenticationTimeMSec.Value);
            }

            // No need to output total times.

            if (_mailGreetingTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, JsonSubKeyMailGreetingTimeMSec, _mailGreetingTimeMSec.Value);
            }

            // No HELO time (appears to be part of Wait).

            if (_mailSendTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, JsonSubKeyMailSendTimeMSec, _mailSendTimeMSec.Value);
            }

            // No SSL time (appears to be part of Wait).

            // ***** Byte counters
            if (_mailSize.HasValue)
            {
                var byteCountersNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);

                XmlUtility.GetXmlNodeForWritingValue(byteCountersNode, document, JsonSubKeyMailSize, _mailSize.Value);
            }
        }

        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            XmlNode valueNode;

            var timingsNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (timingsNode != null)
            {
                valueNode = XmlUtility.GetXmlNodeForReading(timingsNode, "Connect");
                if (valueNode != null)
                {
                    _connectTimeMSec = XmlUtility.GetXmlNodeInt(valueNode);
                }

                valueNode = XmlUtility.GetXmlNodeForReading(timingsNode, "Dns");
                if (valueNode != null)
                {
                    _dnsTimeMSec = XmlUtility.GetXmlNodeInt(valueNode);
                }

                valueNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyAuthenticationTimeMSec);
                if (valueNode != null)
                {
                    _mailAuthenticationTimeMSec = XmlUtility.GetXmlNodeInt(valueNode);
                }

                valueNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyMailGreetingTimeMSec);
                if (valueNode != null)
                {
                    _mailGreetingTimeMSec = XmlUtility.GetXmlNodeInt(valueNode);
                }

                valueNode = XmlUtility.GetXmlNodeForReading(timingsNode, JsonSubKeyMailSendTimeMSec);
                if (valueNode != null)
                {
                    _mailSendTimeMSec = XmlUtility.GetXmlNodeInt(valueNode);
                }
            }

            var byteCountersNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
            if (byteCountersNode != null)
            {
                valueNode = XmlUtility.GetXmlNodeForReading(byteCountersNode, JsonSubKeyMailSize);
                if (valueNode != null)
                {
                    _mailSize = XmlUtility.GetXmlNodeInt(valueNode);
                }
            }
        }

        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            var data = other as SyntheticNodeSmtpRawData;

            return data != null && Equals(data);
        }

        public bool Equals(SyntheticNodeSmtpRawData other)
        {
            var isSourceFromBinary = IsReadFromBinary || other.IsReadFromBinary;

            var isSame = base.Equals(other)
                         && (!isSourceFromBinary || (_versionSmtp.Equals(other._versionSmtp)))
                         && (_dnsTimeMSec.GetValueOrDefault() == other._dnsTimeMSec.GetValueOrDefault())
                         && (_connectTimeMSec.GetValueOrDefault() == other._connectTimeMSec.GetValueOrDefault())
                         && (_mailAuthenticationTimeMSec.GetValueOrDefault() == other._mailAuthenticationTimeMSec.GetValueOrDefault())
                         && (_mailGreetingTimeMSec.GetValueOrDefault() == other._mailGreetingTimeMSec.GetValueOrDefault())
                         && (!isSourceFromBinary || (_mailHeloTimeMSec.GetValueOrDefault() == other._mailHeloTimeMSec.GetValueOrDefault()))
                         && (_mailSendTimeMSec.GetValueOrDefault() == other._mailSendTimeMSec.GetValueOrDefault())
                         && (!isSourceFromBinary || (_mailSslTimeMSec.GetValueOrDefault() == other._mailSslTimeMSec.GetValueOrDefault()))
                         && (_mailSize.GetValueOrDefault() == other._mailSize.GetValueOrDefault());

            return isSame;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionSmtp = RandomizeUtility.RandomByte(parameters, RandomizeVersionSmtp);

            var randomErrorCode = (AvailableSmtpErrorCode)(byte)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);

            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            if (!SmtpData.IsErrorDns(randomErrorCode))
            {
                _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                if (!SmtpData.IsErrorConnection(randomErrorCode))
                {
                    var succeed = false;
                    if (_versionSmtp > 1)
                    {
                        _mailGreetingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailGreetingTimeMSec);
                        if (!SmtpData.IsErrorGreeting(randomErrorCode))
                        {
                            _mailHeloTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailHeloTimeMSec);
                            if (
                                !SmtpData.IsErrorHelo(randomErrorCode))
                            {
                                _mailSslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailSslTimeMSec);
                                if (
                                    !SmtpData.IsErrorSsl(randomErrorCode))
                                {
                                    succeed = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        succeed = true;
                    }

                    if (succeed)
                    {
                        _mailAuthenticationTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailAuthenticationTimeMSec);
                        if (!SmtpData.IsErrorAuthentication(randomErrorCode))
                        {
                            _mailSendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailSendTimeMSec);
                            if (!SmtpData.IsErrorSend(randomErrorCode))
                            {
                                _mailSize = RandomizeUtility.RandomInt(parameters, RandomizeMailSize);
                            }
                        }
                    }
                }
            }

            if (Version > 1)
            {
                ErrorCode = (int)randomErrorCode;
            }
        }

        public override void Clear()
        {
            base.Clear();

            _dnsTimeMSec = null;

            _connectTimeMSec = null;

            _mailAuthenticationTimeMSec = null;

            _mailGreetingTimeMSec = null;

            _mailHeloTimeMSec = null;

            _mailSendTimeMSec = null;

            _mailSslTimeMSec = null;

            _mailSize = null;
        }

        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            var realData = data as SyntheticNodeSmtpTestResultsData;
            if (realData == null)
            {
                return;
            }

            base.Update(data, useTransactionValue);

            _dnsTimeMSec = realData.ResponseTimeMSecDns;
            if (!realData.HasDnsFailure)
            {
                _connectTimeMSec = realData.ResponseTimeMSecConnect;
                if (!realData.HasConnectionFailure)
                {
                    _mailGreetingTimeMSec = realData.ResponseTimeMSecWait;
                    if (!realData.HasGreetingFailure)
                    {
                        _mailHeloTimeMSec = realData.ResponseTimeMSecHelo;
                        if (!realData.HasHeloFailure)
                        {
                            _mailSslTimeMSec = realData.ResponseTimeMSecSsl;
                            if (!realData.HasSslFailure)
                            {
                                _mailAuthenticationTimeMSec = realData.ResponseTimeMSecAuthentication;
                                if (!realData.HasAuthenticationFailure)
                                {
                                    _mailSendTimeMSec = realData.ResponseTimeMSecSend;
                                    if (!realData.HasSendFailure)
                                    {
                                        _mailSize = realData.MailBytes;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.MailAuthenticationTimeMSec:
                    result = _mailAuthenticationTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.ConnectTimeMSec:
                    result = _connectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.DnsTimeMSec:
                    result = _dnsTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.MailBytes:
                case AvailablePartitionTestReportMetricType.MailBytesSent:
                case AvailablePartitionTestReportMetricType.MailBytesReceived:
                case AvailablePartitionTestReportMetricType.UnifiedInternetHealthBitsPerSecond:
                    result = _mailSize;
                    break;
                case AvailablePartitionTestReportMetricType.MailHeloTimeMSec:
                    result = _mailHeloTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.MailSendTimeMSec:
                    result = _mailSendTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.MailSslTimeMSec:
                    result = _mailSslTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.MailThroughput:
                    result = Throughput;
                    break;
                case AvailablePartitionTestReportMetricType.MailGreetingTimeMSec:
                    result = _mailGreetingTimeMSec;
                    break;
                default:
                    result = base.GetMetricValue(metricType, helperData);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Aggregates the measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="metricType">Type of the metric.</param>
        /// <param name="helperData">The helper data.</param>
        /// <returns>
        /// The aggregation status.
        /// </returns>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool wasSuccessful;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.MailAuthenticationTimeMSec:
                    wasSuccessful = AggregateMeasurement(measurement, _mailAuthenticationTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.ConnectTimeMSec:
                    wasSuccessful = AggregateMeasurement(measurement, _connectTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.DnsTimeMSec:
                    wasSuccessful = AggregateMeasurement(measurement, _dnsTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.MailBytes:
                case AvailablePartitionTestReportMetricType.MailBytesSent:
                case AvailablePartitionTestReportMetricType.MailBytesReceived:
                case AvailablePartitionTestReportMetricType.UnifiedInternetHealthBitsPerSecond:
                    wasSuccessful = AggregateMeasurement(measurement, _mailSize);
                    break;
                case AvailablePartitionTestReportMetricType.MailHeloTimeMSec:
                    wasSuccessful = AggregateMeasurement(measurement, _mailHeloTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.MailSendTimeMSec:
                    wasSuccessful = AggregateMeasurement(measurement, _mailSendTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.MailSslTimeMSec:
                    wasSuccessful = AggregateMeasurement(measurement, _mailSslTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.MailThroughput:
                    wasSuccessful = AggregateMeasurement(measurement, Throughput);
                    break;
                case AvailablePartitionTestReportMetricType.MailGreetingTimeMSec:
                    wasSuccessful = AggregateMeasurement(measurement, _mailGreetingTimeMSec);
                    break;
                default:
                    wasSuccessful = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }

            return wasSuccessful;
        }

        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;

            keyword = keyword.ToLowerInvariant();

            switch (keyword)
            {
                case "bytemail":
                    result = _mailSize.HasValue ? _mailSize.Value.ToString() : string.Empty;
                    break;

                case "timingauth":
                    result = _mailAuthenticationTimeMSec.HasValue ? _mailAuthenticationTimeMSec.Value.ToString() : string.Empty;
                    break;

                case "timingconnect":
                    result = _connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString() : string.Empty;
                    break;

                case "timingdns":
                    result = _dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString() : string.Empty;
                    break;

                case "timingsend":
                    result = _mailSendTimeMSec.HasValue ? _mailSendTimeMSec.Value.ToString() : string.Empty;
                    break;

                case "timingssl":
                    result = _mailSslTimeMSec.HasValue ? _mailSslTimeMSec.Value.ToString() : string.Empty;
                    break;

                case "timingwait":
                    result = _mailGreetingTimeMSec.HasValue ? _mailGreetingTimeMSec.Value.ToString() : string.Empty;
                    break;

                default:
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }

            return result != null;
        }

        /// <summary>
        /// Gets the monitor header additional.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The header string.</returns>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var output = new HtmlWriter();

            output.Append(base.GetMonitorHeaderAdditional(format));
            output.Th("DNS<br/>Time").
                   Th("Connect<br/>Time").
                   Th("Mail-Greeting<br/>Time").
                   Th("Mail-Helo<br/>Time").
                   Th("Mail-Ssl<br/>Time").
                   Th("Mail-Authentication<br/>Time").
                   Th("Mail-Send<br/>Time").
                   Th("Mail<br/>Size");

            return output.ToString();
        }

        /// <summary>
        /// Gets the monitor content additional.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The content string.</returns>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            var output = new HtmlWriter();

            output.Append(base.GetMonitorContentAdditional(format));
            output.Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                   Td(_connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                   Td(_mailGreetingTimeMSec.HasValue ? _mailGreetingTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                   Td(_mailHeloTimeMSec.HasValue ? _mailHeloTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                   Td(_mailSslTimeMSec.HasValue ? _mailSslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                   Td(_mailAuthenticationTimeMSec.HasValue ? _mailAuthenticationTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                   Td(_mailSendTimeMSec.HasValue ? _mailSendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                   Td(_mailSize.HasValue ? _mailSize.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");

            return output.ToString();
        }
    }
}

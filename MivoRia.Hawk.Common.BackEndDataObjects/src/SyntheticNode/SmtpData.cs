/*
 * Holds one SMTP probe result: the server's address, host and port, an error code, and per-phase
 * timings for DNS, connect, greeting, HELO, SSL, authentication and send, plus the mail size. The
 * same fields are written and read in a versioned binary form and a positional JSON array, and are
 * also rendered as a CSV row, a text summary and HTML table rows. The Is-error helpers sort error
 * codes into the phase that failed; the Has-failure properties, Randomize and the text output all
 * rely on that sorting. Version 3 adds the nullable greeting, HELO and SSL timings, so every
 * reader and writer branches on Version before touching them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SmtpData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<SmtpData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter
    {
        /// <summary>
        /// Binary and JSON records with a Version above 2 carry the greeting, HELO and SSL timings;
        /// JsonSize and GetVersionParameters also key off this value.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// Each Randomize key names one entry in the parameter dictionary passed to Randomize,
        /// which falls back to the matching static default below. The Host setter also passes
        /// RandomizeHostKey to ConfigParameter.SetMember.
        /// </summary>
        public const string RandomizeVersionKey = "SmtpData.Version";
        public const string RandomizeAddressKey = "SmtpData.Address";
        public const string RandomizeConnectTimeMSecKey = "SmtpData.ConnectTimeMSec";
        public const string RandomizeDnsTimeMSecKey = "SmtpData.DnsTimeMSec";
        public const string RandomizeErrorCodeKey = "SmtpData.ErrorCode";
        public const string RandomizeHostKey = "SmtpData.Host";
        public const string RandomizeMailAuthenticationTimeMSecKey = "SmtpData.MailAuthenticationTimeMSec";
        public const string RandomizeMailBytesKey = "SmtpData.MailBytes";
        public const string RandomizeMailGreetingTimeMSecKey = "SmtpData.MailGreetingTimeMSec";
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public const string RandomizeMailHeloTimeMSecKey = "SmtpData.MailHeloTimeMSec";
        public const string RandomizeMailSendTimeMSecKey = "SmtpData.MailSendTimeMSec";
        public const string RandomizeMailSslTimeMSecKey = "SmtpData.MailSslTimeMSec";
        public const string RandomizePortKey = "SmtpData.Port";

        /// <summary>
        /// Entry counts of the JSON array: version, address, host, port, error and five
        /// measurements make 10, and version 3 appends greeting, HELO and SSL for 13.
        /// </summary>
        private const int JsonSizeV2 = 10;
        private const int JsonSizeV3 = 13;

        private AvailableSmtpErrorCode _errorCode;
        private int _dnsTimeMSec;
        private int _connectTimeMSec;
        private int _mailAuthenticationTimeMSec;
        /// <summary>
        /// The three nullable timings use null for a phase that was not measured. The normalized
        /// getters and SpanMSec count null as 0, and ToString and the CSV writer skip it.
        /// </summary>
        private int? _mailGreetingTimeMSec;
        private int? _mailHeloTimeMSec;
        private int _mailSendTimeMSec;
        private int _mailBytes;
        private int? _mailSslTimeMSec;
        private IPAddress _address;
        private String _host;
        private UInt16 _port;
        /// <summary>
        /// ServerData and TransactionData are plain holders. No Write, Read, copy, Equals or Clear
        /// code here touches them.
        /// </summary>
        private string _serverData;
        private string _transactionData;

        [DataMember]
        public IPAddress Address
        {
            get { return _address; }
            set { _address = value; }
        }

        [DataMember]
        public byte[] AddressBytes
        {
            // Derived on every get from Address, so a null Address yields null. Assignments
            // through the setter are discarded.
            get { return Address == null ? null : Address.GetAddressBytes(); }
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public int ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set { _connectTimeMSec = value; }
        }

        public int ConnectTimeMSecNormalized
        {
            get { return BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec); }
        }

        [DataMember]
        public int DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }

        public int DnsTimeMSecNormalized
        {
            get { return BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec); }
        }

        [DataMember]
        public AvailableSmtpErrorCode ErrorCode
        {
            get { return _errorCode; }
            set
            {
                // Undefined numeric values are stored as SmtpUnknownError. The binary Read, JSON
                // Read and Randomize assign _errorCode directly and bypass this check.
                if (Enum.IsDefined(typeof(AvailableSmtpErrorCode), value))
                {
                    _errorCode = value;
                }
                else
                {
                    _errorCode = AvailableSmtpErrorCode.SmtpUnknownError;
                }
            }
        }

        public bool HasAuthenticationFailure
        {
            get { return IsErrorAuthentication(_errorCode); }
        }

        public bool HasConnectionFailure
        {
            get
            {
                return IsErrorConnection(_errorCode);
            }
        }

        public bool HasDnsFailure
        {
            get { return IsErrorDns(_errorCode); }
        }

        public bool HasPageContentFailure
        {
            get { return IsErrorPageContent(_errorCode); }
        }

        public bool HasGreetingFailure
        {
            get { return IsErrorGreeting(_errorCode); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public bool HasHeloFailure
        {
            get { return IsErrorHelo(_errorCode); }
        }

        public bool HasSendFailure
        {
            get
            {
                return IsErrorSend(_errorCode);
            }
        }

        public bool HasSslFailure
        {
            get { return IsErrorSsl(_errorCode); }
        }

        [DataMember]
        public String Host
        {
            get { return _host; }
            set { ConfigParameter.SetMember(ref _host, value, 255, RandomizeHostKey); }
        }

        public String HostAddress
        {
            get
            {
                // build host
                StringBuilder output = new StringBuilder();
                // With host "mx", port 25 and an address whose text differs from "mx", this
                // produces "mx:25 [addr]". If the address text equals the host, or no address is
                // set, it produces only "mx:25". With no host the address takes its place, and
                // with neither the builder stays empty and null is returned.
                if (_host != null)
                {
                    if (_address != null && !_address.ToString().Equals(_host))
                    {
                        output.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1} [{2}]", _host, _port, _address);
                    }
                    else
                    {
                        output.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _host, _port);
                    }
                }
                else if (_address != null)
                {
                    output.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _address, _port);
                }

                return output.Length <= 0 ? null : output.ToString();
            }
        }

        [DataMember]
        public int MailBytes
        {
            get { return _mailBytes; }
            set { _mailBytes = value; }
        }

        public double MailThroughput
        {
            get
            {
                double mailThroughput = 0;
                int mailSendNormalized = MailSendTimeMSecNormalized;
                // Only positive byte counts and positive normalized send times are used; otherwise
                // the result stays 0, which avoids dividing by zero. For example, 5000 bytes over
                // a normalized send time of 250 gives 20.0.
                if (0 < _mailBytes && 0 < mailSendNormalized)
                {
                    mailThroughput = _mailBytes / (double)mailSendNormalized;
                }

                return mailThroughput;
            }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public int MailAuthenticationTimeMSec
        {
            get { return _mailAuthenticationTimeMSec; }
            set { _mailAuthenticationTimeMSec = value; }
        }

        public int MailAuthenticationTimeMSecNormalized
        {
            get { return BaseWaterfallMetric.GetNormalizedMSec(_mailAuthenticationTimeMSec); }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public int? MailGreetingTimeMSec
        {
            get { return _mailGreetingTimeMSec; }
            set { _mailGreetingTimeMSec = value; }
        }

        public int MailGreetingTimeMSecNormalized
        {
            // A null greeting time maps straight to 0 without calling GetNormalizedMSec. The HELO
            // and SSL getters below follow the same rule.
            get { return !_mailGreetingTimeMSec.HasValue ? (int)0 : BaseWaterfallMetric.GetNormalizedMSec(_mailGreetingTimeMSec.Value); }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public int? MailHeloTimeMSec
        {
            get { return _mailHeloTimeMSec; }
            set { _mailHeloTimeMSec = value; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public int MailHeloTimeMSecNormalized
        {
            get { return !_mailHeloTimeMSec.HasValue ? 0 : BaseWaterfallMetric.GetNormalizedMSec(_mailHeloTimeMSec.Value); }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public int MailSendTimeMSec
        {
            get { return _mailSendTimeMSec; }
            set { _mailSendTimeMSec = value; }
        }

        public int MailSendTimeMSecNormalized
        {
            get { return BaseWaterfallMetric.GetNormalizedMSec(_mailSendTimeMSec); }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public int? MailSslTimeMSec
        {
            get { return _mailSslTimeMSec; }
            set { _mailSslTimeMSec = value; }
        }

        public int MailSslTimeMSecNormalized
        {
            get { return !_mailSslTimeMSec.HasValue ? 0 : BaseWaterfallMetric.GetNormalizedMSec(_mailSslTimeMSec.Value); }
        }

        [DataMember]
        public UInt16 Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string ServerData
        {
            get { return _serverData; }
            set { _serverData = value; }
        }

        public string TransactionData
        {
            get { return _transactionData; }
            set { _transactionData = value; }
        }


        /// <summary>
        /// Reports the highest layout this class writes. Version holds the layout of this
        /// particular instance, and that is what the serializers actually branch on.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public bool HasError
        {
            get
            {
                // True for any code other than None, including SmtpUnknownError and codes that
                // none of the Is-error helpers classify.
                return AvailableSmtpErrorCode.None != _errorCode;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get
            {
                // The instance's Version selects the size, so an object read from a version 2
                // record reports 10 even though the class supports 13.
                byte version = Version;
                int jsonSize = JsonSizeV3;
                if (version < 3)
                {
                    jsonSize = JsonSizeV2;
                }

                return jsonSize;
            }
        }

        [DataMember]
        public int SpanMSec
        {
            get
            {
                // Sums the seven normalized phase times. Unset nullable phases add 0, and mail
                // size is not part of the span. The setter discards assigned values, so the span
                // is always recomputed from the phases.
                return (DnsTimeMSecNormalized + ConnectTimeMSecNormalized + MailGreetingTimeMSecNormalized + MailHeloTimeMSecNormalized + MailSslTimeMSecNormalized + MailAuthenticationTimeMSecNormalized + MailSendTimeMSecNormalized);
            }
            set
            {
            }
        }



        #region Construction
        public SmtpData()
        {

        }

        public SmtpData(IPAddress address)
            : this(address, AvailableSmtpErrorCode.None)
        {
        }

        /// <summary>
        /// The error code is stored without the ErrorCode setter's check for defined values.
        /// </summary>
        public SmtpData(IPAddress address, AvailableSmtpErrorCode errorCode)
        {
            _address = address;
            _errorCode = errorCode;
        }

        public SmtpData(SmtpData copyFrom)
            : base(copyFrom)
        {
            // Builds a new IPAddress from the source's bytes so the copy does not share the
            // source's address instance. Nullable timings and strings are copied by value or
            // reference as they are.
            if (copyFrom._address != null)
            {
                _address = new IPAddress(copyFrom._address.GetAddressBytes());
            }
            _errorCode = copyFrom._errorCode;
            _host = copyFrom._host;
            _port = copyFrom._port;

            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _mailBytes = copyFrom._mailBytes;
            _mailAuthenticationTimeMSec = copyFrom._mailAuthenticationTimeMSec;
            _mailGreetingTimeMSec = copyFrom._mailGreetingTimeMSec;
            _mailHeloTimeMSec = copyFrom._mailHeloTimeMSec;
            _mailSendTimeMSec = copyFrom._mailSendTimeMSec;
            _mailSslTimeMSec = copyFrom._mailSslTimeMSec;
        }

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and version key so
        /// callers can request parameters for an older layout.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion


        #region Utilities
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public static String GetCsvHeader()
        {
            // Column order must match Write(TextFile), which emits the same ten fields in this
            // order.
            return "host,error,dns-time,conn-time,mail-greet-time,mail-helo-time,mail-ssl-time,mail-auth-time,mail-send-time,mail-size\r\n";
        }

        public static bool IsErrorDns(int errorCode)
        {
            // Casting through byte keeps only the low eight bits, so 261 (0x105) is tested as 5.
            // Every int overload below uses the same cast.
            return IsErrorDns((AvailableSmtpErrorCode)(byte)errorCode);
        }

        public static bool IsErrorDns(AvailableSmtpErrorCode errorCode)
        {
            return (AvailableSmtpErrorCode.SmtpDnsError == errorCode);
        }

        public static bool IsErrorConnection(int errorCode)
        {
            return IsErrorConnection((AvailableSmtpErrorCode)(byte)errorCode);
        }

        public static bool IsErrorConnection(AvailableSmtpErrorCode errorCode)
        {
            return (
                AvailableSmtpErrorCode.SmtpConnectTimeout == errorCode ||
                AvailableSmtpErrorCode.SmtpConnectError == errorCode
            );
        }

        public static bool IsErrorPageContent(int errorCode)
        {
            return IsErrorPageContent((AvailableSmtpErrorCode)(byte)errorCode);
        }

        public static bool IsErrorPageContent(AvailableSmtpErrorCode errorCode)
        {
            return (
                AvailableSmtpErrorCode.SmtpPageContentError == errorCode || 
                AvailableSmtpErrorCode.SmtpPageContentMismatch == errorCode
            );
        }

        public static bool IsErrorGreeting(int errorCode)
        {
            return IsErrorGreeting((AvailableSmtpErrorCode)(byte)errorCode);
        }

        public static bool IsErrorGreeting(AvailableSmtpErrorCode errorCode)
        {
            return (
                AvailableSmtpErrorCode.SmtpGreetingTimeout == errorCode ||
                AvailableSmtpErrorCode.SmtpGreetingError == errorCode
            );
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public static bool IsErrorHelo(int errorCode)
        {
            return IsErrorHelo((AvailableSmtpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// HELO failures also include the AUTH LOGIN response codes, so those codes make
        /// HasHeloFailure true and HasAuthenticationFailure false.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public static bool IsErrorHelo(AvailableSmtpErrorCode errorCode)
        {
            bool isHeloError = false;
            switch (errorCode)
            {
                case AvailableSmtpErrorCode.SmtpHeloTimeout:
                case AvailableSmtpErrorCode.SmtpHeloError:
                case AvailableSmtpErrorCode.SmtpAuthLoginResponseError:
                case AvailableSmtpErrorCode.SmtpAuthLoginResponseTimeout:
                    isHeloError = true;
                    break;
            }

            return isHeloError;
        }

        public static bool IsErrorSsl(int errorCode)
        {
            return IsErrorSsl((AvailableSmtpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Both the implicit-SSL codes and the STARTTLS codes, including STARTTLS not being
        /// supported, count as SSL-phase failures.
        /// </summary>
        public static bool IsErrorSsl(AvailableSmtpErrorCode errorCode)
        {
            bool isSslError = false;
            switch (errorCode)
            {
                case AvailableSmtpErrorCode.SmtpSslTimeout:
                case AvailableSmtpErrorCode.SmtpSslError:
                case AvailableSmtpErrorCode.SmtpSslUpgradeError:
                case AvailableSmtpErrorCode.SmtpStartTlsTimeout:
                case AvailableSmtpErrorCode.SmtpStartTlsError:
                case AvailableSmtpErrorCode.SmtpStartTlsUpgradeError:
                case AvailableSmtpErrorCode.SmtpStartTlsNotSupported:
                    isSslError = true;
                    break;
            }

            return isSslError;
        }

        public static bool IsErrorAuthentication(int errorCode)
        {
            return IsErrorAuthentication((AvailableSmtpErrorCode)(byte)errorCode);
        }

        public static bool IsErrorAuthentication(AvailableSmtpErrorCode errorCode)
        {
            return (
                AvailableSmtpErrorCode.SmtpAuthenticationTimeout == errorCode ||
                AvailableSmtpErrorCode.SmtpAuthenticationError == errorCode
            );
        }

        public static bool IsErrorSend(int errorCode)
        {
            return IsErrorSend((AvailableSmtpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Every step after authentication counts as a send failure: MAIL FROM, RCPT TO, DATA,
        /// message transfer and QUIT.
        /// </summary>
        public static bool IsErrorSend(AvailableSmtpErrorCode errorCode)
        {
            bool isSendError = false;
            switch (errorCode)
            {
                case AvailableSmtpErrorCode.SmtpMailFromTimeout:
                case AvailableSmtpErrorCode.SmtpMailFromError:
                case AvailableSmtpErrorCode.SmtpRcptToTimeout:
                case AvailableSmtpErrorCode.SmtpRcptToError:
                case AvailableSmtpErrorCode.SmtpDataTimeout:
                case AvailableSmtpErrorCode.SmtpDataError:
                case AvailableSmtpErrorCode.SmtpSendMessageTimeout:
                case AvailableSmtpErrorCode.SmtpSendMessageError:
                case AvailableSmtpErrorCode.SmtpQuitTimeout:
                case AvailableSmtpErrorCode.SmtpQuitError:
                    isSendError = true;
                    break;
            }

            return isSendError;
        }
        #endregion


        public override String ToString()
        {
            StringBuilder output = new StringBuilder();

            // HostAddress can be null, in which case the composite formatting yields host="" in
            // the output.
            output.AppendFormat(CultureInfo.InvariantCulture, "host=\"{0}\"", HostAddress);

            if (_errorCode != AvailableSmtpErrorCode.None)
            {
                output.AppendFormat(CultureInfo.InvariantCulture, ", error={0}", _errorCode);
            }

            // Phases print as a cascade: each deeper phase appears only if the phase before it is
            // nonzero or non-null. For example, a DNS time of 12 with a connect time of 0 yields
            // only the host and dns. SSL, auth and send are siblings, shown only under a present
            // HELO time.
            if (_dnsTimeMSec != 0)
            {
                output.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}", BaseWaterfallMetric.GetTimingString(_dnsTimeMSec));

                if (_connectTimeMSec != 0)
                {
                    output.AppendFormat(CultureInfo.InvariantCulture, ", conn={0}", BaseWaterfallMetric.GetTimingString(_connectTimeMSec));

                    if (_mailGreetingTimeMSec != null)
                    {
                        output.AppendFormat(CultureInfo.InvariantCulture, ", mail_greet={0}", BaseWaterfallMetric.GetTimingString((int)_mailGreetingTimeMSec));

                        if (_mailHeloTimeMSec != null)
                        {
                            output.AppendFormat(CultureInfo.InvariantCulture, ", mail_helo={0}", BaseWaterfallMetric.GetTimingString((int)_mailHeloTimeMSec));

                            if (_mailSslTimeMSec != null)
                            {
                                output.AppendFormat(CultureInfo.InvariantCulture, ", mail_ssl={0}", BaseWaterfallMetric.GetTimingString((int)_mailSslTimeMSec));
                            }

                            if (_mailAuthenticationTimeMSec != 0)
                            {
                                output.AppendFormat(CultureInfo.InvariantCulture, ", mail_auth={0}", BaseWaterfallMetric.GetTimingString(_mailAuthenticationTimeMSec));
                            }

                            if (_mailSendTimeMSec != 0)
                            {
                                // The mail size is printed only together with the send time, not
                                // as a separate field.
                                output.AppendFormat(CultureInfo.InvariantCulture, ", mail_send={0} (size={1})", BaseWaterfallMetric.GetTimingString(_mailSendTimeMSec), _mailBytes);
                            }
                        }
                    }
                }
            }

            return output.ToString();
        }

        public Object Clone()
        {
            return (Object)new SmtpData(this);
        }

        #region Read/Write

        public override void Write(BinaryWriter writer)
        {
            // The field order below is the record layout; Read must consume exactly the same
            // sequence, or every later field and the end-of-record check will be misaligned.
            base.Write(writer);

            // Passes null when no address is set, and Read turns that back into a null address.
            BinaryFileUtility.WriteVarBinary1(writer, _address != null ? _address.GetAddressBytes() : null);
            BinaryFileUtility.WriteVarString1(writer, _host);
            writer.Write((UInt16)_port);

            // The error code is stored in a single byte, matching the byte cast used on read.
            writer.Write((byte)_errorCode);
            writer.Write((int)_dnsTimeMSec);
            writer.Write((int)_connectTimeMSec);
            writer.Write((int)_mailAuthenticationTimeMSec);
            writer.Write((int)_mailSendTimeMSec);
            writer.Write((int)_mailBytes);
            // The instance's own Version, set by the base class or by the caller, decides whether
            // the version 3 fields are written; CurrentVersion does not.
            byte version = Version;
            if (version > 2)
            {
                BinaryFileUtility.WriteNullable(writer, _mailGreetingTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _mailHeloTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _mailSslTimeMSec);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            byte[] addressBytes = null;
            // Read relies on the base class having already restored Version, which then selects
            // whether the three nullable timings follow.
            BinaryFileUtility.ReadVarBinary1(reader, ref addressBytes, true);
            if (addressBytes != null)
            {
                _address = new IPAddress(addressBytes);
            }
            else
            {
                _address = null;
            }
            BinaryFileUtility.ReadVarString1(reader, ref _host);
            _port = reader.ReadUInt16();

            // Read as a raw byte and cast without validation, so an undefined value is kept as is.
            _errorCode = (AvailableSmtpErrorCode)reader.ReadByte();
            _dnsTimeMSec = reader.ReadInt32();
            _connectTimeMSec = reader.ReadInt32();
            _mailAuthenticationTimeMSec = reader.ReadInt32();
            _mailSendTimeMSec = reader.ReadInt32();
            _mailBytes = reader.ReadInt32();

            byte version = Version;
            if (version > 2)
            {
                BinaryFileUtility.ReadNullable(reader, out _mailGreetingTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _mailHeloTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _mailSslTimeMSec);
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Write(out JsonObject writer)
        {
            // Presizes the list to 10 or 13 entries according to Version. The entry positions are
            // the contract Read(JsonObject) indexes by.
            List<JsonObject> jsonList = new List<JsonObject>(JsonSize);

            jsonList.Add(new JsonObject((long)Version));

            if (_address != null)
            {
                // The address is encoded as the hex string of its raw bytes, and Read decodes it
                // back with the matching helper.
                jsonList.Add(new JsonObject(StringUtility.ConvertByteArrayToHexString(_address.GetAddressBytes())));
            }
            else
            {
                jsonList.Add(JsonObject.Null);
            }
            jsonList.Add(new JsonObject(_host));
            jsonList.Add(new JsonObject((long)_port));

            // Casting through uint before long keeps the code non-negative in the JSON number.
            jsonList.Add(new JsonObject((long)(uint)_errorCode));
            jsonList.Add(new JsonObject((long)_dnsTimeMSec));
            jsonList.Add(new JsonObject((long)_connectTimeMSec));
            jsonList.Add(new JsonObject((long)_mailAuthenticationTimeMSec));
            jsonList.Add(new JsonObject((long)_mailSendTimeMSec));
            jsonList.Add(new JsonObject((long)_mailBytes));
            byte version = Version;
            if (version > 2)
            {
                // Null timings are written as 0, and Read maps 0 back to null. A genuine 0 ms
                // measurement therefore also reads back as null.
                jsonList.Add(new JsonObject((long)(_mailGreetingTimeMSec ?? 0)));
                jsonList.Add(new JsonObject((long)(_mailHeloTimeMSec ?? 0)));
                jsonList.Add(new JsonObject((long)(_mailSslTimeMSec ?? 0)));
            }

            writer = new JsonObject(jsonList);
        }

        public void Read(JsonObject reader)
        {
            // Validates against the ten-entry layout first so the version can be read safely. The
            // second check uses JsonSize, which depends on the Version just assigned, so the two
            // checks must stay in this order.
            reader.ValidateArray(JsonSizeV2);

            var jsonList = reader.ArrayObject;
            int i = 0;
            Version = (byte)jsonList[i++].IntegerObject;

            reader.ValidateArray(JsonSize);

            var addressString = jsonList[i++].StringObject;
            // A null or empty string yields a null address; any other string is decoded from hex
            // into address bytes.
            _address = addressString != null && 0 < addressString.Length ? new IPAddress(StringUtility.ConvertHexStringToByteArray(addressString)) : null;
            // Assigns through the Host setter, so the ConfigParameter.SetMember handling with its
            // limit of 255 applies here but not to the binary Read.
            Host = jsonList[i++].StringObject;
            _port = (UInt16)jsonList[i++].IntegerObject;

            _errorCode = (AvailableSmtpErrorCode)(byte)jsonList[i++].IntegerObject;
            _dnsTimeMSec = (int)jsonList[i++].IntegerObject;
            _connectTimeMSec = (int)jsonList[i++].IntegerObject;
            _mailAuthenticationTimeMSec = (int)jsonList[i++].IntegerObject;
            _mailSendTimeMSec = (int)jsonList[i++].IntegerObject;
            _mailBytes = (int)jsonList[i++].IntegerObject;
            byte version = Version;
            // Defaults for records from version 2 and earlier: greeting and HELO become 0, not
            // null, and SSL becomes null. Equals treats 0 and null alike, but ToString prints
            // mail_greet and mail_helo for a 0.
            _mailGreetingTimeMSec = 0;
            _mailHeloTimeMSec = 0;
            _mailSslTimeMSec = null;

            if (version > 2)
            {
                _mailGreetingTimeMSec = (int)jsonList[i++].IntegerObject;
                if (0 == _mailGreetingTimeMSec)
                {
                    _mailGreetingTimeMSec = null;
                }

                _mailHeloTimeMSec = (int)jsonList[i++].IntegerObject;
                if (0 == _mailHeloTimeMSec)
                {
                    _mailHeloTimeMSec = null;
                }

                _mailSslTimeMSec = (int)jsonList[i++].IntegerObject;
                if (0 == _mailSslTimeMSec)
                {
                    _mailSslTimeMSec = null;
                }
            }
        }

        /// <summary>
        /// Emits one CSV row in the same column order as GetCsvHeader. DNS time is always written
        /// and host falls back to "NA"; the other fields are left empty when zero or null.
        /// </summary>
        public void Write(TextFile writer)
        {
            writer.WriteNextField(HostAddress ?? "NA");

            writer.WriteNextField(_errorCode.ToString());

            writer.WriteNextField(DnsTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField((_connectTimeMSec != 0) ? ConnectTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField((_mailGreetingTimeMSec != null) ? MailGreetingTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField((_mailHeloTimeMSec != null) ? MailHeloTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField((_mailSslTimeMSec != null) ? MailSslTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField((_mailAuthenticationTimeMSec != 0) ? MailAuthenticationTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField((_mailSendTimeMSec != 0) ? MailSendTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
            // Mail size is written only when positive. This is the last of the ten fields, and it
            // is the only call that passes true.
            writer.WriteNextField((0 < _mailBytes) ? _mailBytes.ToString(CultureInfo.InvariantCulture) : string.Empty, true);
        }

        /// <summary>
        /// Builds the table opening and one header row of ten columns. GetMonitorContent emits
        /// cells in the same order, so the two must change together.
        /// </summary>
        public override String GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer
                .Table()
                .Tr()
                .Th("Host")
                .Th("Error<br/>Code")
                .Th("DNS<br/>Time (msec)")
                .Th("Connect<br/>Time (msec)")
                .Th("<nobr>Mail-Greeting</nobr><br/>Time (msec)")
                .Th("<nobr>Mail-Helo</nobr><br/>Time (msec)")
                .Th("<nobr>Mail-SSL</nobr><br/>Time (msec)")
                .Th("<nobr>Mail-Authentication</nobr><br/>Time (msec)")
                .Th("<nobr>Mail-Send</nobr><br/>Time (msec)")
                .Th("Mail<br/>Bytes")
                .TrEnd();

            return writer.ToString();
        }

        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // Produces one row of ten cells in header order. Null nullable timings are passed as
            // 0, and any null timing string is replaced by a non-breaking space so the cell keeps
            // its shape.
            writer
                .Tr()
                .Td(HtmlUtility.Nobr(HostAddress))
                .Td(HasError ? _errorCode.ToString() : "&nbsp;")
                .Td(BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_connectTimeMSec, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_mailGreetingTimeMSec ?? 0, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_mailHeloTimeMSec ?? 0, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_mailSslTimeMSec ?? 0, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_mailAuthenticationTimeMSec, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_mailSendTimeMSec, false) ?? "&nbsp;", "right")
                .Td((0 < _mailBytes) ? String.Format(CultureInfo.InvariantCulture, "{0:n0}", _mailBytes) : "&nbsp;", "right").TrEnd();

            return writer.ToString();
        }
        #endregion


        #region IEquatable
        public bool Equals(SmtpData other)
        {
            // Addresses are compared by their text form, and a null address compares as an empty
            // string. Nullable timings compare through GetValueOrDefault, so null and 0 count as
            // equal, matching the JSON round trip. ServerData and TransactionData do not take
            // part.
            return base.Equals(other) &&
                   string.Equals(_address != null ? _address.ToString() : string.Empty, other._address != null ? other._address.ToString() : string.Empty) &&
                   string.Equals(_host, other._host) &&
                   _port.Equals(other._port) &&
                   _errorCode.Equals(other._errorCode) &&
                   _dnsTimeMSec.Equals(other._dnsTimeMSec) &&
                   _connectTimeMSec.Equals(other._connectTimeMSec) &&
                   _mailGreetingTimeMSec.GetValueOrDefault().Equals(other._mailGreetingTimeMSec.GetValueOrDefault()) &&
                   _mailHeloTimeMSec.GetValueOrDefault().Equals(other._mailHeloTimeMSec.GetValueOrDefault()) &&
                   _mailSslTimeMSec.GetValueOrDefault().Equals(other._mailSslTimeMSec.GetValueOrDefault()) &&
                   _mailAuthenticationTimeMSec.Equals(other._mailAuthenticationTimeMSec) &&
                   _mailSendTimeMSec.Equals(other._mailSendTimeMSec) &&
                   _mailBytes.Equals(other._mailBytes);
        }
        #endregion


        #region IRandomize
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Default address choices; Randomize parses the chosen string with IPAddress.TryParse.
        /// </summary>
        static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey, "192.168.1.1", "203.0.113.56", "127.0.0.1");

        static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, RandomizeStringCase.Lower, 5, 12);

        static readonly RandomizeParameter RandomizePort = new RandomizeParameter(RandomizePortKey, 1024, 65535);

        static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 1000);
        static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 1000);

        /// <summary>
        /// None makes up four of the eight listed values. The remaining four cover the connect,
        /// HELO, send and SSL phases, so Randomize stops at different depths.
        /// </summary>
        static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, (long)AvailableSmtpErrorCode.None, (long)AvailableSmtpErrorCode.None, (long)AvailableSmtpErrorCode.None, (long)AvailableSmtpErrorCode.None, (long)AvailableSmtpErrorCode.SmtpConnectTimeout, (long)AvailableSmtpErrorCode.SmtpHeloError, (long)AvailableSmtpErrorCode.SmtpSendMessageError, (long)AvailableSmtpErrorCode.SmtpSslUpgradeError);

        static readonly RandomizeParameter RandomizeMailAuthenticationTimeMSec = new RandomizeParameter(RandomizeMailAuthenticationTimeMSecKey, 1, 1000);
        static readonly RandomizeParameter RandomizeMailBytes = new RandomizeParameter(RandomizeMailBytesKey, 1000, 20000);
        static readonly RandomizeParameter RandomizeMailGreetingTimeMSec = new RandomizeParameter(RandomizeMailGreetingTimeMSecKey, 1, 1000);
        static readonly RandomizeParameter RandomizeMailHeloTimeMSec = new RandomizeParameter(RandomizeMailHeloTimeMSecKey, 1, 1000);
        static readonly RandomizeParameter RandomizeMailSendTimeMSec = new RandomizeParameter(RandomizeMailSendTimeMSecKey, 1, 1000);
        /// <summary>
        /// Zero makes up three of the six listed SSL values.
        /// </summary>
        static readonly RandomizeParameter RandomizeMailSslTimeMSec = new RandomizeParameter(RandomizeMailSslTimeMSecKey, 0, 0, 0, 1000, 2000, 3000);

        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // Clear runs first so that every phase skipped after a simulated failure is left at 0
            // or null rather than holding a previous value.
            Clear();

            // Set
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // On a parse failure TryParse sets the out argument to null, leaving no address.
            System.Net.IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);
            // Goes through the Host setter so the same ConfigParameter.SetMember handling as other
            // host assignments applies.
            Host = String.Format(CultureInfo.InvariantCulture, "www.{0}.com", RandomizeUtility.RandomString(parameters, RandomizeHost));
            _port = RandomizeUtility.RandomByte(parameters, RandomizePort);
            _errorCode = (AvailableSmtpErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
            // Uses the randomized Version, not CurrentVersion, to decide whether the version 3
            // phases are generated.
            var version = Version;

            // Generates phases in protocol order and stops at the first phase whose failure
            // matches the random error code. For example, SmtpConnectTimeout yields DNS and
            // connect times, then HasConnectionFailure stops the cascade, leaving greeting, HELO
            // and SSL null and the remaining fields at 0.
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            if (!HasDnsFailure)
            {
                _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                if (!HasConnectionFailure)
                {
                    bool continueRandomize = false;
                    // Records from version 2 and earlier have no greeting, HELO or SSL timings, so
                    // generation moves straight on to authentication.
                    if (version > 2)
                    {
                        _mailGreetingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailGreetingTimeMSec);
                        if (!HasGreetingFailure)
                        {
                            _mailHeloTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailHeloTimeMSec);
                            if (!HasHeloFailure)
                            {
                                // The SSL parameter can produce 0 here, which the JSON Write and
                                // Read pair turns back into null.
                                _mailSslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailSslTimeMSec);
                                if (!HasSslFailure)
                                {
                                    continueRandomize = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        continueRandomize = true;
                    }

                    // Reached only when no earlier phase failed. Mail bytes are filled only when
                    // the send phase also succeeds.
                    if (continueRandomize)
                    {
                        _mailAuthenticationTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailAuthenticationTimeMSec);
                        if (!HasAuthenticationFailure)
                        {
                            _mailSendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailSendTimeMSec);
                            if (!HasSendFailure)
                            {
                                _mailBytes = RandomizeUtility.RandomInt(parameters, RandomizeMailBytes);
                            }
                        }
                    }
                }
            }
        }
        #endregion


        #region IClear
        /// <summary>
        /// Resets every serialized field to its empty value, with null for the three nullable
        /// timings. Version, ServerData and TransactionData are left unchanged.
        /// </summary>
        public void Clear()
        {
            _address = null;
            _host = null;
            _port = 0;

            _errorCode = AvailableSmtpErrorCode.None;

            _dnsTimeMSec = 0;
            _connectTimeMSec = 0;
            _mailAuthenticationTimeMSec = 0;
            _mailBytes = 0;
            _mailGreetingTimeMSec = null;
            _mailHeloTimeMSec = null;
            _mailSendTimeMSec = 0;
            _mailSslTimeMSec = null;
        }
        #endregion
    }
}

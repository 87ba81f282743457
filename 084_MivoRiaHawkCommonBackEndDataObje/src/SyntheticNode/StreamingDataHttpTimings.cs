/*
 * Holds one HTTP request's browser-reported timing breakdown (blocked, DNS, connect, SSL, send,
 * wait, receive) plus content size and optional redirect time. The object can be written and read
 * as a versioned binary record, a positional JSON array or a sparse JSON dictionary. Version 2
 * appends content bytes and redirect time to the binary and array forms, and every reader and
 * Randomize branches on Version before touching those two fields. Derived properties combine the
 * raw millisecond fields through BaseWaterfallMetric and the normalizing extension. The same
 * fields also drive ToString, the HTML monitor row and equality.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class StreamingDataHttpTimings : BaseVersionedData,
        ICloneable,
        IEquatable<StreamingDataHttpTimings>,
        IJsonReaderWriter,
        IRandomize
    {
        /// <summary>
        /// Version 2 adds content bytes and redirect time to the binary and array layouts; `new`
        /// hides the base class constant of the same name.
        /// </summary>
        public new const byte CurrentVersionValue = 2;

        public new const string ClassName = "StreamingDataHttpTimings";

        public new const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Key under which callers can override the blocked-time range passed to Randomize; the key
        /// string is used exactly as written here.
        /// </summary>
        public const string RandomizeBlockedTimeMSecKey = ClassName + ".ErrorMessage";

        public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";

        public const string RandomizeContentBytesKey = ClassName + ".ContentBytes";

        public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";

        public const string RandomizeHasRedirectTimeKey = ClassName + ".HasRedirectTime";

        public const string RandomizeReceiveTimeMSecKey = ClassName + ".ReceiveTimeMSec";

        public const string RandomizeRedirectTimeMSecKey = ClassName + ".RedirectTimeMSec";

        public const string RandomizeSendTimeMSecKey = ClassName + ".SendTimeMSec";

        public const string RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";

        public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";

        /// <summary>
        /// Default parameters used by Randomize when the caller's dictionary gives no override for
        /// the matching key; each pairs a key with the values passed to RandomizeParameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            CurrentVersionValue);


        private static readonly RandomizeParameter RandomizeBlockedTimeMSec =
            new RandomizeParameter(RandomizeBlockedTimeMSecKey, 1, 100);

        private static readonly RandomizeParameter RandomizeConnectTimeMSec =
            new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 3000);

        private static readonly RandomizeParameter RandomizeContentBytes =
            new RandomizeParameter(RandomizeContentBytesKey, 10000, 1000000);

        private static readonly RandomizeParameter RandomizeDnsTimeMSec =
            new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 1000);

        /// <summary>
        /// Decides in Randomize whether a version-2 object gets a redirect time at all; when it is
        /// false RedirectTimeMSec stays null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasRedirectTime =
            new RandomizeParameter(RandomizeHasRedirectTimeKey, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeReceiveTimeMSec =
            new RandomizeParameter(RandomizeReceiveTimeMSecKey, 3000, 10000);

        private static readonly RandomizeParameter RandomizeRedirectTimeMSec =
            new RandomizeParameter(RandomizeRedirectTimeMSecKey, 3000, 10000);

        private static readonly RandomizeParameter RandomizeSendTimeMSec =
            new RandomizeParameter(RandomizeSendTimeMSecKey, 0, 10);

        private static readonly RandomizeParameter RandomizeSslTimeMSec =
            new RandomizeParameter(RandomizeSslTimeMSecKey, 0, 1000);

        private static readonly RandomizeParameter RandomizeWaitTimeMSec =
            new RandomizeParameter(RandomizeWaitTimeMSecKey, 1, 1000);

        /// <summary>
        /// Element count of a version-1 JSON array: the version followed by the seven timing
        /// fields; ReadArray validates against this before indexing.
        /// </summary>
        private const int JsonSizeV1 = 8;

        private const int JsonSizeV2 = 9;

        /// <summary>
        /// Internal key name exposed for other types; it is not used inside this class.
        /// </summary>
        internal const string JsonKeyHttpTimings = "httpTimings";

        /// <summary>
        /// Sub-keys of the dictionary form; WriteDictionary writes a key only when its field is
        /// non-zero or non-null.
        /// </summary>
        private const string JsonSubKeyBlockedTime = "blocked";

        private const string JsonSubKeyConnectTime = "connect";

        private const string JsonSubKeyContentBytes = "contentBytes";

        private const string JsonSubKeyDnsTime = "dns";

        private const string JsonSubKeyRedirectTime = "redirect";

        private const string JsonSubKeySendTime = "send";

        private const string JsonSubKeySslTime = "ssl";

        private const string JsonSubKeyReceiveTime = "receive";

        private const string JsonSubKeyWaitTime = "wait";

        private int _connectTimeMSec;

        private int _dnsTimeMSec;

        private int _receiveTimeMSec;

        private int _waitTimeMSec;

        /// <summary>
        /// Null means no SSL time; binary keeps null distinct, but the array form and Randomize
        /// turn a zero into null.
        /// </summary>
        private int? _sslTimeMSec;

        private int _blockedTimeMSec;

        private int _sendTimeMSec;

        /// <summary>
        /// Kept positive by the ContentBytes setter; zero means no value and is skipped by
        /// ToString, the dictionary writer and the monitor row.
        /// </summary>
        private int _contentBytes;

        /// <summary>
        /// Null means no redirect; the property setter keeps any stored value non-negative.
        /// </summary>
        private int? _redirectTimeMSec;

        /// <summary>
        ///     Time spent by the browser doing things internal to the browser.  This was calculated by the browser and it is
        ///     possible for it to contain a negative value.  If the value is negative then we do not add it to the
        ///     total receive time.
        /// </summary>
        [DataMember]
        public int BlockedTimeMSec
        {
            get { return _blockedTimeMSec; }
            set { _blockedTimeMSec = value; }
        }

        /// <summary>
        /// Normalized variants run the raw value through GetNormalizedMSec; the raw property keeps
        /// what the browser reported, including negatives.
        /// </summary>
        public int BlockedTimeMSecNormalized => _blockedTimeMSec.GetNormalizedMSec();

        /// <summary>
        ///     Connect Time also includes SSL time if applicable.  This was calculated by the browser and it is possible for it
        ///     to contain a
        ///     negative value.  If the value is negative then we do not add it to the total receive time.
        /// </summary>
        [DataMember]
        public int ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set { _connectTimeMSec = value; }
        }

        public int ConnectTimeMSecNormalized => _connectTimeMSec.GetNormalizedMSec();

        [DataMember]
        public int ContentBytes
        {
            get { return _contentBytes; }

            // Any value of zero or less is stored as 0, so for example -1 becomes 0 while 5000 is
            // kept.
            set { _contentBytes = 0 < value && value <= int.MaxValue ? value : 0; }
        }

        /// <summary>
        ///     Time spent in making the DNS request.  This was calculated by the browser and it is possible for it to contain a
        ///     negative value.  If the value is negative then we do not add it to the total receive time.
        /// </summary>
        [DataMember]
        public int DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }

        public int DnsTimeMSecNormalized => _dnsTimeMSec.GetNormalizedMSec();

        /// <summary>
        /// Sums connect, SSL (null counted as 0), send and wait through GetDenormalizedSumMSec;
        /// DNS, blocked and receive time are left out.
        /// </summary>
        public int FirstByteTimeExcludingDnsMSec => BaseWaterfallMetric.GetDenormalizedSumMSec(_connectTimeMSec, _sslTimeMSec ?? 0, _sendTimeMSec, _waitTimeMSec);

        public int FirstByteTimeExcludingDnsMSecNormalized => FirstByteTimeExcludingDnsMSec.GetNormalizedMSec();

        /// <summary>
        ///     Time, in msec, to receive the html response.  This was calculated by the browser and it is possible for it to
        ///     contain a
        ///     negative value.  If the value is negative then we do not add it to the total receive time.
        /// </summary>
        [DataMember]
        public int ReceiveTimeMSec
        {
            get { return _receiveTimeMSec; }
            set { _receiveTimeMSec = value; }
        }

        public int ReceiveTimeMSecNormalized => _receiveTimeMSec.GetNormalizedMSec();

        [DataMember]
        public int? RedirectTimeMSec
        {
            get { return _redirectTimeMSec; }
            // Null or negative input is stored as null, so -5 becomes "no redirect" while 0 is
            // kept as a real redirect time.
            set { _redirectTimeMSec = value != null && 0 <= value.Value && value.Value <= int.MaxValue ? value : (int?)null; }
        }

        /// <summary>
        /// A missing redirect or SSL time normalizes to 0 rather than null, so callers always get
        /// an int.
        /// </summary>
        public int RedirectTimeMSecNormalized => _redirectTimeMSec?.GetNormalizedMSec() ?? 0;

        /// <summary>
        ///     Time spent sending the request.  This was calculated by the browser and it is possible for it to contain a
        ///     negative value.  If the value is negative then we do not add it to the total send time.
        /// </summary>
        [DataMember]
        public int SendTimeMSec
        {
            get { return _sendTimeMSec; }
            set { _sendTimeMSec = value; }
        }

        public int SendTimeMSecNormalized => _sendTimeMSec.GetNormalizedMSec();

        /// <summary>
        ///     Total server response time in msec.  This includes server processing time plus connect and SSL time.  This is the
        ///     time since the first byte was sent to the server until the first byte has been received back from the server.
        /// </summary>
        public int ServerResponseTimeMSec => BaseWaterfallMetric.GetDenormalizedSumMSec(
               _connectTimeMSec, _sslTimeMSec ?? 0,
               _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec);

        /// <summary>
        /// Normalizes the five-part sum of connect, SSL, send, wait and receive rather than
        /// normalizing each part.
        /// </summary>
        public int ServerResponseTimeMSecNormalized => ServerResponseTimeMSec.GetNormalizedMSec();

        /// <summary>
        ///     Time spent connecting to the SSL server.  This was calculated by the browser and it is possible for it
        ///     to contain a negative value.  If the value is negative then we do not add it to the total receive time.
        /// </summary>
        [DataMember]
        public int? SslTimeMSec
        {
            get { return _sslTimeMSec; }
            set { _sslTimeMSec = value; }
        }

        public int SslTimeMSecNormalized => _sslTimeMSec?.GetNormalizedMSec() ?? 0;

        /// <summary>
        ///     Time spent by the browser waiting for the first byte of the response.  This was calculated by the browser
        ///     and it is possible for it to contain a negative value.  If the value is negative then we do not add
        ///     it to the total receive time.
        /// </summary>
        [DataMember]
        public int WaitTimeMSec
        {
            get { return _waitTimeMSec; }
            set { _waitTimeMSec = value; }
        }

        public int WaitTimeMSecNormalized => _waitTimeMSec.GetNormalizedMSec();

        /// <summary>
        /// Wait plus receive only, combined with the same helper as the other sums.
        /// </summary>
        public int WaitReceiveTimeMSec => BaseWaterfallMetric.GetDenormalizedSumMSec(_waitTimeMSec, _receiveTimeMSec);

        public int WaitReceiveTimeMSecNormalized => WaitReceiveTimeMSec.GetNormalizedMSec();

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Return the count of array elements for this object.
        /// </summary>
        public virtual int JsonSize => JsonSizeV1;

        public StreamingDataHttpTimings()
        {
        }

        /// <summary>
        /// Copies every field, and base(copyFrom) carries the base class state such as the version;
        /// Clone relies on this constructor.
        /// </summary>
        public StreamingDataHttpTimings(StreamingDataHttpTimings copyFrom)
            : base(copyFrom)
        {
            _blockedTimeMSec = copyFrom._blockedTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _receiveTimeMSec = copyFrom._receiveTimeMSec;
            _sendTimeMSec = copyFrom._sendTimeMSec;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _contentBytes = copyFrom._contentBytes;
            _redirectTimeMSec = copyFrom._redirectTimeMSec;
        }

        /// <summary>
        /// Picks the randomize parameters for the requested version by handing this class's current
        /// version and version key to RandomizeUtility.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Builds a comma-separated summary that lists only non-zero fields in a fixed order, e.g.
        /// connect 20 and wait 15 with all else zero give "conn=..., wait=..."; redirect is listed
        /// whenever it is non-null, even at 0.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (_blockedTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "block={0}", _blockedTimeMSec.GetTimingString(true));
            }

            if (_dnsTimeMSec != 0)
            {
                // The separator is added only once something is already in the builder, so the
                // first field present never gets a leading comma.
                if (0 < sb.Length)
                    sb.Append(", ");

                sb.AppendFormat(CultureInfo.InvariantCulture, "dns={0}", _dnsTimeMSec.GetTimingString(true));
            }

            if (_connectTimeMSec != 0)
            {
                if (0 < sb.Length)
                    sb.Append(", ");

                sb.AppendFormat(CultureInfo.InvariantCulture, "conn={0}", _connectTimeMSec.GetTimingString(true));
            }

            if (_sslTimeMSec != null && _sslTimeMSec != 0)
            {
                if (0 < sb.Length)
                    sb.Append(", ");

                sb.AppendFormat(CultureInfo.InvariantCulture, "ssl={0}", _sslTimeMSec.Value.GetTimingString(true));
            }

            if (_sendTimeMSec != 0)
            {
                if (0 < sb.Length)
                    sb.Append(", ");

                sb.AppendFormat(CultureInfo.InvariantCulture, "send={0}", _sendTimeMSec.GetTimingString(true));
            }

            if (_waitTimeMSec != 0)
            {
                if (0 < sb.Length)
                    sb.Append(", ");

                sb.AppendFormat(CultureInfo.InvariantCulture, "wait={0}", _waitTimeMSec.GetTimingString(true));
            }

            if (_receiveTimeMSec != 0)
            {
                if (0 < sb.Length)
                    sb.Append(", ");

                sb.AppendFormat(CultureInfo.InvariantCulture, "recv={0}", _receiveTimeMSec.GetTimingString(true));
            }

            if (_contentBytes != 0)
            {
                if (0 < sb.Length)
                    sb.Append(", ");

                sb.AppendFormat(CultureInfo.InvariantCulture, "cnt_bytes={0}", _contentBytes);
            }

            if (_redirectTimeMSec != null)
            {
                if (0 < sb.Length)
                    sb.Append(", ");

                sb.AppendFormat(CultureInfo.InvariantCulture, "redirect={0}", _redirectTimeMSec.Value.GetTimingString(true));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns a new instance built by the copy constructor.
        /// </summary>
        public object Clone()
        {
            return new StreamingDataHttpTimings(this);
        }


        /// <summary>
        /// Field order here must match Read exactly; the version-2 fields are appended after the
        /// version-1 fields and written only when the version is above 1, so a version-1 record
        /// ends before them.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // Version is taken from the base class; the base record is written first so a reader
            // meets the base data before these fields.
            byte version = Version;
            writer.Write(_blockedTimeMSec);
            writer.Write(_dnsTimeMSec);
            writer.Write(_connectTimeMSec);
            // Written with WriteNullable so a null SSL time stays distinct from 0 in the binary
            // form.
            writer.WriteNullable(_sslTimeMSec);
            writer.Write(_sendTimeMSec);
            writer.Write(_waitTimeMSec);
            writer.Write(_receiveTimeMSec);
            if (1 < version)
            {
                writer.Write(_contentBytes);
                writer.WriteNullable(_redirectTimeMSec);
            }

            // Closes the record; Read consumes the matching marker with ReadEndOfRecord.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Mirrors Write field for field; the version branch uses Version as it stands after
        /// base.Read.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;
            _blockedTimeMSec = reader.ReadInt32();
            _dnsTimeMSec = reader.ReadInt32();
            _connectTimeMSec = reader.ReadInt32();
            reader.ReadNullable(out _sslTimeMSec);
            _sendTimeMSec = reader.ReadInt32();
            _waitTimeMSec = reader.ReadInt32();
            _receiveTimeMSec = reader.ReadInt32();

            // Reset before the version check so a version-1 record never leaves values from an
            // earlier use of this object in the two version-2 fields.
            _contentBytes = 0;
            _redirectTimeMSec = null;
            if (1 < version)
            {
                _contentBytes = reader.ReadInt32();
                reader.ReadNullable(out _redirectTimeMSec);
            }

            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Emits a positional array: version at index 0, then blocked, dns, connect, ssl, send,
        /// wait and receive, giving 8 elements for version 1 and 10 for version 2.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            IList<JsonObject> array = new List<JsonObject>(JsonSize);

            byte version = Version;
            array.Add(new JsonObject((long)version));
            array.Add(new JsonObject((long)_blockedTimeMSec));
            array.Add(new JsonObject((long)_dnsTimeMSec));
            array.Add(new JsonObject((long)_connectTimeMSec));
            // A null SSL time is written as 0; ReadArray turns 0 back into null, so both
            // round-trip to null.
            array.Add(new JsonObject((long)(_sslTimeMSec ?? 0)));
            array.Add(new JsonObject((long)_sendTimeMSec));
            array.Add(new JsonObject((long)_waitTimeMSec));
            array.Add(new JsonObject((long)_receiveTimeMSec));

            if (1 < version)
            {
                array.Add(new JsonObject((long)_contentBytes));
                // The redirect slot is always present in version 2; JSON null keeps the array
                // length fixed when there is no redirect.
                if (_redirectTimeMSec != null)
                    array.Add(new JsonObject((long)_redirectTimeMSec.Value));
                else
                    array.Add(JsonObject.Null);
            }

            writer = new JsonObject(array);
        }

        /// <summary>
        /// Picks the reader by shape: a dictionary goes to ReadDictionary, anything else is treated
        /// as the positional array.
        /// </summary>
        public void Read(JsonObject reader)
        {
            if (!reader.IsDictionary)
                ReadArray(reader);
            else
                ReadDictionary(reader);
        }

        public void ReadArray(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> array = reader.ArrayObject;
            int index = 0;

            // The version is read first because it decides whether the two trailing version-2
            // elements exist.
            Version = (byte)array[index++].IntegerObject;
            reader.ValidateArray(JsonSize);

            byte version = Version;
            _blockedTimeMSec = (int)array[index++].IntegerObject;
            _dnsTimeMSec = (int)array[index++].IntegerObject;
            _connectTimeMSec = (int)array[index++].IntegerObject;
            _sslTimeMSec = (int)array[index++].IntegerObject;
            // A zero SSL time is stored as null, matching how Write writes a null SSL time.
            if (0 == _sslTimeMSec)
                _sslTimeMSec = null;

            _sendTimeMSec = (int)array[index++].IntegerObject;
            _waitTimeMSec = (int)array[index++].IntegerObject;
            _receiveTimeMSec = (int)array[index++].IntegerObject;

            // Cleared before the version check so a version-1 array leaves content bytes at 0 and
            // no redirect.
            _contentBytes = 0;
            _redirectTimeMSec = null;
            if (1 < version)
            {
                // Goes through the property setter, so a zero or negative count becomes 0.
                ContentBytes = (int)array[index++].IntegerObject;
                JsonObject redirect = array[index++];
                // Only an integer sets the redirect time; a JSON null leaves it null, and the
                // setter turns a negative number into null.
                if(redirect.IsInteger)
                    RedirectTimeMSec = (int)redirect.IntegerObject;
            }
        }

        /// <summary>
        /// Writes a sparse object with no version entry: zero or null fields are omitted, so an
        /// all-zero object becomes an empty dictionary.
        /// </summary>
        public void WriteDictionary(out JsonObject writer)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(17);
            // The JsonObject wraps the dictionary before it is filled; the entries added below end
            // up in the returned writer.
            writer = new JsonObject(dictionary);

            if (_blockedTimeMSec != 0)
                dictionary[JsonSubKeyBlockedTime] = new JsonObject((long)(_blockedTimeMSec));

            if (_dnsTimeMSec != 0)
                dictionary[JsonSubKeyDnsTime] = new JsonObject((long)(_dnsTimeMSec));

            if (_connectTimeMSec != 0)
                dictionary[JsonSubKeyConnectTime] = new JsonObject((long)(_connectTimeMSec));

            if (_sslTimeMSec != null && _sslTimeMSec != 0)
                dictionary[JsonSubKeySslTime] = new JsonObject((long)_sslTimeMSec.Value);

            if (_sendTimeMSec != 0)
                dictionary[JsonSubKeySendTime] = new JsonObject((long)(_sendTimeMSec));

            if (_waitTimeMSec != 0)
                dictionary[JsonSubKeyWaitTime] = new JsonObject((long)(_waitTimeMSec));

            if (_receiveTimeMSec != 0)
                dictionary[JsonSubKeyReceiveTime] = new JsonObject((long)(_receiveTimeMSec));

            if (_contentBytes != 0)
                dictionary[JsonSubKeyContentBytes] = new JsonObject((long)(_contentBytes));

            if (_redirectTimeMSec != null)
                dictionary[JsonSubKeyRedirectTime] = new JsonObject((long)(_redirectTimeMSec.Value));
        }

        /// <summary>
        /// Clear runs first so that any key missing from the dictionary leaves its field at 0 or
        /// null, the same defaults WriteDictionary omits.
        /// </summary>
        public void ReadDictionary(JsonObject reader)
        {
            Clear();
            reader.ValidateDictionary();

            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (dictionary.TryGetValue(JsonSubKeyBlockedTime, out JsonObject json))
                _blockedTimeMSec = (int)json.IntegerObject;

            if (dictionary.TryGetValue(JsonSubKeyDnsTime, out json))
                _dnsTimeMSec = (int)json.IntegerObject;

            if (dictionary.TryGetValue(JsonSubKeyConnectTime, out json))
                _connectTimeMSec = (int)json.IntegerObject;

            // Unlike the array reader, a zero here is kept as 0 rather than turned into null.
            if (dictionary.TryGetValue(JsonSubKeySslTime, out json))
                _sslTimeMSec = (int)json.IntegerObject;

            if (dictionary.TryGetValue(JsonSubKeySendTime, out json))
                _sendTimeMSec = (int)json.IntegerObject;

            if (dictionary.TryGetValue(JsonSubKeyWaitTime, out json))
                _waitTimeMSec = (int)json.IntegerObject;

            if (dictionary.TryGetValue(JsonSubKeyReceiveTime, out json))
                _receiveTimeMSec = (int)json.IntegerObject;

            // Content bytes and redirect time pass through their property setters, so zero or
            // negative values become 0 and null respectively.
            if (dictionary.TryGetValue(JsonSubKeyContentBytes, out json))
                ContentBytes = (int)json.IntegerObject;

            if (dictionary.TryGetValue(JsonSubKeyRedirectTime, out json))
                RedirectTimeMSec = (int)json.IntegerObject;
        }

        /// <summary>
        /// Header columns are in the same order as the cells from GetMonitorContent; change both
        /// together.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter sb = new HtmlWriter();
            sb
                .Table()
                .Tr()
                .Th("Blocked<br/>Time (msec)")
                .Th("DNS<br/>Time (msec)")
                .Th("Connect<br/>Time (msec)")
                .Th("SSL<br/>Time (msec)")
                .Th("Send<br/>Time (msec)")
                .Th("Wait<br/>Time (msec)")
                .Th("Receive<br/>Time (msec)")
                .Th("Content<br/>Bytes")
                .Th("Redirect<br/>Time (msec)")
                .TrEnd();

            return sb.ToString();
        }

        /// <summary>
        /// Builds one table row; a null from GetTimingString is shown as a non-breaking space so
        /// every cell keeps its place.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter sb = new HtmlWriter();
            sb
                .Tr()
                .Td(_blockedTimeMSec.GetTimingString(false, false) ?? "&nbsp;", "right")
                .Td(_dnsTimeMSec.GetTimingString(false, false) ?? "&nbsp;", "right")
                .Td(_connectTimeMSec.GetTimingString(false, false) ?? "&nbsp;", "right")
                .Td((_sslTimeMSec ?? 0).GetTimingString(false, false) ?? "&nbsp;", "right")
                .Td(_sendTimeMSec.GetTimingString(false, false) ?? "&nbsp;", "right")
                .Td(_waitTimeMSec.GetTimingString(false, false) ?? "&nbsp;", "right")
                .Td(_receiveTimeMSec.GetTimingString(false, false) ?? "&nbsp;", "right")
                .Td(0 < _contentBytes ? _contentBytes.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_redirectTimeMSec != null ? _redirectTimeMSec.Value.GetTimingString(false, false) : "&nbsp;", "right")
                .TrEnd();

            return sb.ToString();
        }

        /// <summary>
        /// Compares the base state and then every field; the nullable SSL and redirect times go
        /// through ObjectUtility.Equals so null only matches null.
        /// </summary>
        public bool Equals(StreamingDataHttpTimings other)
        {
            bool equals = 
                base.Equals(other) &&
                _blockedTimeMSec.Equals(other._blockedTimeMSec) && _dnsTimeMSec.Equals(other._dnsTimeMSec) &&
                _connectTimeMSec.Equals(other._connectTimeMSec) &&
                ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec) &&
                _sendTimeMSec.Equals(other._sendTimeMSec) && _waitTimeMSec.Equals(other._waitTimeMSec) &&
                _receiveTimeMSec.Equals(other._receiveTimeMSec) &&
                _contentBytes.Equals(other._contentBytes) &&
                ObjectUtility.Equals(_redirectTimeMSec, other._redirectTimeMSec);

            return equals;
        }

        /// <summary>
        /// Clear runs first so a version-1 result leaves content bytes at 0 and redirect time at
        /// null; the version is drawn before the fields because it gates the version-2 branch.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            Version = parameters.RandomByte(RandomizeVersion);

            byte version = Version;
            _blockedTimeMSec = parameters.RandomInt(RandomizeBlockedTimeMSec);
            _dnsTimeMSec = parameters.RandomInt(RandomizeDnsTimeMSec);
            _connectTimeMSec = parameters.RandomInt(RandomizeConnectTimeMSec);
            _sslTimeMSec = parameters.RandomInt(RandomizeSslTimeMSec);
            // A randomized zero SSL time is stored as null, the same rule ReadArray applies.
            if (0 == _sslTimeMSec)
                _sslTimeMSec = null;

            _sendTimeMSec = parameters.RandomInt(RandomizeSendTimeMSec);
            _waitTimeMSec = parameters.RandomInt(RandomizeWaitTimeMSec);
            _receiveTimeMSec = parameters.RandomInt(RandomizeReceiveTimeMSec);

            if (1 < version)
            {
                // Goes through the setter, so a drawn value of zero or less is stored as 0.
                ContentBytes = parameters.RandomInt(RandomizeContentBytes);                

                // The redirect time is drawn only when this flag comes out true; otherwise it
                // stays null from Clear.
                bool hasRedirectTime = parameters.RandomBoolean(RandomizeHasRedirectTime);
                if (hasRedirectTime)
                    RedirectTimeMSec = parameters.RandomInt(RandomizeRedirectTimeMSec);
            }
        }

        /// <summary>
        /// Resets every field of this class to its empty value, 0 or null; base class state such as
        /// the version is left as it is.
        /// </summary>
        public void Clear()
        {
            _blockedTimeMSec = 0;
            _dnsTimeMSec = 0;
            _connectTimeMSec = 0;
            _contentBytes = 0;
            _redirectTimeMSec = null;
            _sslTimeMSec = null;
            _sendTimeMSec = 0;
            _waitTimeMSec = 0;
            _receiveTimeMSec = 0;
        }
    }
}

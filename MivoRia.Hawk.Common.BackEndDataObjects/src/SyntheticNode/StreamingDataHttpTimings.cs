using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
    /// <summary>
    /// Versioned HTTP sampler's streaming message element 'httpTimings'.
    /// </summary>
    [Serializable]
    [DataContract]
    public class StreamingDataHttpTimings : BaseVersionedData, ICloneable, IEquatable<StreamingDataHttpTimings>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        /// <summary>
        /// The current version
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// The Class Name.
        /// </summary>
        // ReSharper disable InconsistentNaming
        public const string ClassName = "StreamingDataHttpTimings";

        // ReSharper restore InconsistentNaming

        /// <summary>
        /// The randomize version key.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// The randomize blocked time in msec key
        /// </summary>
        public const string RandomizeBlockedTimeMSecKey = ClassName + ".ErrorMessage";

        /// <summary>
        /// The randomize connect time msec key
        /// </summary>
        public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";

        /// <summary>
        /// The randomize content bytes key
        /// </summary>
        public const string RandomizeContentBytesKey = ClassName + ".ContentBytes";

        /// <summary>
        /// The randomize DNS time msec key
        /// </summary>
        public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";

        /// <summary>
        /// The randomize has redirect time key
        /// </summary>
        public const string RandomizeHasRedirectTimeKey = ClassName + ".HasRedirectTime";

        /// <summary>
        /// The randomize receive time msec key.
        /// </summary>
        public const string RandomizeReceiveTimeMSecKey = ClassName + ".ReceiveTimeMSec";

        /// <summary>
        /// The randomize redirect time msec key.
        /// </summary>
        public const string RandomizeRedirectTimeMSecKey = ClassName + ".RedirectTimeMSec";

        /// <summary>
        /// The randomize send time msec key.
        /// </summary>
        public const string RandomizeSendTimeMSecKey = ClassName + ".SendTimeMSec";

        /// <summary>
        /// The randomize ssl time msec key.
        /// </summary>
        public const string RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";

        /// <summary>
        /// The randomize wait time msec key
        /// </summary>
        public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";

        /// <summary>
        /// The randomize version information.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Randomize parameter for blocked time in msec.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBlockedTimeMSec = new RandomizeParameter(RandomizeBlockedTimeMSecKey, 1, 100);

        /// <summary>
        /// Randomize parameter for connect time in msec.
        /// </summary>
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 3000);

        /// <summary>
        /// Randomize parameter for content bytes.
        /// </summary>
        private static readonly RandomizeParameter RandomizeContentBytes = new RandomizeParameter(RandomizeContentBytesKey, 10000, 1000000);

        /// <summary>
        /// Randomize parameter for DNS time in msec.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 1000);

        /// <summary>
        /// Randomize parameter for has redirect time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasRedirectTime = new RandomizeParameter(RandomizeHasRedirectTimeKey, 0, 0, 1);

        /// <summary>
        /// The randomize receive time key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new RandomizeParameter(RandomizeReceiveTimeMSecKey, 3000, 10000);

        /// <summary>
        /// Randomize parameter for redirect time in msec.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRedirectTimeMSec = new RandomizeParameter(RandomizeRedirectTimeMSecKey, 3000, 10000);

        /// <summary>
        /// Randomize parameter for send time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter(RandomizeSendTimeMSecKey, 0, 10);

        /// <summary>
        /// Randomize parameter for ssl time in msec.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 0, 1000);

        /// <summary>
        /// Randomize parameter for wait time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 1, 1000);

        /// <summary>
        /// Json element size in version 1.
        /// </summary>
        private const int JsonSizeV1 = 8;

        /// <summary>
        /// Json size element size in version 2.
        /// </summary>
        private const int JsonSizeV2 = 9;

        /// <summary>
        /// The JSON key HTTP timings.
        /// </summary>
        internal const string JsonKeyHttpTimings = "httpTimings";

        /// <summary>
        /// The JSON sub key blocked time.
        /// </summary>
        private const string JsonSubKeyBlockedTime = "blocked";

        /// <summary>
        /// The JSON sub key connect time.
        /// </summary>
        private const string JsonSubKeyConnectTime = "connect";

        /// <summary>
        /// The JSON key content bytes.
        /// </summary>
        private const string JsonSubKeyContentBytes = "contentBytes";

        /// <summary>
        /// The JSON sub key DNS time.
        /// </summary>
        private const string JsonSubKeyDnsTime = "dns";

        /// <summary>
        /// The JSON sub key redirect time.
        /// </summary>
        private const string JsonSubKeyRedirectTime = "redirect";

        /// <summary>
        /// The JSON sub key send time.
        /// </summary>
        private const string JsonSubKeySendTime = "send";

        /// <summary>
        /// The JSON sub key SSL time.
        /// </summary>
        private const string JsonSubKeySslTime = "ssl";

        /// <summary>
        /// The JSON sub key receive time.
        /// </summary>
        private const string JsonSubKeyReceiveTime = "receive";

        /// <summary>
        /// The JSON sub key wait time.
        /// </summary>
        private const string JsonSubKeyWaitTime = "wait";

        //
        //
        // Persistent data elements
        //
        //

        /// <summary>
        /// Connect time in msec.
        /// </summary>
        private int _connectTimeMSec;

        /// <summary>
        /// DNS time in msec.
        /// </summary>
        private int _dnsTimeMSec;

        /// <summary>
        /// Time to receive response in msec.
        /// </summary>
        private int _receiveTimeMSec;

        /// <summary>
        /// Wait time to respond in msec.
        /// </summary>
        private int _waitTimeMSec;

        /// <summary>
        /// SSL time in msec.
        /// </summary>
        private int? _sslTimeMSec;

        /// <summary>
        /// Blocked time in msec.
        /// </summary>
        private int _blockedTimeMSec;

        /// <summary>
        /// Send time in msec.
        /// </summary>
        private int _sendTimeMSec;

        /// <summary>
        /// Content bytes.
        /// </summary>
        private int _contentBytes;

        /// <summary>
        /// Redirect time in msec.
        /// </summary>
        private int? _redirectTimeMSec;

        /// <summary>
        /// The current version.
        /// </summary>
        /// <value>
        /// The current version.
        /// </value>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// Json size for the current version.
        /// </summary>
        /// <returns>
        /// Number of elements in the json object.
        /// </returns>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            // This always reports the version 1 size, whatever the instance version; ReadArray
            // checks against this value after reading the version.
            get
            {
                return JsonSizeV1;
            }
        }

        //
        //
        // Public operations
        //
        //

        /// <summary>
        /// Constructor.
        /// </summary>
        public StreamingDataHttpTimings()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom">
        /// The object to copy from.
        /// </param>
        public StreamingDataHttpTimings(StreamingDataHttpTimings copyFrom) :
            base(copyFrom)
        {
            // All fields are value types or nullable value types, so copying them gives an
            // independent copy.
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
        /// Get the version specific parameters.
        /// </summary>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <param name="parameters">
        /// The base parameters.
        /// </param>
        /// <returns>
        /// The parameters.
        /// </returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The version key and the current version are passed along, so the shared utility can
            // produce the parameters for a given record version.
            IDictionary<string, RandomizeParameter> v = RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
            return v;
        }

        /// <summary>
        /// To string.
        /// </summary>
        /// <returns>
        /// This object as a string.
        /// </returns>
        public override string ToString()
        {
            StringBuilder v = new StringBuilder();

            // Only non-zero parts are listed, each separated by ", ". A fully empty record
            // therefore gives an empty string.
            if (_blockedTimeMSec != 0)
            {
                v.AppendFormat(CultureInfo.InvariantCulture, "block={0}", BaseWaterfallMetric.GetTimingString(_blockedTimeMSec, true));
            }

            if (_dnsTimeMSec != 0)
            {
                if (0 < v.Length)
                {
                    v.Append(", ");
                }

                v.AppendFormat(CultureInfo.InvariantCulture, "dns={0}", BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, true));
            }

            if (_connectTimeMSec != 0)
            {
                if (0 < v.Length)
                {
                    v.Append(", ");
                }

                v.AppendFormat(CultureInfo.InvariantCulture, "conn={0}", BaseWaterfallMetric.GetTimingString(_connectTimeMSec, true));
            }

            // A null SSL time and an SSL time of 0 are both skipped.
            if (_sslTimeMSec.GetValueOrDefault() != 0)
            {
                if (0 < v.Length)
                {
                    v.Append(", ");
                }

                v.AppendFormat(CultureInfo.InvariantCulture, "ssl={0}", BaseWaterfallMetric.GetTimingString(_sslTimeMSec.Value, true));
            }

            if (_sendTimeMSec != 0)
            {
                if (0 < v.Length)
                {
                    v.Append(", ");
                }

                v.AppendFormat(CultureInfo.InvariantCulture, "send={0}", BaseWaterfallMetric.GetTimingString(_sendTimeMSec, true));
            }

            if (_waitTimeMSec != 0)
            {
                if (0 < v.Length)
                {
                    v.Append(", ");
                }

                v.AppendFormat(CultureInfo.InvariantCulture, "wait={0}", BaseWaterfallMetric.GetTimingString(_waitTimeMSec, true));
            }

            if (_receiveTimeMSec != 0)
            {
                if (0 < v.Length)
                {
                    v.Append(", ");
                }

                v.AppendFormat(CultureInfo.InvariantCulture, "recv={0}", BaseWaterfallMetric.GetTimingString(_receiveTimeMSec, true));
            }

            if (_contentBytes != 0)
            {
                if (0 < v.Length)
                {
                    v.Append(", ");
                }

                v.AppendFormat(CultureInfo.InvariantCulture, "cnt_bytes={0}", _contentBytes);
            }

            // The redirect time is shown whenever it is present, including 0.
            if (_redirectTimeMSec != null)
            {
                if (0 < v.Length)
                {
                    v.Append(", ");
                }

                v.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "redirect={0}",
                    BaseWaterfallMetric.GetTimingString(_redirectTimeMSec.Value, true));
            }

            return v.ToString();
        }

        /// <summary>
        /// Blocked time msec.
        /// </summary>
        /// <value>
        /// Time in milliseconds.
        /// </value>
        [DataMember]
        public int BlockedTimeMSec
        {
            get
            {
                return _blockedTimeMSec;
            }

            set
            {
                _blockedTimeMSec = value;
            }
        }

        /// <summary>
        /// Blocked time msec normalized.
        /// </summary>
        /// <value>
        /// Blocked time in msec normalized.
        /// </value>
        public int BlockedTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_blockedTimeMSec);
            }
        }

        /// <summary>
        /// Connect time msec.
        /// </summary>
        /// <value>
        /// Time in milliseconds.
        /// </value>
        [DataMember]
        public int ConnectTimeMSec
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

        /// <summary>
        /// Connect time msec normalized.
        /// </summary>
        /// <value>
        /// Connecting time in msec normalized.
        /// </value>
        public int ConnectTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec);
            }
        }

        /// <summary>
        /// Content bytes.
        /// </summary>
        /// <value>
        /// The content bytes.
        /// </value>
        [DataMember]
        public int ContentBytes
        {
            get
            {
                return _contentBytes;
            }

            set
            {
                // Zero and negative sizes are stored as 0, which ToString, WriteDictionary and
                // GetMonitorContent treat as "not set". The upper-bound test is always true for an
                // int.
                _contentBytes = ((0 < value) && (int.MaxValue >= value)) ? value : 0;
            }
        }

        /// <summary>
        /// DNS time msec.
        /// </summary>
        /// <value>
        /// Time in milliseconds.
        /// </value>
        [DataMember]
        public int DnsTimeMSec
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

        /// <summary>
        /// DNS time msec normalized.
        /// </summary>
        /// <value>
        /// Time in milliseconds normalized.
        /// </value>
        public int DnsTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec);
            }
        }

        /// <summary>
        /// First byte time excluding DNS.
        /// </summary>
        /// <value>
        /// Time in msec.
        /// </value>
        public int FirstByteTimeExcludingDnsMSec
        {
            get
            {
                // Time to first byte is connect + SSL + send + wait; DNS and blocked time are left
                // out, and a missing SSL time counts as 0. For example, 100 + 0 + 2 + 300 gives
                // 402 before GetDenormalizedSumMSec is applied.
                return BaseWaterfallMetric.GetDenormalizedSumMSec(_connectTimeMSec, _sslTimeMSec.GetValueOrDefault(), _sendTimeMSec, _waitTimeMSec);
            }
        }

        /// <summary>
        /// First byte time excluding DNS.
        /// </summary>
        /// <value>
        /// Time in msec normalized.
        /// </value>
        public int FirstByteTimeExcludingDnsMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(FirstByteTimeExcludingDnsMSec);
            }
        }

        /// <summary>
        /// Receive time msec.
        /// </summary>
        /// <value>
        /// Time in milliseconds.
        /// </value>
        [DataMember]
        public int ReceiveTimeMSec
        {
            get
            {
                return _receiveTimeMSec;
            }

            set
            {
                _receiveTimeMSec = value;
            }
        }

        /// <summary>
        /// Receive time msec normalized.
        /// </summary>
        /// <value>
        /// Time in milliseconds normalized.
        /// </value>
        public int ReceiveTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_receiveTimeMSec);
            }
        }

        /// <summary>
        /// Redirect time msec.
        /// </summary>
        /// <value>
        /// Time in milliseconds.
        /// </value>
        [DataMember]
        public int? RedirectTimeMSec
        {
            get
            {
                return _redirectTimeMSec;
            }

            set
            {
                // Only non-negative values are kept; a null or negative value clears the redirect
                // time. The upper-bound test is always true for an int.
                if (value.HasValue)
                {
                    int v = value.Value;
                    if ((0 <= v) && (int.MaxValue >= v))
                    {
                        _redirectTimeMSec = v;
                        return;
                    }

                    _redirectTimeMSec = null;
                    return;
                }

                _redirectTimeMSec = null;
            }
        }

        /// <summary>
        /// Redirect time msec normalized.
        /// </summary>
        /// <value>
        /// Redirect time in msec normalized.
        /// </value>
        public int RedirectTimeMSecNormalized
        {
            get
            {
                // A missing redirect time normalizes to 0 rather than throwing.
                return _redirectTimeMSec == null ? 0 : BaseWaterfallMetric.GetNormalizedMSec(_redirectTimeMSec.Value);
            }
        }

        //
        //
        // Implement ICloneable interface
        //
        //

        /// <summary>
        /// Clone this object and return a deep copy of it.
        /// </summary>
        /// <returns>
        /// The clone of this object is a deep copy.
        /// </returns>
        public object Clone()
        {
            return new StreamingDataHttpTimings(this);
        }

        /// <summary>
        /// Send time msec.
        /// </summary>
        /// <value>
        /// Time in milliseconds.
        /// </value>
        [DataMember]
        public int SendTimeMSec
        {
            get
            {
                return _sendTimeMSec;
            }

            set
            {
                _sendTimeMSec = value;
            }
        }

        /// <summary>
        /// Send time msec normalized.
        /// </summary>
        /// <value>
        /// Sending time in msec normalized.
        /// </value>
        public int SendTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_sendTimeMSec);
            }
        }

        /// <summary>
        /// Server response time in msec.
        /// </summary>
        /// <value>
        /// Server response time in msec.
        /// </value>
        public int ServerResponseTimeMSec
        {
            get
            {
                // The server response time is the time to first byte plus the receive time. DNS
                // and blocked time are excluded, and a missing SSL time counts as 0.
                return BaseWaterfallMetric.GetDenormalizedSumMSec(
                    _connectTimeMSec,
                    _sslTimeMSec.GetValueOrDefault(),
                    _sendTimeMSec,
                    _waitTimeMSec,
                    _receiveTimeMSec);
            }
        }

        /// <summary>
        /// Server response time in msec normalized.
        /// </summary>
        /// <value>
        /// Server response time in msec normalized.
        /// </value>
        public int ServerResponseTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(ServerResponseTimeMSec);
            }
        }

        /// <summary>
        /// SSL time msec.
        /// </summary>
        /// <value>
        /// Time in milliseconds.
        /// </value>
        [DataMember]
        public int? SslTimeMSec
        {
            get
            {
                return _sslTimeMSec;
            }

            set
            {
                _sslTimeMSec = value;
            }
        }

        /// <summary>
        /// SSL time msec normalized.
        /// </summary>
        /// <value>
        /// Time in milliseconds normalized.
        /// </value>
        public int SslTimeMSecNormalized
        {
            get
            {
                // A missing SSL time normalizes to 0.
                return _sslTimeMSec == null ? 0 : BaseWaterfallMetric.GetNormalizedMSec(_sslTimeMSec.Value);
            }
        }

        /// <summary>
        /// Wait time msec.
        /// </summary>
        /// <value>
        /// Time in milliseconds.
        /// </value>
        [DataMember]
        public int WaitTimeMSec
        {
            get
            {
                return _waitTimeMSec;
            }

            set
            {
                _waitTimeMSec = value;
            }
        }

        /// <summary>
        /// Wait time msec normalized.
        /// </summary>
        /// <value>
        /// Waiting time in msec normalized.
        /// </value>
        public int WaitTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_waitTimeMSec);
            }
        }

        /// <summary>
        /// Wait receive time in msec.
        /// </summary>
        /// <value>
        /// Wait receive time in msec.
        /// </value>
        public int WaitReceiveTimeMSec
        {
            get
            {
                // Wait plus receive, for example 300 + 5000 gives 5300 before
                // GetDenormalizedSumMSec is applied.
                return BaseWaterfallMetric.GetDenormalizedSumMSec(_waitTimeMSec, _receiveTimeMSec);
            }
        }

        /// <summary>
        /// Wait receive time in msec normalized.
        /// </summary>
        /// <value>
        /// Wait receive time in msec normalized.
        /// </value>
        public int WaitReceiveTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(WaitReceiveTimeMSec);
            }
        }

        /// <summary>
        /// Write the fields to the writer.
        /// </summary>
        /// <param name="writer">
        /// The binary writer.
        /// </param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            byte v = Version;

            writer.Write(_blockedTimeMSec);
            writer.Write(_dnsTimeMSec);
            writer.Write(_connectTimeMSec);
            writer.WriteNullable(_sslTimeMSec);
            writer.Write(_sendTimeMSec);
            writer.Write(_waitTimeMSec);
            writer.Write(_receiveTimeMSec);
            // Content bytes and redirect time exist only from version 2 on. Write them only when
            // the version is above 1, so a version 1 record keeps its shorter layout and old
            // readers can still parse it.
            if (v > 1)
            {
                writer.Write(_contentBytes);
                writer.WriteNullable(_redirectTimeMSec);
            }

            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Read the fields from the reader.
        /// </summary>
        /// <param name="reader">
        /// The binary reader.
        /// </param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte v = Version;

            // The read order must match Write exactly: blocked, DNS, connect, SSL (nullable),
            // send, wait, receive, then the version 2 fields. Reordering either side shifts every
            // later field.
            _blockedTimeMSec = reader.ReadInt32();
            _dnsTimeMSec = reader.ReadInt32();
            _connectTimeMSec = reader.ReadInt32();
            reader.ReadNullable(out _sslTimeMSec);
            _sendTimeMSec = reader.ReadInt32();
            _waitTimeMSec = reader.ReadInt32();
            _receiveTimeMSec = reader.ReadInt32();

            _contentBytes = 0;
            _redirectTimeMSec = null;
            // Version 1 records stop after the receive time, so content bytes and redirect time
            // are reset first; a version 1 read then leaves them at zero and null instead of
            // keeping values from an earlier read into this instance.
            if (v > 1)
            {
                _contentBytes = reader.ReadInt32();
                reader.ReadNullable(out _redirectTimeMSec);
            }

            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Write the fields to the writer.
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        public void Write(out JsonObject writer)
        {
            // JsonSize only sets the list's starting capacity here; the list grows if more
            // elements are added.
            List<JsonObject> elementList = new List<JsonObject>(JsonSize);

            byte version = Version;

            elementList.Add(new JsonObject(version));
            elementList.Add(new JsonObject(_blockedTimeMSec));
            elementList.Add(new JsonObject(_dnsTimeMSec));
            elementList.Add(new JsonObject(_connectTimeMSec));
            // Arrays are positional, so a missing SSL time is written as 0 to keep the slot.
            // ReadArray turns 0 back into null.
            elementList.Add(new JsonObject(_sslTimeMSec.GetValueOrDefault()));
            elementList.Add(new JsonObject(_sendTimeMSec));
            elementList.Add(new JsonObject(_waitTimeMSec));
            elementList.Add(new JsonObject(_receiveTimeMSec));
            // The element count must stay in step with JsonSizeV1 and JsonSizeV2: 1 version plus 7
            // timings is 8 elements, and adding content bytes and redirect gives 10.
            if (version > 1)
            {
                elementList.Add(new JsonObject(_contentBytes));
                if (_redirectTimeMSec.HasValue)
                {
                    elementList.Add(new JsonObject(_redirectTimeMSec.Value));
                }
                else
                {
                    // The redirect slot is always written in version 2, as a JSON null when
                    // absent, so positions stay fixed. ReadArray treats any non-integer element as
                    // no redirect time.
                    elementList.Add(JsonObject.Null);
                }
            }

            writer = new JsonObject(elementList);
        }

        /// <summary>
        /// Read the fields from the reader.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        public void Read(JsonObject reader)
        {
            if (reader.IsDictionary)
            {
                ReadDictionary(reader);
            }
            else
            {
                ReadArray(reader);
            }
        }

        /// <summary>
        /// Read the fields in array format from the reader.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        public void ReadArray(JsonObject reader)
        {
            // Validate the size and the version
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> elementList = reader.ArrayObject;

            int index = 0;

            // The version must be read and assigned before anything else, because it decides
            // whether the version 2 elements follow.
            Version = (byte)elementList[index++].IntegerObject;

            // The first size check only guarantees the version element can be read. Once the
            // version is set, the array is checked again against JsonSize.
            reader.ValidateArray(JsonSize);
            byte version = Version;

            _blockedTimeMSec = (int)elementList[index++].IntegerObject;
            _dnsTimeMSec = (int)elementList[index++].IntegerObject;
            _connectTimeMSec = (int)elementList[index++].IntegerObject;
            _sslTimeMSec = (int)elementList[index++].IntegerObject;
            // The array form writes a missing SSL time as 0, so 0 is read back as null. The round
            // trip null to 0 to null holds, but a real SSL time of 0 also becomes null.
            if (0 == _sslTimeMSec.GetValueOrDefault())
            {
                _sslTimeMSec = null;
            }

            _sendTimeMSec = (int)elementList[index++].IntegerObject;
            _waitTimeMSec = (int)elementList[index++].IntegerObject;
            _receiveTimeMSec = (int)elementList[index++].IntegerObject;
            _contentBytes = 0;
            _redirectTimeMSec = null;
            if (version > 1)
            {
                // This goes through the property setters rather than the fields, so the same range
                // rules apply as for callers. A content size of zero or less is stored as 0, and a
                // negative redirect time becomes null.
                ContentBytes = (int)elementList[index++].IntegerObject;
                JsonObject redirectTimeMSecObj = elementList[index++];
                if (redirectTimeMSecObj.IsInteger)
                {
                    // A JSON null or any other non-integer element leaves the redirect time null,
                    // as reset above.
                    RedirectTimeMSec = (int)redirectTimeMSecObj.IntegerObject;
                }
            }
        }

        /// <summary>
        /// Write the fields in dictionary format to the writer.
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        public void WriteDictionary(out JsonObject writer)
        {
            IDictionary<string, JsonObject> readDictionary = new Dictionary<string, JsonObject>(17);

            // The writer wraps the dictionary before it is filled; the entries added below go into
            // that same dictionary.
            writer = new JsonObject(readDictionary);
            // Zero values and null values are left out to keep the dictionary compact.
            // ReadDictionary restores them from its cleared defaults.
            if (_blockedTimeMSec != 0)
            {
                readDictionary[JsonSubKeyBlockedTime] = new JsonObject(_blockedTimeMSec);
            }

            if (_dnsTimeMSec != 0)
            {
                readDictionary[JsonSubKeyDnsTime] = new JsonObject(_dnsTimeMSec);
            }

            if (_connectTimeMSec != 0)
            {
                readDictionary[JsonSubKeyConnectTime] = new JsonObject(_connectTimeMSec);
            }

            if (0 != _sslTimeMSec.GetValueOrDefault())
            {
                readDictionary[JsonSubKeySslTime] = new JsonObject(_sslTimeMSec.Value);
            }

            if (_sendTimeMSec != 0)
            {
                readDictionary[JsonSubKeySendTime] = new JsonObject(_sendTimeMSec);
            }

            if (_waitTimeMSec != 0)
            {
                readDictionary[JsonSubKeyWaitTime] = new JsonObject(_waitTimeMSec);
            }

            if (_receiveTimeMSec != 0)
            {
                readDictionary[JsonSubKeyReceiveTime] = new JsonObject(_receiveTimeMSec);
            }

            if (_contentBytes != 0)
            {
                readDictionary[JsonSubKeyContentBytes] = new JsonObject(_contentBytes);
            }

            // The redirect time is tested for null, not zero, so a redirect time of 0 is still
            // written and survives the round trip.
            if (_redirectTimeMSec != null)
            {
                readDictionary[JsonSubKeyRedirectTime] = new JsonObject(_redirectTimeMSec.Value);
            }
        }

        /// <summary>
        /// Read the fields in dictionary format from the reader.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        public void ReadDictionary(JsonObject reader)
        {
            // Absent keys mean zero or null, because WriteDictionary omits zero values. Clearing
            // first makes sure a missing key never keeps a value from an earlier read.
            Clear();

            reader.ValidateDictionary();

            IDictionary<string, JsonObject> readDictionary = reader.DictionaryObject;

            JsonObject jsonObject;
            if (readDictionary.TryGetValue(JsonSubKeyBlockedTime, out jsonObject))
            {
                _blockedTimeMSec = (int)jsonObject.IntegerObject;
            }

            if (readDictionary.TryGetValue(JsonSubKeyDnsTime, out jsonObject))
            {
                _dnsTimeMSec = (int)jsonObject.IntegerObject;
            }

            if (readDictionary.TryGetValue(JsonSubKeyConnectTime, out jsonObject))
            {
                _connectTimeMSec = (int)jsonObject.IntegerObject;
            }

            if (readDictionary.TryGetValue(JsonSubKeySslTime, out jsonObject))
            {
                // SSL is assigned directly, so an explicit 0 in the dictionary is stored as 0, not
                // null, unlike the array reader.
                _sslTimeMSec = (int)jsonObject.IntegerObject;
            }

            if (readDictionary.TryGetValue(JsonSubKeySendTime, out jsonObject))
            {
                _sendTimeMSec = (int)jsonObject.IntegerObject;
            }

            if (readDictionary.TryGetValue(JsonSubKeyWaitTime, out jsonObject))
            {
                _waitTimeMSec = (int)jsonObject.IntegerObject;
            }

            if (readDictionary.TryGetValue(JsonSubKeyReceiveTime, out jsonObject))
            {
                _receiveTimeMSec = (int)jsonObject.IntegerObject;
            }

            if (readDictionary.TryGetValue(JsonSubKeyContentBytes, out jsonObject))
            {
                // The property setter clamps non-positive sizes to 0 and drops negative redirect
                // times to null.
                ContentBytes = (int)jsonObject.IntegerObject;
            }

            if (readDictionary.TryGetValue(JsonSubKeyRedirectTime, out jsonObject))
            {
                RedirectTimeMSec = (int)jsonObject.IntegerObject;
            }
        }

        /// <summary>
        /// Get the HTML format header for use in monitor output.
        /// </summary>
        /// <param name="format">
        /// The monitor output format.
        /// </param>
        /// <returns>
        /// The HTML format header.
        /// </returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter v = new HtmlWriter();

            v.Table()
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

            return v.ToString();
        }

        /// <summary>
        /// Get the HTML format content for use in monitor output.
        /// </summary>
        /// <param name="format">
        /// The monitor output format.
        /// </param>
        /// <returns>
        /// The HTML format content.
        /// </returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter v = new HtmlWriter();

            v.Tr()
                .Td(BaseWaterfallMetric.GetTimingString(_blockedTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_connectTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_sslTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_sendTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_waitTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_receiveTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(_contentBytes > 0 ? _contentBytes.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_redirectTimeMSec.HasValue ? BaseWaterfallMetric.GetTimingString(_redirectTimeMSec.Value, false, false) : "&nbsp;", "right")
                .TrEnd();

            return v.ToString();
        }

        //
        //
        // Implement IEquatable interface
        //
        //

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other">
        /// The other object.
        /// </param>
        /// <returns>
        /// True if matches.
        /// </returns>
        public bool Equals(StreamingDataHttpTimings other)
        {
            // All nine fields and the base state must match. SSL compares as a nullable, so null
            // and 0 are not equal.
            bool v = base.Equals(other)
                     && _blockedTimeMSec.Equals(other._blockedTimeMSec)
                     && _dnsTimeMSec.Equals(other._dnsTimeMSec)
                     && _connectTimeMSec.Equals(other._connectTimeMSec)
                     && _sslTimeMSec.Equals(other._sslTimeMSec)
                     && _sendTimeMSec.Equals(other._sendTimeMSec)
                     && _waitTimeMSec.Equals(other._waitTimeMSec)
                     && _receiveTimeMSec.Equals(other._receiveTimeMSec)
                     && _contentBytes.Equals(other._contentBytes)
                     && ObjectUtility.Equals(_redirectTimeMSec, other._redirectTimeMSec);

            return v;
        }

        //
        //
        // Implement IRandomize interface
        //
        //

        /// <summary>
        /// Randomize this object.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first leaves version 1 results without content bytes or a redirect time.
            Clear();

            // The version is chosen first, because it decides below whether the version 2 fields
            // get values.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;

            _blockedTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeBlockedTimeMSec);
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
            _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
            // SSL time may come out 0 (range 0 to 1000); 0 is stored as null, matching the array
            // reader.
            if (0 == _sslTimeMSec.GetValueOrDefault())
            {
                _sslTimeMSec = null;
            }

            _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
            _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
            _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);

            if (version > 1)
            {
                ContentBytes = RandomizeUtility.RandomInt(parameters, RandomizeContentBytes);

                // The redirect time is set only when this coin flip succeeds; otherwise it stays
                // null from Clear.
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRedirectTime))
                {
                    RedirectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeRedirectTimeMSec);
                }
            }
        }

        /// <summary>
        /// Clear the fields.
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

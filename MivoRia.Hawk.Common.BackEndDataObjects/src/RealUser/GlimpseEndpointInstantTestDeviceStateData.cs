/*
 * Holds one device's state for an instant test: a device id plus request and response timestamps,
 * where DateTime.MinValue stands for a timestamp that is absent. The record moves through binary
 * and JSON-dictionary forms, writing the base class's data first and then its own fields in a
 * fixed order. It can also render HTML monitor rows and fill itself with random values. Key and
 * CompareTo use DeviceId alone, while Equals also compares both timestamps and the base state.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable, DataContract]
    public class GlimpseEndpointInstantTestDeviceStateData : BaseVersionedData, ICloneable, IComparable<GlimpseEndpointInstantTestDeviceStateData>, IEquatable<GlimpseEndpointInstantTestDeviceStateData>, IJsonReaderWriter, IKey, IRandomize
    {
        public const string ClassName = "GlimpseEndpointInstantTestDeviceStateData";

        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "GlimpseEndpointInstantTestDeviceStateData.Version";

        public const string RandomizeDeviceIdKey = "GlimpseEndpointInstantTestDeviceStateData.DeviceId";

        public const string RandomizeHasTimestampRequestKey = "GlimpseEndpointInstantTestDeviceStateData.HasTimestampRequest";

        public const string RandomizeHasTimestampResponseKey = "GlimpseEndpointInstantTestDeviceStateData.HasTimestampResponse";

        public const string RandomizeTimestampRequestKey = "GlimpseEndpointInstantTestDeviceStateData.TimestampRequest";

        public const string RandomizeTimestampResponseKey = "GlimpseEndpointInstantTestDeviceStateData.TimestampResposne";

        public const string JsonKeyDeviceId = "device";

        public const string JsonKeyRequest = "request";

        public const string JsonKeyResponse = "response";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeHasTimestampRequest = new BooleanRandomizeParameter(RandomizeHasTimestampRequestKey, 50);

        private static readonly RandomizeParameter RandomizeHasTimestampResponse = new BooleanRandomizeParameter(RandomizeHasTimestampResponseKey, 50);

        private static readonly RandomizeParameter RandomizeTimestampRequest = new RandomizeParameter(RandomizeTimestampRequestKey, 1, 100);

        private static readonly RandomizeParameter RandomizeTimestampResponse = new RandomizeParameter(RandomizeTimestampResponseKey, 1, 100);

        private static readonly RandomizeParameter RandomizeDeviceId = new RandomizeParameter(RandomizeDeviceIdKey, 1000, 10000);

        public long DeviceId
        {
            get;
            set;
        }

        /// <summary>
        /// There is no stored flag behind this property; it is true whenever TimestampRequest
        /// differs from DateTime.MinValue, so a new or cleared record reports false.
        /// </summary>
        public bool HasTimestampRequest
        {
            get
            {
                return !TimestampRequest.Equals(DateTime.MinValue);
            }
        }

        /// <summary>
        /// As with HasTimestampRequest, this is derived from TimestampResponse alone, and MinValue
        /// reads as absent.
        /// </summary>
        public bool HasTimestampResponse
        {
            get
            {
                return !TimestampResponse.Equals(DateTime.MinValue);
            }
        }

        public DateTime TimestampRequest
        {
            get;
            set;
        }

        public DateTime TimestampResponse
        {
            get;
            set;
        }

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// Returns DeviceId boxed as a long, so a lookup keyed on this object must use a long, not
        /// an int.
        /// </summary>
        public object Key
        {
            get
            {
                return DeviceId;
            }
        }

        public GlimpseEndpointInstantTestDeviceStateData()
        {
        }

        /// <summary>
        /// Copies the base state and then the three fields; Clone depends on this constructor to
        /// produce its copy.
        /// </summary>
        public GlimpseEndpointInstantTestDeviceStateData(GlimpseEndpointInstantTestDeviceStateData copyFrom)
            : base(copyFrom)
        {
            DeviceId = copyFrom.DeviceId;
            TimestampRequest = copyFrom.TimestampRequest;
            TimestampResponse = copyFrom.TimestampResponse;
        }

        /// <summary>
        /// Hands this class's current version and version key to RandomizeUtility, which selects
        /// the parameter set for the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new GlimpseEndpointInstantTestDeviceStateData(this);
        }

        /// <summary>
        /// Orders by DeviceId only, so two records for the same device compare as 0 even when their
        /// timestamps differ and Equals returns false.
        /// </summary>
        public int CompareTo(GlimpseEndpointInstantTestDeviceStateData other)
        {
            return DeviceId.CompareTo(other.DeviceId);
        }

        /// <summary>
        /// The layout is the base data, then DeviceId as an 8-byte long, then the request and
        /// response timestamps; Read must consume the fields in exactly this order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(DeviceId);
            BinaryFileUtility.WriteDateTime(writer, TimestampRequest);
            BinaryFileUtility.WriteDateTime(writer, TimestampResponse);
        }

        /// <summary>
        /// Mirrors Write field for field, so any change to one needs the same change in the other
        /// or later fields are read from the wrong bytes.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            DeviceId = reader.ReadInt64();
            TimestampRequest = BinaryFileUtility.ReadDateTime(reader);
            TimestampResponse = BinaryFileUtility.ReadDateTime(reader);
        }

        /// <summary>
        /// Unwraps the JSON object into its dictionary and passes it to the dictionary overload.
        /// </summary>
        public void Read(JsonObject reader)
        {
            Read(reader.DictionaryObject);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when "device", "request" or
        /// "response" is missing, so all three keys are required.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            DeviceId = reader[JsonKeyDeviceId].IntegerObject;
            TimestampRequest = reader[JsonKeyRequest].DateTimeObject;
            TimestampResponse = reader[JsonKeyResponse].DateTimeObject;
        }

        /// <summary>
        /// Collects the fields in a new dictionary through the dictionary overload and then wraps
        /// that dictionary as the out JsonObject.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            IDictionary<string, JsonObject> innerWriter = new Dictionary<string, JsonObject>();
            Write(innerWriter);
            writer = new JsonObject(innerWriter);
        }

        /// <summary>
        /// Both timestamps are always written, including MinValue for an absent one, so Read
        /// restores the same absent state.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            writer[JsonKeyDeviceId] = new JsonObject(DeviceId);
            writer[JsonKeyRequest] = new JsonObject(TimestampRequest);
            writer[JsonKeyResponse] = new JsonObject(TimestampResponse);
        }

        /// <summary>
        /// Resets only this class's fields; the base class's state, such as the version, is left as
        /// it was.
        /// </summary>
        public void Clear()
        {
            DeviceId = 0L;
            TimestampRequest = DateTime.MinValue;
            TimestampResponse = DateTime.MinValue;
        }

        /// <summary>
        /// Opens a table and writes a header row, but the table is not closed here; the rows from
        /// GetMonitorContent come after it.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Table().Tr()
                .Th("Device-ID")
                .Th("Timestamp<br/>Request (UTC)")
                .Th("Timesatmp<br/>Response (UTC)")
                .TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// An absent (MinValue) timestamp is shown as &amp;nbsp; so its cell renders as blank
        /// rather than as the minimum date.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr()
                .Td(DeviceId)
                .Td(TimestampRequest.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(TimestampRequest, DateTimeUtility.Format.DayMonthYear_Hour_Minute_TimeZone))
                .Td(TimestampResponse.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(TimestampResponse, DateTimeUtility.Format.DayMonthYear_Hour_Minute_TimeZone))
                .TrEnd();
            return writer.ToString();
        }

        public bool Equals(GlimpseEndpointInstantTestDeviceStateData other)
        {
            return base.Equals(other)
                && DeviceId.Equals(other.DeviceId)
                && TimestampRequest.Equals(other.TimestampRequest)
                && TimestampResponse.Equals(other.TimestampResponse);
        }

        /// <summary>
        /// Clear runs first so that a timestamp whose random boolean comes out false stays
        /// MinValue, which makes HasTimestampRequest and HasTimestampResponse follow those draws.
        /// Each draw passes the caller's parameters together with this class's static parameter.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            DeviceId = RandomizeUtility.RandomLong(parameters, RandomizeDeviceId);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTimestampRequest))
            {
                TimestampRequest = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampRequest);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTimestampResponse))
            {
                TimestampResponse = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampResponse);
            }
        }
    }
}

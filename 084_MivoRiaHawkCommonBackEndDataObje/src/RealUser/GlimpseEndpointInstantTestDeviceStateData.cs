using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Represents the state of a device for an Instant Test of a Glimpse monitor endpoint.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GlimpseEndpointInstantTestDeviceStateData 
        : BaseVersionedData, ICloneable, IComparable<GlimpseEndpointInstantTestDeviceStateData>, IEquatable<GlimpseEndpointInstantTestDeviceStateData>, IJsonReaderWriter, IKey, IRandomize
    {
        #region Public Members

        /// <summary>
        /// The version supported by this data.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Name of the class used for serialization.
        /// </summary>
        public const string ClassName = "GlimpseEndpointInstantTestDeviceStateData";

        /// <summary>
        /// Full key for the version used in Randomize functions.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Full key for the Device Id used in Randomize functions.
        /// </summary>
        public const string RandomizeDeviceIdKey = ClassName + ".DeviceId";

        /// <summary>
        /// Full key for the Has Timestamp Request used in Randomize functions.
        /// </summary>
        public const string RandomizeHasTimestampRequestKey = ClassName + ".HasTimestampRequest";

        /// <summary>
        /// Full key for the Has Timestamp Response used in Randomize functions.
        /// </summary>
        public const string RandomizeHasTimestampResponseKey = ClassName + ".HasTimestampResponse";

        /// <summary>
        /// Full key for the Timestamp Request used in Randomize functions.
        /// </summary>
        public const string RandomizeTimestampRequestKey = ClassName + ".TimestampRequest";

        /// <summary>
        /// Full key for the Timestamp Response used in Randomize functions.
        /// </summary>
        public const string RandomizeTimestampResponseKey = ClassName + ".TimestampResposne";

        /// <summary>
        /// Json key for Device Id.
        /// </summary>
        public const string JsonKeyDeviceId = "device";

        /// <summary>
        /// Json key for Request.
        /// </summary>
        public const string JsonKeyRequest = "request";

        /// <summary>
        /// Json key for Response.
        /// </summary>
        public const string JsonKeyResponse = "response";

        /// <summary>
        /// The Device ID.
        /// </summary>
        public long DeviceId { get; set; }

        /// <summary>
        /// Indicates if there is a timestamp of the request.
        /// </summary>
        public bool HasTimestampRequest => TimestampRequest != DateTime.MinValue;

        /// <summary>
        /// Indicates if there is a timestamp of the response.
        /// </summary>
        public bool HasTimestampResponse => TimestampResponse != DateTime.MinValue;

        /// <summary>
        /// The timestamp of the request. (UTC)
        /// </summary>
        public DateTime TimestampRequest { get; set; }

        /// <summary>
        /// The timestamp of the response. (UTC)
        /// </summary>
        public DateTime TimestampResponse { get; set; }

        /// <summary>
        /// The current version of data.
        /// </summary>
        public override byte CurrentVersion
        {
            // This is version 1; BaseVersionedData uses it when reading and writing the binary and
            // JSON forms.
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Gets the key of this type.
        /// </summary>
        /// <value>
        /// The key of this type.
        /// </value>
        public object Key => DeviceId;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Creates an object of type GlimpseEndpointInstantTestDeviceStateData
        /// </summary>
        public GlimpseEndpointInstantTestDeviceStateData()
        {
        }

        /// <summary>
        /// Creates an object of type GlimpseEndpointInstantTestDeviceStateData that copies from the parameter
        /// specified.
        /// </summary>
        /// <param name="copyFrom">The object to copy from.</param>
        public GlimpseEndpointInstantTestDeviceStateData(GlimpseEndpointInstantTestDeviceStateData copyFrom)
            : base(copyFrom)
        {
            // Every field is a value type, so copying them gives a copy that shares no state with
            // the source.
            DeviceId = copyFrom.DeviceId;
            TimestampRequest = copyFrom.TimestampRequest;
            TimestampResponse = copyFrom.TimestampResponse;
        }

        #endregion

        #region Member Functions

        /// <summary>
        /// Gets the version parameters
        /// </summary>
        /// <param name="version">The version to get the parameters for.</param>
        /// <param name="parameters">Additional randomize parameter.</param>
        /// <returns>The version parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Unlike the instant test, there is no base class parameter set to merge here, only
            // this class's own version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Clones the current instance of GlimpseEndpointInstantTestDeviceStateData.
        /// </summary>
        /// <returns>A clone of the current instance.</returns>
        public object Clone() => new GlimpseEndpointInstantTestDeviceStateData(this);

        /// <summary>
        /// Compares the current GlimpseEndpointInstantTestDeviceStateData with another instance.
        /// </summary>
        /// <param name="other">The other instance to compare to.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the value parameter.
        /// </returns>
        public int CompareTo(GlimpseEndpointInstantTestDeviceStateData other) => DeviceId.CompareTo(other.DeviceId);

        /// <summary>
        /// Writes an object of type BaseVersionedData to System.IO.BinaryWriter.
        /// </summary>
        /// <param name="writer">The System.IO.BinaryWriter to write to.</param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The binary layout is the base data, then the 8-byte id, then the request time, then
            // the response time; Read must follow this exact order.
            writer.Write(DeviceId);
            BinaryFileUtility.WriteDateTime(writer, TimestampRequest);
            BinaryFileUtility.WriteDateTime(writer, TimestampResponse);
        }

        /// <summary>
        /// Reads an object of type BaseVersionedData from System.IO.BinaryReader.
        /// </summary>
        /// <param name="reader">The System.IO.BinaryReader to read from.</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Reads the fields in the same order Write wrote them; reordering either side makes
            // old data unreadable.
            DeviceId = reader.ReadInt64();
            TimestampRequest = BinaryFileUtility.ReadDateTime(reader);
            TimestampResponse = BinaryFileUtility.ReadDateTime(reader);
        }

        /// <summary>
        /// Reads an JsonObject object to populate this object.
        /// </summary>
        /// <param name="reader">The data to read from.</param>
        public void Read(JsonObject reader)
        {
            // The JsonObject must hold a dictionary; its entries are read the same way as in the
            // dictionary overload.
            Read(reader.DictionaryObject);
        }

        /// <summary>
        /// Reads an BaseVersionedData from IDictionary&lt;string, JsonObject&gt;.
        /// </summary>
        /// <param name="reader">The IDictionary&lt;string, JsonObject&gt; to read from.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            // All three keys are required, since the indexer throws on a missing key instead of
            // defaulting.
            DeviceId = reader[JsonKeyDeviceId].IntegerObject;
            TimestampRequest = reader[JsonKeyRequest].DateTimeObject;
            TimestampResponse = reader[JsonKeyResponse].DateTimeObject;
        }

        /// <summary>
        /// Writes an BaseVersionedData to IDictionary&lt;string, JsonObject&gt;.
        /// </summary>
        /// <param name="writer">The JsonObject to write to.</param>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>();
            Write(dict);
            writer = new JsonObject(dict);
        }

        /// <summary>
        /// Writes an BaseVersionedData to IDictionary&lt;string, JsonObject&gt;.
        /// </summary>
        /// <param name="writer">The IDictionary&lt;string, JsonObject&gt; to write to.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            // The indexer replaces existing entries, so writing twice into the same dictionary
            // keeps the later values.
            writer[JsonKeyDeviceId] = new JsonObject(DeviceId);
            writer[JsonKeyRequest] = new JsonObject(TimestampRequest);
            writer[JsonKeyResponse] = new JsonObject(TimestampResponse);
        }

        /// <summary>
        /// Clears all data in the object.
        /// </summary>
        public void Clear()
        {
            // The base class state is not reset here, only this class's own fields.
            DeviceId = 0;
            TimestampRequest = DateTime.MinValue;
            TimestampResponse = DateTime.MinValue;
        }

        /// <summary>
        /// Get the header for the Device States in the Monitor.
        /// </summary>
        /// <param name="format">The format of the monitor result to create.</param>
        /// <returns>The result; otherwise,<see langword="null"/>.</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter w = new HtmlWriter();

            // This opens a table that the header does not close; each content row adds to it, so
            // the caller must close it.
            w.Table().Tr().Th("Device-ID").Th("Timestamp<br/>Request (UTC)").Th("Timesatmp<br/>Response (UTC)").TrEnd();
            return w.ToString();
        }

        /// <summary>
        /// Get the content for this Device State in the Monitor.
        /// </summary>
        /// <param name="format">The format of the monitor result to create.</param>
        /// <returns>The result; otherwise,<see langword="null"/>.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter w = new HtmlWriter();

            // MinValue marks a missing timestamp, matching HasTimestampRequest and
            // HasTimestampResponse, and shows as a blank cell.
            w.Tr()
             .Td(DeviceId)
             .Td((TimestampRequest.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(TimestampRequest, DateTimeUtility.Format.Monitor)))
             .Td((TimestampResponse.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(TimestampResponse, DateTimeUtility.Format.Monitor)))
             .TrEnd();
            return w.ToString();
        }

        /// <summary>
        /// Determines whether this instance equals another instance.
        /// </summary>
        /// <param name="other">The other instance to compare to.</param>
        /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
        public bool Equals(GlimpseEndpointInstantTestDeviceStateData other)
            => ((base.Equals(other)) &&
                (DeviceId.Equals(other.DeviceId)) &&
                (TimestampRequest.Equals(other.TimestampRequest)) &&
                (TimestampResponse.Equals(other.TimestampResponse)));

        /// <summary>
        /// Randomizes an object based on the given parameters.
        /// </summary>
        /// <param name="parameters">The parameters to randomize on.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first makes timestamps that lose their coin toss end up as MinValue instead
            // of keeping older values.
            Clear();

            DeviceId = RandomizeUtility.RandomLong(parameters, RandomizeDeviceId);
            // Each timestamp has its own 50 percent draw, so a response can appear without a
            // request.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTimestampRequest))
                TimestampRequest = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampRequest);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTimestampResponse))
                TimestampResponse = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampResponse);
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// The randomize version key is pinned to version 1, the current version of this data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeHasTimestampRequest = new BooleanRandomizeParameter(RandomizeHasTimestampRequestKey, 50);
        private static readonly RandomizeParameter RandomizeHasTimestampResponse = new BooleanRandomizeParameter(RandomizeHasTimestampResponseKey, 50);
        /// <summary>
        /// The timestamp ranges start at 1, not 0, possibly so a drawn value never turns into
        /// MinValue, which means "no timestamp".
        /// </summary>
        private static readonly RandomizeParameter RandomizeTimestampRequest = new RandomizeParameter(RandomizeTimestampRequestKey, 1, 100);
        private static readonly RandomizeParameter RandomizeTimestampResponse = new RandomizeParameter(RandomizeTimestampResponseKey, 1, 100);
        /// <summary>
        /// Device ids here range from 1000 to 10000, apart from the range used by the instant test.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDeviceId = new RandomizeParameter(RandomizeDeviceIdKey, 1000, 10000);

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Represents that data required to perform a Instant Test for a Glimpse monitor endpoint.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GlimpseEndpointInstantTest : GlimpseEndpointRunOnceTest, IComparable<GlimpseEndpointInstantTest>, IEquatable<GlimpseEndpointInstantTest>, IJsonReaderWriter, IKey, IMonitorHeaderContentFooterPivoted
    {
        #region Public Members

        /// <summary>
        /// The current version of data.
        /// </summary>
        public const byte CurrentVersionValueInstant = 2;

        /// <summary>
        /// Name of the class used for serialization.
        /// </summary>
        public const string ClassName = "GlimpseEndpointInstantTest";

        /// <summary>
        /// Full key for the Instant Version used in Randomize functions.
        /// </summary>
        public const string RandomizeVersionInstantKey = ClassName + ".VersionInstant";

        /// <summary>
        /// Full key for the count of Device Ids used in Randomize functions.
        /// </summary>
        public const string RandomizeCountDevicesKey = ClassName + ".CountDevices";

        /// <summary>
        /// Full key for the Device Id used in Randomize functions.
        /// </summary>
        public const string RandomizeDeviceIdKey = ClassName + ".DeviceId";

        /// <summary>
        /// Full key for the Upload Log File Timestamp used in Randomize functions.
        /// </summary>
        public const string RandomizeUploadLogFileTimestampKey = ClassName + ".UploadLogFileTimestamp";

        /// <summary>
        /// Full key for the Unique Id used in Randomize functions.
        /// </summary>
        public const string RandomizeUniqueIdKey = ClassName + ".UniqueId";

        /// <summary>
        /// The count of the Device Ids
        /// </summary>
        public int CountDeviceIds
        {
            // A null set and an empty set both count as zero, so callers cannot tell "no list"
            // from "empty list" through this property.
            get { return (_setDeviceIds != null) ? _setDeviceIds.Count : 0; }
        }

        /// <summary>
        /// Indicates the Glimpse endpoint monitor is the Upload Log File monitor.
        /// </summary>
        public bool IsMonitorTypeUploadLogFile
        {
            get { return (MonitorType == AvailableMonitorType.GlimpseEndpointMonitorRealUserUploadLogFile); }
        }

        /// <summary>
        /// The Device Ids as a list.
        /// <para />
        /// This property should be used when persisting to a database.
        /// </summary>
        [DataMember]
        public List<long> ListDeviceIds
        {
            // Returns a fresh list each time, so changes to it do not reach the stored set; the
            // order follows the HashSet, not the order the ids were set in.
            get { return (_setDeviceIds != null) ? _setDeviceIds.ToList() : null; }
            set
            {
                // Duplicates in the incoming list collapse into one entry, so a list of 5, 5, 7
                // reads back with two ids.
                if (value != null)
                {
                    _setDeviceIds = new HashSet<long>();
                    foreach (long lV in value) _setDeviceIds.Add(lV);
                }
                else
                {
                    // Null is kept distinct from an empty set so that Write and the copy
                    // constructor can skip the device list entirely.
                    _setDeviceIds = null;
                }
            }
        }

        /// <summary>
        /// The Unique Id.
        /// </summary>
        [DataMember]
        public long UniqueId { get; set; }

        /// <summary>
        /// The Upload Log File Timestamp.
        /// <para />
        /// Valid only when <see cref="MonitorType"/> is <see cref="AvailableMonitorType.GlimpseEndpointMonitorRealUserUploadLogFile"/>.
        /// </summary>
        [DataMember]
        public DateTime UploadLogFileTimestamp { get; set; }

        /// <summary>
        /// Gets the current version of the test.<para />
        /// This should be used for verification of all the new fields.
        /// </summary>
        /// <value>
        /// The test's current version.
        /// </value>
        public override byte CurrentVersion
        {
            // This overrides the base version and is separate from VersionInstant, which tracks
            // only the fields added by this class.
            get => 3;
        }

        /// <summary>
        /// Returns the initial capacity of underlying Dictionary used by Read and Write methods.
        /// </summary>
        public override int DictionaryCapacity => 11;

        /// <summary>
        /// Gets the key of this type.
        /// </summary>
        /// <value>
        /// The key of this type.
        /// </value>
        public object Key => UniqueId;

        /// <summary>
        /// Indicates that the IP address has already been checked to determine if it is Global.
        /// </summary>
        [IgnoreDataMember]
        public bool IsIpAddressAlreadyChecked { get; set; }

        /// <summary>
        /// The Instant version of this test.
        /// </summary>
        [IgnoreDataMember]
        public byte VersionInstant { get; set; } = CurrentVersionValueInstant;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Creates an object of type GlimpseEndpointInstantTest.
        /// </summary>
        public GlimpseEndpointInstantTest()
        {
        }

        /// <summary>
        /// Creates an object of type GlimpseEndpointInstantTest that copies from the parameter
        /// specified.
        /// </summary>
        /// <param name="copyFrom">The object to copy from.</param>
        /// <param name="copyDeviceIds">
        /// Indicates if the device ids should be copied from the object to copy from.
        /// </param>
        public GlimpseEndpointInstantTest(GlimpseEndpointInstantTest copyFrom, bool copyDeviceIds = true)
            : base(copyFrom)
        {
            // Each call builds a new set, so the copy and the source never share a device set.
            UniqueId = copyFrom.UniqueId;
            UploadLogFileTimestamp = copyFrom.UploadLogFileTimestamp;

            // With copyDeviceIds false, or with a null source set, the copy keeps a null set and
            // reports zero devices.
            if (copyDeviceIds && (copyFrom._setDeviceIds != null))
            {
                _setDeviceIds = new HashSet<long>();
                foreach (long lV in copyFrom._setDeviceIds)
                {
                    _setDeviceIds.Add(lV);
                }
            }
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
            // The base parameters are gathered first so that this class's version key is layered
            // over them and not replaced by them.
            IDictionary<string, RandomizeParameter> parametersToCombine = GlimpseEndpointRunOnceTest.GetVersionParameters(version, parameters);

            return RandomizeUtility.GetVersionParameters(version, parametersToCombine, CurrentVersionValueInstant, RandomizeVersionInstantKey);
        }

        /// <summary>
        /// Clones the current instance of GlimpseEndpointInstantTest.
        /// </summary>
        /// <returns>A clone of the current instance.</returns>
        public override object Clone() => new GlimpseEndpointInstantTest(this);

        /// <summary>
        /// Compares the current GlimpseEndpointInstantTest with another instance.
        /// </summary>
        /// <param name="other">The other instance to compare to.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the value parameter.
        /// </returns>
        public int CompareTo(GlimpseEndpointInstantTest other) => UniqueId.CompareTo(other.UniqueId);

        /// <summary>
        /// Writes an BaseVersionedData object to IDictionary&lt;string, JsonObject&gt;.
        /// </summary>
        /// <param name="writer">The IDictionary&lt;string, JsonObject&gt; to write to.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

            // The short keys below are part of the wire format; renaming them breaks reading of
            // data already written.
            builder.AddEntry(JsonKeyVersionInstant, VersionInstant);
            builder.AddEntry(JsonKeyUniqueId, UniqueId);
            // A null list is passed as it stands; what the builder writes for null is up to the
            // builder.
            builder.AddEntry(JsonKeyDevices, ListDeviceIds);

            // The timestamp is written only for the upload log file monitor and only when set, so
            // a default value leaves the key out.
            if (MonitorType == AvailableMonitorType.GlimpseEndpointMonitorRealUserUploadLogFile &&
                !UploadLogFileTimestamp.Equals(default(DateTime)))
                builder.AddEntry(JsonKeyUploadLogFileTimestamp, DateTimeUtility.GetString(UploadLogFileTimestamp, DateTimeUtility.Format.LogFileTimestamp));
        }

        /// <summary>
        /// Reads an object of type BaseVersionedData from IDictionary&lt;string, JsonObject&gt;.
        /// </summary>
        /// <param name="reader">The IDictionary&lt;string, JsonObject&gt; to read from.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            JsonDeserializer dser = new JsonDeserializer(reader);

            VersionInstant = dser.GetByte(JsonKeyVersionInstant);
            UniqueId = dser.GetLong(JsonKeyUniqueId);

            // For other monitor types any incoming timestamp is dropped and MinValue is stored,
            // matching the condition in Write.
            if (IsMonitorTypeUploadLogFile)
                UploadLogFileTimestamp = dser.GetDateTime(JsonKeyUploadLogFileTimestamp);
            else
                UploadLogFileTimestamp = DateTime.MinValue;

            // With the key absent, the current device set is left untouched, so reading into a
            // reused instance keeps old ids unless Clear ran first.
            if (reader.TryGetValue(JsonKeyDevices, out JsonObject jsonObject))
            {
                if (jsonObject.IsString)
                {
                    // Service sends list of device ids as string 
                    // In this case try to parse the string
                    string stringJsonObject = jsonObject.StringObject;
                    // Separators can repeat or mix, as in "12, 34;56"; the empty pieces that
                    // result fail TryParse and are skipped.
                    string[] sDevices = stringJsonObject.Split(new[] { ' ', ',', ';' });
                    int iCount = sDevices.Length;

                    _setDeviceIds = new HashSet<long>();
                    for (int iI = 0; iI < iCount; iI++)
                    {
                        // Tokens that do not parse as a long are dropped without error, so a
                        // string with nothing valid yields an empty set rather than null.
                        if (long.TryParse(sDevices[iI], out long lV)) _setDeviceIds.Add(lV);
                    }
                }
                else
                {
                    // Otherwise, expect it to be a "true" json array
                    dser.GetArray(JsonKeyDevices, out long[] deviceIds);

                    // A null array sets the set to null, unlike the string form, which always
                    // yields a set.
                    if (deviceIds != null)
                        ListDeviceIds = new List<long>(deviceIds);
                    else
                        ListDeviceIds = null;
                }
            }
        }

        /// <summary>
        /// Clears all data in the object.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Null rather than an empty set, so CountDeviceIds is 0 and the devices key stays out
            // of later output.
            ListDeviceIds = null;
            UniqueId = 0;
            UploadLogFileTimestamp = DateTime.MinValue;
        }
            
        /// <summary>
        /// Gets the table header columns for this test in a Monitor.
        /// </summary>
        /// <param name="w">The HtmlWriter to write to.</param>
        protected override void GetMonitorHeaderPivotedFields(HtmlWriter w)
        {
            base.GetMonitorHeaderPivotedFields(w);

            // These five headers must stay in step, in order, with the cells written by
            // GetMonitorContentPivotedFields.
            w.Th("Version<br/>Instant");
            w.Th("Unique-ID");
            w.Th("Upload-Log-File<br/>Timestamp (UTC)");
            w.Th("#-of-Devices");
            w.Th("Devices");
        }

        /// <summary>
        /// Gets the content for this test in a Monitor.
        /// </summary>
        /// <param name="format">The format of the monitor result to create.</param>
        /// <returns>The content.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter w = new HtmlWriter();

            w.Append(base.GetMonitorContent(format));

            List<long> list = ListDeviceIds;
            int iCount = (list != null) ? list.Count : 0;

            w.TableKeyValueRecord("Version-Instant", VersionInstant);
            w.TableKeyValueRecord("Unique-ID", UniqueId);
            if (IsMonitorTypeUploadLogFile)
                w.TableKeyValueRecord("Upload-Log-File<br/>Timestamp (UTC)", DateTimeUtility.GetString(UploadLogFileTimestamp, DateTimeUtility.Format.Monitor));
            // The count goes into the label, for example "Devices (3)", and a non-breaking space
            // keeps an empty cell from collapsing.
            w.TableKeyValueRecord($"Devices ({iCount})", (0 < iCount) ? string.Join("<br/>", list) : "&nbsp;");

            return w.ToString();
        }

        /// <summary>
        /// Gets the content for this test in a Monitor.
        /// </summary>
        /// <param name="w">The HtmlWriter to write to.</param>
        protected override void GetMonitorContentPivotedFields(HtmlWriter w)
        {
            List<long> list = ListDeviceIds;
            int iCount = (list != null) ? list.Count : 0;

            // A MinValue timestamp gives a null cell, while the device cell falls back to a
            // non-breaking space.
            w.Td(VersionInstant)
             .Td(UniqueId)
             .Td(UploadLogFileTimestamp.Equals(DateTime.MinValue) ? null : DateTimeUtility.GetString(UploadLogFileTimestamp, DateTimeUtility.Format.Monitor))
             .Td(iCount)
             .Td((0 < iCount) ? string.Join(", ", list) : "&nbsp;")
             .TrEnd();
        }

        /// <summary>
        /// Determines whether this instance equals another instance, including the Device Ids.
        /// </summary>
        /// <param name="other">The other instance to compare to.</param>
        /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
        public bool Equals(GlimpseEndpointInstantTest other)
            => Equals(other, true);

        /// <summary>
        /// Determines whether this instance equals another instance.
        /// </summary>
        /// <param name="other">The other instance to compare to.</param>
        /// <param name="checkDeviceIds">Includes the Device Ids in the comparison for equality.</param>
        /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
        public bool Equals(GlimpseEndpointInstantTest other, bool checkDeviceIds)
            => ((base.Equals(other)) &&
                (UniqueId.Equals(other.UniqueId)) &&                
                (UploadLogFileTimestamp.Equals(other.UploadLogFileTimestamp)) &&
                (!checkDeviceIds || ((CountDeviceIds.Equals(other.CountDeviceIds)) &&
                                     ((CountDeviceIds == 0) || _setDeviceIds.SetEquals(other._setDeviceIds)))));

        /// <summary>
        /// Randomizes an object based on the given parameters.
        /// </summary>
        /// <param name="parameters">The parameters to randomize on.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Version and unique id are drawn before the device list, so the order of draws from
            // the shared parameters stays fixed.
            VersionInstant = RandomizeUtility.RandomByte(parameters, RandomizeVersionInstant);
            UniqueId = RandomizeUtility.RandomLong(parameters, RandomizeUniqueId);

            // Outside the upload log file type the timestamp keeps whatever value it already had.
            if (IsMonitorTypeUploadLogFile)
                UploadLogFileTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeUploadLogFileTimestamp);

            // Pick a random number of devices
            byte bCountDevices = RandomizeUtility.RandomByte(parameters, RandomizeCountDevices);
            // A count of zero leaves any existing device set in place.
            if (0 < bCountDevices)
            {
                // Create random device ids
                List<long> arr = new List<long>(bCountDevices);
                HashSet<long> set = new HashSet<long>();
                for (byte bI = 0; bI < bCountDevices; bI++)
                {
                    long lId = RandomizeUtility.RandomLong(parameters, RandomizeDeviceId);
                    // Repeated random ids are dropped, so the final list can be shorter than the
                    // drawn count, for example 3 draws giving 2 ids.
                    if (set.Add(lId)) arr.Add(lId);
                }

                // Sorting gives a stable list for the caller, but the stored HashSet does not keep
                // this order.
                arr.Sort();

                ListDeviceIds = arr;
            }
        }

        /// <summary>
        /// Determines if this Instant Test contains the Device for the given Device ID.
        /// </summary>
        /// <param name="deviceId">The Device ID to check.</param>
        /// <returns>
        /// <see langword="true"/> if this Instant Test contains the Device
        /// for the given Device ID; otherwise, <see langword="false"/>.
        /// </returns>
        public bool ContainsDeviceId(long deviceId)
        {
            // A null set means no devices, so every lookup returns false.
            return _setDeviceIds?.Contains(deviceId) ?? false;
        }

        #endregion

        #region Member Variables

        private const string JsonKeyDevices = "d";
        private const string JsonKeyUniqueId = "id";
        private const string JsonKeyUploadLogFileTimestamp = "ult";
        private const string JsonKeyVersionInstant = "vi";

        /// <summary>
        /// The instant version is pinned to its current value unless the parameters override this
        /// key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionInstant
            = new RandomizeParameter(RandomizeVersionInstantKey, CurrentVersionValueInstant);

        /// <summary>
        /// Between 1 and 10 devices are drawn, with the exact bounds handling left to
        /// RandomizeUtility.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountDevices
            = new RandomizeParameter(RandomizeCountDevicesKey, 1, 10);

        /// <summary>
        /// This key is built from the base class name, so it must match the base class's own
        /// randomize key text.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCreateTimeUtc
            = new RandomizeParameter("GlimpseEndpointRunOnceTest.CreateTimeUtc", 0, 100);

        /// <summary>
        /// Device ids fall in the 1000000 to 10000000 range, seven or eight digits, which keeps
        /// them apart from the unique ids below.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDeviceId
            = new RandomizeParameter(RandomizeDeviceIdKey, 1000000, 10000000);

        /// <summary>
        /// Unique ids fall between 100000000 and 1000000000, nine or ten digits.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUniqueId
            = new RandomizeParameter(RandomizeUniqueIdKey, 100000000, 1000000000);

        private static readonly RandomizeParameter RandomizeUploadLogFileTimestamp
            = new RandomizeParameter(RandomizeUploadLogFileTimestampKey, 0, 100);

        private HashSet<long> _setDeviceIds;

        #endregion
    }
}

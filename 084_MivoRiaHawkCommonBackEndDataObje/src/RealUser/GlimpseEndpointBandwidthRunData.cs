/*
 * Tracks, for one sonar group and device pair, when a bandwidth test was last requested and last
 * answered, and decides whether another one may be scheduled. The four properties are written and
 * read through SerializationLinker: by byte key for binary streams and by short string key for
 * JSON, both taken from the CPMember attributes. Merge keeps the later value of each timestamp.
 * CanScheduleAgain compares both timestamps against static timing values of
 * GlimpseEndpointBandwidthRunsDictionaryJob, which stay zero until they are assigned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Multi;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Serialization;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Main;
using MivoRia.Hawk.Common.DataObjectsEF.Helper;
using MivoRia.Hawk.Common.Interfaces.Core;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [CPDataContractAttribute(32, AllowSchemaGeneration = false)]
    public class GlimpseEndpointBandwidthRunData : BaseVersionedDataAutoMember, IEquatable<GlimpseEndpointBandwidthRunData>, IJsonReaderWriter, IKey
    {
        #region Constants
        public const byte CurrentVersionValue = 1;
        public const string ClassName = @"GlimpseEndpointBandwidthRunData";
        #endregion
        #region Member Variables
        /// <summary>
        /// These byte keys identify each member in the binary stream, so changing one stops older
        /// stored data from mapping back to the same property.
        /// </summary>
        private const byte ByteKeySonarGroupId = 1;
        private const byte ByteKeyDeviceId = 2;
        private const byte ByteKeyLastRequestTimestamp = 3;
        private const byte ByteKeyLastResponseTimestamp = 4;
        /// <summary>
        /// Short JSON keys; renaming one has the same effect on stored JSON as changing a byte key.
        /// </summary>
        private const string JsonKeyDeviceId = @"d";
        private const string JsonKeyLastRequestTimestamp = @"lrq";
        private const string JsonKeyLastResponseTimestamp = @"lrs";
        private const string JsonKeySonarGroupId = @"sg";
        #endregion
        #region Properties
        [CPMember(ByteKeySonarGroupId, JsonKey = JsonKeySonarGroupId)]
        public int SonarGroupId { get; set; }

        [CPMember(ByteKeyDeviceId, JsonKey = JsonKeyDeviceId)]
        public long DeviceId { get; set; }

        [CPMember(ByteKeyLastRequestTimestamp, JsonKey = JsonKeyLastRequestTimestamp)]
        public DateTime LastRequestTimestamp { get; set; }

        [CPMember(ByteKeyLastResponseTimestamp, JsonKey = JsonKeyLastResponseTimestamp)]
        public DateTime LastResponseTimestamp { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// The boxed tuple matches the (int, long) key the dictionary job uses, so SonarGroupId and
        /// DeviceId together identify a record.
        /// </summary>
        public object Key => (SonarGroupId, DeviceId);
        #endregion
        #region Constructor
        public GlimpseEndpointBandwidthRunData()
        {
        }

        /// <summary>
        /// Both timestamps stay DateTime.MinValue, so a new record passes CanScheduleAgain straight
        /// away.
        /// </summary>
        public GlimpseEndpointBandwidthRunData(int sonarGroupId, long deviceId)
        {
            SonarGroupId = sonarGroupId;
            DeviceId = deviceId;
        }
        #endregion
        #region Methods
        /// <summary>
        /// The version entry is looked up under the name "GlimpseEndpointBandwidthRunData.Version".
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, $@"{ClassName}.Version");
        }

        public bool Equals(GlimpseEndpointBandwidthRunData other)
        {
            return this.AutoMemberEquals(other);
        }
        #endregion
        #region IBinaryReaderWriter Methods
        public override void Write(BinaryWriter writer)
        {
            SerializationLinker<GlimpseEndpointBandwidthRunData>.SerializeByteKeys(writer, this);
        }

        public override void Read(BinaryReader reader)
        {
            // A local copy is needed because `this` cannot be passed by ref in a class.
            GlimpseEndpointBandwidthRunData reference = this;
            SerializationLinker<GlimpseEndpointBandwidthRunData>.DeserializeByteKeys(reader, ref reference);
        }
        #endregion
        #region IJsonReaderWriter
        public void Write(out JsonObject json)
        {
            Dictionary<String, JsonObject> dict = new Dictionary<String, JsonObject>();
            this.Write(dict);
            json = new JsonObject(dict);
        }

        public void Read(JsonObject json)
        {
            // JSON that is not a dictionary resets the record through Clear rather than leaving
            // old values in place.
            if (json.IsDictionary)
            {
                this.Read(json.DictionaryObject);
            }
            else
            {
                this.Clear();
            }
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            SerializationLinker<GlimpseEndpointBandwidthRunData>.SerializeJson(this, writer);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            GlimpseEndpointBandwidthRunData reference = this;
            SerializationLinker<GlimpseEndpointBandwidthRunData>.DeserializeJson(reader, ref reference);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Each timestamp takes the maximum independently, so the result can mix sources. Example:
        /// this has request 10:00 and response 10:05, other has request 11:00 and response
        /// MinValue; the result is request 11:00 and response 10:05.
        /// </summary>
        public void Merge(GlimpseEndpointBandwidthRunData otherData)
        {
            if (LastRequestTimestamp<otherData.LastRequestTimestamp)
            {
                LastRequestTimestamp = otherData.LastRequestTimestamp;
            }

            if (LastResponseTimestamp<otherData.LastResponseTimestamp)
            {
                LastResponseTimestamp = otherData.LastResponseTimestamp;
            }

        }

        /// <summary>
        /// Example with 12 tests per day (2 h gap), a 600 s timeout and now 12:00: the response
        /// must be at or before 10:00 and the request at or before 11:50. A pending request, whose
        /// response is MinValue, therefore blocks for 600 s, and an answered one blocks for the
        /// full gap.
        /// </summary>
        public bool CanScheduleAgain(DateTime utcNow)
        {
            return (LastResponseTimestamp <= utcNow.Subtract(GlimpseEndpointBandwidthRunsDictionaryJob.TimeBetweenBandwidthRuns) && LastRequestTimestamp <= utcNow.AddSeconds(-GlimpseEndpointBandwidthRunsDictionaryJob.RequestTimeoutSecs));
        }

        #endregion
    }
}

/*
 * Records one BGP update that arrived out of time order for a test, peer and prefix, keeping the
 * earlier and later timestamps and whether it is an event. The CPMember attributes on the
 * properties drive JSON keys, random ranges and monitor display hooks. SerializationLinker, the
 * BSON helpers in JsonObject and ObjectUtility use these attributes. The binary form is the base
 * class's versioned data followed by a BSON body of this object. CompareTo sorts records by test,
 * peer and both timestamps.
 */
#region Using

using MivoRia.Common.Core.IO;
using System;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

#endregion
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false)]
    public class BgpOutOfOrderData : BaseVersionedDataAutoMember, IComparable<BgpOutOfOrderData>, IEquatable<BgpOutOfOrderData>
    {
        #region Constants

        private const string ClassName = "BgpOutOfOrderData";
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "BgpOutOfOrderData.Version";
        /// <summary>
        /// Single-letter JSON keys. The previous timestamp uses "X" and the new one "Y", so the
        /// letters do not follow the property names.
        /// </summary>
        private const string JsonKeyIsEvent = "E";
        private const string JsonKeyPeerId = "P";
        private const string JsonKeyPrefix = "R";
        private const string JsonKeyTestId = "T";
        private const string JsonKeyTimestampPrevious = "X";
        private const string JsonKeyTimestampNew = "Y";
        #endregion

        #region Properties

        [CPMember(JsonKey = JsonKeyIsEvent)]
        [DataMember]
        public bool IsEvent { get; set; }

        /// <summary>
        /// The monitor shows PeerId through GetBgpPeerAnchorFromId. That method is named with
        /// nameof, so renaming it keeps the attribute in step. Random values fall between 1 and
        /// 10000.
        /// </summary>
        [CPMember(JsonKey = JsonKeyPeerId, RndMinValue = 1L, RndMaxValue = 10000L, MonitorDisplayOverride = nameof(GetBgpPeerAnchorFromId))]
        [DataMember]
        public int PeerId { get; set; }

        [CPMember(JsonKey = JsonKeyPrefix, RndMaxCount = 64)]
        [DataMember]
        public string Prefix { get; set; }

        [CPMember(JsonKey = JsonKeyTestId, RndMinValue = 1L, RndMaxValue = 1000000L, MonitorDisplayOverride = nameof(GetTestAnchorFromId))]
        [DataMember]
        public long TestId { get; set; }

        /// <summary>
        /// Both timestamps use ISO 8601 with milliseconds, so the JSON form keeps sub-second
        /// differences between TimestampPrevious and TimestampNew.
        /// </summary>
        [CPMember(JsonKey = JsonKeyTimestampNew, TimestampFormat = DateTimeUtility.Format.Iso8601Milliseconds)]
        [DataMember]
        public DateTime TimestampNew { get; set; }

        [CPMember(JsonKey = JsonKeyTimestampPrevious, TimestampFormat = DateTimeUtility.Format.Iso8601Milliseconds)]
        [DataMember]
        public DateTime TimestampPrevious { get; set; }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 11; }
        }

        #endregion

        #region Constructors

        public BgpOutOfOrderData()
        {
        }

        /// <summary>
        /// Stores the arguments as given; nothing here checks that timestampNew is later than
        /// timestampPrevious.
        /// </summary>
        public BgpOutOfOrderData(long testId, int peerId, string prefix, DateTime timestampPrevious, DateTime timestampNew, bool isEvent)
        {
            TestId = testId;
            PeerId = peerId;
            Prefix = prefix;
            TimestampPrevious = timestampPrevious;
            TimestampNew = timestampNew;
            IsEvent = isEvent;
        }

        /// <summary>
        /// Copies the six properties after base(copyFrom). Prefix is a string, so the copy refers
        /// to the same immutable text.
        /// </summary>
        public BgpOutOfOrderData(BgpOutOfOrderData copyFrom)
            : base(copyFrom)
        {
            TestId = copyFrom.TestId;
            PeerId = copyFrom.PeerId;
            Prefix = copyFrom.Prefix;
            TimestampPrevious = copyFrom.TimestampPrevious;
            TimestampNew = copyFrom.TimestampNew;
            IsEvent = copyFrom.IsEvent;
        }

        #endregion

        #region Methods

        #region Overrides

        public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Display hook named in PeerId's attribute. It builds a monitor link for the peer with
        /// this id through the BGP peer feeder job.
        /// </summary>
        public static string GetBgpPeerAnchorFromId(int value)
        {
            return MonitorQuerySingleton.GetMonitorAnchor(FeederBgpPeerJob.Instance, value);
        }

        /// <summary>
        /// Display hook named in TestId's attribute. It builds the link through the FeederTest
        /// feeder job instead.
        /// </summary>
        public static string GetTestAnchorFromId(long value)
        {
            return MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<FeederTest>.Instance, value);
        }


        public override object Clone()
        {
            return new BgpOutOfOrderData(this);
        }

        /// <summary>
        /// Orders by TestId, then PeerId, then TimestampPrevious, then TimestampNew, moving on only
        /// when the earlier key ties. Prefix and IsEvent are not compared, so records that differ
        /// only in those return 0. Example: test 5 against test 7 is negative without looking at
        /// peers.
        /// </summary>
        public int CompareTo(BgpOutOfOrderData other)
        {
            int retorno = TestId.CompareTo(other.TestId);
            if (0 == retorno)
            {
                retorno = PeerId.CompareTo(other.PeerId);
                if (0 == retorno)
                {
                    retorno = TimestampPrevious.CompareTo(other.TimestampPrevious);
                    if (0 == retorno)
                    {
                        retorno = TimestampNew.CompareTo(other.TimestampNew);
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Base data first, then the BSON body; Read(BinaryReader) reads in the same order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        public override void Write(System.Collections.Generic.IDictionary<string, JsonObject> writer)
        {
            SerializationLinker<BgpOutOfOrderData>.SerializeJson(this, writer);
        }

        public override void Read(System.Collections.Generic.IDictionary<string, JsonObject> reader)
        {
            // In a class, this cannot be passed by ref, so a local holding the same reference is
            // handed to DeserializeJson to fill in.
            BgpOutOfOrderData data = this;
            SerializationLinker<BgpOutOfOrderData>.DeserializeJson(reader, ref data);
        }

        public bool Equals(BgpOutOfOrderData other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        #endregion

        #endregion
    }
}

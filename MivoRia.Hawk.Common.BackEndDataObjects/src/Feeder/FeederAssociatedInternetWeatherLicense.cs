/*
 * Holds one associated internet-weather license as an id, an internet service region id, an
 * internet service type id and a change date, filled from an entity record or from an id alone.
 * Binary reads and writes handle the base class state first and then this object's members as
 * Bson, while dictionary-based JSON goes through SerializationLinker for this type. Static helpers
 * pack a type and region pair into one integer and split it apart again. Equality compares members
 * through ObjectUtility, and validity only requires a positive Id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using DataObjectsEF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Represents <see cref="DataObjectsEF.AssociatedInternetWeatherLicense"/>
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false)]
    public class FeederAssociatedInternetWeatherLicense : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederAssociatedInternetWeatherLicense>, IKey, IName, IRandomize
    {
        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "FeederAssociatedInternetWeatherLicense.Version";


        private const string ClassName = "FeederAssociatedInternetWeatherLicense";

        private const string JsonKeyChangeDate = "CD";

        private const string JsonKeyId = "I";

        private const string JsonKeyInternetServiceRegionId = "ISR";

        private const string JsonKeyInternetServiceTypeId = "IST";


        [CPMember(JsonKey = JsonKeyId, RndMinValue = 1)]
        [DataMember]
        public int Id { get; set; }

        [CPMember(JsonKey = JsonKeyInternetServiceRegionId, RndMinValue = 1, RndMaxValue = 4)]
        [DataMember]
        public byte InternetServiceRegionId { get; set; }

        [CPMember(JsonKey = JsonKeyInternetServiceTypeId, RndMinValue = 1, RndMaxValue = 9)]
        [DataMember]
        public byte InternetServiceTypeId { get; set; }

        [CPMember(JsonKey = JsonKeyChangeDate)]
        [DataMember]
        public DateTime ChangeDate { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 7;

        public object Key => Id;

        public string Name => $"Associated Internet-Weather License #{Id}";


        /// <summary>
        /// Leaves every member at its default so that a deserializer or randomizer can fill it in
        /// afterwards.
        /// </summary>
        public FeederAssociatedInternetWeatherLicense()
        {
        }

        /// <summary>
        /// Copies the four stored columns one-to-one from the entity record.
        /// </summary>
        public FeederAssociatedInternetWeatherLicense(DataObjectsEF.AssociatedInternetWeatherLicense record)
        {
            Id = record.Id;
            InternetServiceRegionId = record.InternetServiceRegionId;
            InternetServiceTypeId = record.InternetServiceTypeId;
            ChangeDate = record.ChangeDate;
        }

        /// <summary>
        /// Only Id is set, so region and type stay 0 and ChangeDate stays DateTime.MinValue.
        /// </summary>
        public FeederAssociatedInternetWeatherLicense(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Passes this class's current version and randomize key along with the caller's version
        /// and parameters.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Puts the region in the thousands and the type in the units, so type 5 in region 3 gives
        /// 3005. Because both are bytes, the largest result is 255 * 1000 + 255 = 255255, and the
        /// type never reaches into the thousands.
        /// </summary>
        public static int GetInternetServiceTypeAndRegionPair(byte internetServiceTypeId, byte internetServiceRegionId)
        {
            return internetServiceRegionId * 1000 + internetServiceTypeId;
        }

        /// <summary>
        /// Reverses the packing by integer division and remainder, so 3005 gives region 3 and type
        /// 5.
        /// </summary>
        public static bool TryParseServiceTypeAndRegionPair(int internetServiceTypeAndRegionPair, out byte internetServiceTypeId, out byte internetServiceRegionId)
        {
            internetServiceRegionId = (byte)(internetServiceTypeAndRegionPair / 1000);
            internetServiceTypeId = (byte)(internetServiceTypeAndRegionPair % 1000);

            return internetServiceTypeId >= 0 && internetServiceRegionId >= 0;
        }

        public override void Write(BinaryWriter writer)
        {
            // The base state is written before the Bson body, and Read consumes them in the same
            // order, so the two methods must stay in step.
            base.Write(writer);

            JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            JsonObject.ReadBson(this, reader, true);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            SerializationLinker<FeederAssociatedInternetWeatherLicense>.SerializeJson(this, writer);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // A class cannot pass `this` by ref, so a local copy of the reference is passed
            // instead.
            var self = this;

            SerializationLinker<FeederAssociatedInternetWeatherLicense>.DeserializeJson(reader, ref self);
        }

        public bool Equals(FeederAssociatedInternetWeatherLicense other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        public bool IsDataValid()
        {
            // Region, type and date are not checked, so a record with only a positive Id counts as
            // valid.
            return Id > 0;
        }
    }
}

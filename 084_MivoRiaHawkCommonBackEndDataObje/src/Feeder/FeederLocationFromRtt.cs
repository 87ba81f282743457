/*
 * Carries one IP address's resolved location (continent, country, state and city ids), its
 * RTT-lookup flags and an active state as a serializable, randomizable feeder record. The second
 * constructor converts an entity-framework `LocationFromRtt` row into this record. The static
 * description helpers turn the country, state and city ids into monitor anchors through the
 * matching dictionary feeder jobs. Randomization and equality are driven by the `AutoMember`
 * attributes, with an extra rule after randomizing that anycast records have no location.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false, ProtoContractContext = "Internal")]
    public class FeederLocationFromRtt : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederLocationFromRtt>, IKey, IName,
            IIsActive, IRandomize
    {
        private const string ClassName = nameof(FeederLocationFromRtt);

        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "FeederLocationFromRtt.Version";

        /// <summary>
        /// Protobuf tags do not follow declaration order and are what serialized data is matched
        /// on, so a tag must stay with its property when members are reordered.
        /// </summary>
        [ProtoBuf.ProtoMember(10)]
        [AutoMember(RndHasValuePercentage = 90)]
        [DataMember]
        public AvailableContinent? ContinentId { get; set; }

        [ProtoBuf.ProtoMember(9)]
        [AutoMember(RndHasValuePercentage = 90,
                MonitorDisplayOverride = nameof(GetCountryDesc))]
        [DataMember]
        public short? CountryId { get; set; }

        [ProtoBuf.ProtoMember(3)]
        [AutoMember(RndHasValuePercentage = 90,
                MonitorDisplayOverride = nameof(GetCityDesc))]
        [DataMember]
        public int? CityId { get; set; }

        [ProtoBuf.ProtoMember(2)]
        [AutoMember]
        [DataMember]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Flags are excluded from randomization, so the anycast check in `Randomize` reads
        /// whatever flags were set beforehand.
        /// </summary>
        [ProtoBuf.ProtoMember(4)]
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public LocationFromRttFlags Flags { get; set; }

        [ProtoBuf.ProtoMember(1)]
        [AutoMember(RndMinValue = 1)]
        [DataMember]
        public int Id { get; set; }

        [ProtoBuf.ProtoMember(5)]
        [AutoMember(RndHasValuePercentage = 100)]
        [DataMember]
        public string IpAddress { get; set; }

        [ProtoBuf.ProtoMember(6)]
        [AutoMember]
        [DataMember]
        public int KilometersFromBoundary { get; set; }

        [ProtoBuf.ProtoMember(8)]
        [AutoMember(RndHasValuePercentage = 90,
                MonitorDisplayOverride = nameof(GetStateDesc))]
        [DataMember]
        public int? StateId { get; set; }

        /// <summary>
        /// Each flag test masks one bit of `Flags`. For example, `Flags` = 0x12 makes
        /// `IsTriangulation` and `IsMatchedPrefix` true and the other three false.
        /// </summary>
        public bool IsAnycast { get => (Flags & LocationFromRttFlags.IsAnycast) > 0; }
        public bool IsMatchedPrefix { get => (Flags & LocationFromRttFlags.IsMatchedPrefix) > 0; }
        public bool IsMaxMind { get => (Flags & LocationFromRttFlags.IsMaxMind) > 0; }
        public bool IsRouterHost { get => (Flags & LocationFromRttFlags.IsRouterHost) > 0; }
        public bool IsTriangulation { get => (Flags & LocationFromRttFlags.IsTriangulation) > 0; }

        public override byte CurrentVersion => CurrentVersionValue;

        [ProtoBuf.ProtoMember(7)]
        [AutoMember]
        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// `Key` is the boxed `Id`, and `Name` is the IP address, so the record is keyed by id
        /// while displaying and being looked up by address.
        /// </summary>
        public object Key => Id;

        public override bool SerializeUsingProtobuf => true;
        public string Name => IpAddress;

        [Flags]
        public enum LocationFromRttFlags
        {
            None = 0X00,
            IsAnycast = 0X01,
            IsTriangulation = 0X02,
            IsMaxMind = 0X04,
            IsRouterHost = 0X08,
            IsMatchedPrefix = 0X10,
        }

        public FeederLocationFromRtt()
        { }

        public FeederLocationFromRtt(LocationFromRtt locationFromRtt)
        {
            // The source continent id is cast to the enum only when present, so a missing
            // continent stays null.
            if (locationFromRtt.ContinentId.HasValue)
                ContinentId = (AvailableContinent)locationFromRtt.ContinentId.Value;

            CountryId = locationFromRtt.CountryId;
            ChangeDate = locationFromRtt.ChangeDate;
            CityId = locationFromRtt.CityId;
            // The source flag bits are cast straight to the enum, so the source values must keep
            // the same bit layout as `LocationFromRttFlags`.
            Flags = (LocationFromRttFlags)locationFromRtt.Flags;
            Id = locationFromRtt.Id;
            IpAddress = locationFromRtt.IpAddress;
            // Only a status type of 0 counts as active; every other status maps to inactive.
            IsActive = locationFromRtt.StatusTypeId == 0;
            KilometersFromBoundary = locationFromRtt.KilometersFromBoundary;
            StateId = locationFromRtt.StateId;
        }

        public FeederLocationFromRtt(FeederLocationFromRtt locationFromRtt) : base(locationFromRtt)
        { }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters,
                CurrentVersionValue, RandomizeVersionKey));
        }

        public static string GetCityDesc(int? value) => GetDesc(value, FeederCountryStateCityJob.Instance);

        public static string GetCountryDesc(short? value) => GetDesc(value, FeederCountryJob.Instance);

        public static string GetStateDesc(int? value) => GetDesc(value, FeederCountryStateJob.Instance);

        /// <summary>
        /// Builds a monitor anchor for the feeder job and the id widened to long. The label is the
        /// name found in that job for the id, or the id's own text when the job is null or has no
        /// such entry. A null id gives null rather than an anchor.
        /// </summary>
        private static string GetDesc<T, V>(T? value, DictionaryFeederJob<T, V> feederJob)
            where T : struct
            where V : class, IName, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, new()
        {
            if (value.HasValue)
                return (MonitorQuerySingleton.GetMonitorAnchor(
                    feederJob, Convert.ToInt64(value.Value), feederJob?[value.Value]?.Name
                    ?? value.Value.ToString()));
            else
                return (null);
        }

        public object Clone(FeederLocationFromRtt locationFromRtt) => new FeederLocationFromRtt(locationFromRtt);

        public bool Equals(FeederLocationFromRtt locationFromRtt) => ObjectUtility.AutoMemberEquals(this, locationFromRtt);

        /// <summary>
        /// The base randomization runs first, so any location ids it assigns are then cleared for
        /// anycast records. This keeps generated data consistent with `TryGetLocation`, which
        /// rejects anycast addresses.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            if (IsAnycast)
            {
                CityId = null;
                StateId = null;
                CountryId = null;
                ContinentId = null;
            }
        }

        /// <summary>
        /// A record is valid only with a positive id and a non-empty IP address; location fields
        /// may all be null.
        /// </summary>
        public bool IsDataValid() => Id > 0 && !string.IsNullOrEmpty(IpAddress);
    }
}

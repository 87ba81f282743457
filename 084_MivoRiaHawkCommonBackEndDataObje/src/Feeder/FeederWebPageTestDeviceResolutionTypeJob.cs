/*
 * Defines a versioned, serializable data object for a WebPageTest device resolution type (id,
 * name, width, height, creation date) and the feeder job that loads these records. The object can
 * be built from the WptDeviceResolutionType entity. It supports binary and JSON serialization,
 * equality across its auto members, and a validity check. The job reads the entity set either in
 * full or as a delta bounded by CreateDate. It reports CreateDate back as each item's change date,
 * so the field that filters deltas is also the one used to track progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Feeder.Results;
using MivoRia.Hawk.Common.Feeder.Results.CPSqlExpress;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract, CPDataContract(AllowByteKeySerialization = false)]
    public class FeederWebPageTestDeviceResolutionType : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederWebPageTestDeviceResolutionType>, IKey, IName, IRandomize
    {
        private const string ClassName = "FeederWebPageTestDeviceResolutionType";
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = ClassName + ".Version";

        [CPMemberAttribute(RndMinValue = 1), DataMember]
        public byte Id { get; set; }
        [CPMemberAttribute(RndHasValuePercentage = 100), DataMember]
        public string Name { get; set; }
        [CPMemberAttribute, DataMember]
        public short Width { get; set; }
        [CPMemberAttribute, DataMember]
        public short Height { get; set; }
        [CPMemberAttribute, DataMember]
        public DateTime CreateDate { get; set; }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        public override int DictionaryCapacity { get { return 19; } }

        /// <summary>
        /// The byte Id, boxed as object, is the lookup key.
        /// </summary>
        public object Key { get => Id; }

        public FeederWebPageTestDeviceResolutionType()
        {

        }

        /// <summary>
        /// Copies the five values field by field from the entity. A null argument throws
        /// NullReferenceException on the first access.
        /// </summary>
        public FeederWebPageTestDeviceResolutionType(WptDeviceResolutionType deviceResolutionType)
        {
            Id = deviceResolutionType.Id;
            Name = deviceResolutionType.Name;
            Width = deviceResolutionType.Width;
            Height = deviceResolutionType.Height;
            CreateDate = deviceResolutionType.CreateDate;
        }

        public FeederWebPageTestDeviceResolutionType(byte id)
        {
            Id = id;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #region IBinarySerializable
        /// <summary>
        /// Base state is written before the BSON body. Read below must consume the stream in the
        /// same order, or the base fields and the BSON payload will be misaligned.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer, false, 4);
        }
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, false);
        }
        #endregion
        #region IJsonSerializable
        public override void Write(IDictionary<string, JsonObject> writer) =>
            SerializationLinker<FeederWebPageTestDeviceResolutionType>.SerializeJson(this, writer);
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // A local copy is needed because `this` in a class cannot be passed by ref.
            FeederWebPageTestDeviceResolutionType tmp = this;
            SerializationLinker<FeederWebPageTestDeviceResolutionType>.DeserializeJson(reader, ref tmp);
        }
        #endregion

        public bool Equals(FeederWebPageTestDeviceResolutionType other) => ObjectUtility.AutoMemberEquals(this, other);

        /// <summary>
        /// Id must be 1 to 255, since a byte rules out negatives and 0 fails the test. Name must be
        /// non-null and non-empty. For example, Id 3 with Name "" is invalid. Width, Height and
        /// CreateDate are not checked.
        /// </summary>
        public bool IsDataValid()
        {
            return Id > 0
                && !string.IsNullOrEmpty(Name);
        }
    }

    public class FeederWebPageTestDeviceResolutionTypeJob : FeederGenericJob<byte, FeederWebPageTestDeviceResolutionType, WptDeviceResolutionType>
    {
        public const string ClassName = "FeederWebPageTestDeviceResolutionTypeJob";

        public static FeederWebPageTestDeviceResolutionTypeJob Instance { get; private set; }
        /// <summary>
        /// The three flags are OR-ed together, so the feed targets all three receiver groups at
        /// once.
        /// </summary>
        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed { get { return FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt; } }

        public FeederWebPageTestDeviceResolutionTypeJob()
            : base(false)
        {
            ObjectType = AvailableObjectType.WptDeviceResolutionType;
        }

        public override IQueryable<WptDeviceResolutionType> GetFullFeederQuery(IHawkDataContext dataContext)
        {
            IQueryable<WptDeviceResolutionType> query = dataContext.WptDeviceResolutionType;

            // This is an identity projection: every row is returned with no filter.
            return query.Select(c => c);
        }

        public override IQueryable<WptDeviceResolutionType> GetDeltaFeederQuery(IHawkDataContext dataContext, DateTime maxChangeDatePrevUtcPlusBuffer, DateTime utcQueryEnd)
        {
            IQueryable<WptDeviceResolutionType> query = dataContext.WptDeviceResolutionType;

            // The window is half-open. A row created exactly at utcQueryEnd is excluded here,
            // while one at maxChangeDatePrevUtcPlusBuffer is included. Only CreateDate is tested,
            // so a row enters a delta solely by when it was created.
            return query.Where(c => c.CreateDate >= maxChangeDatePrevUtcPlusBuffer
                                    && c.CreateDate < utcQueryEnd);
        }

        /// <summary>
        /// Returns the same column the delta query filters on, keeping the tracked change date
        /// consistent with the selection window.
        /// </summary>
        protected override DateTime GetChangeDate(FeederWebPageTestDeviceResolutionType value)
        {
            return value.CreateDate;
        }
    }
}

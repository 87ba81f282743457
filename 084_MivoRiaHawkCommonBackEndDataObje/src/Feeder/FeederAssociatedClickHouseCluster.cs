/*
 * Holds one link from a ClickHouse cluster and database to an object type and optional object id,
 * with its change date and active flag, and serializes it through DataContract and protobuf. It is
 * built from an AssociatedClickHouseCluster record, or copied through the base class. Version 1 is
 * reported as current, and GetVersionParameters ties randomization parameters to that version.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract, CPDataContract(AllowByteKeySerialization = false, AllowProtoBufSerialization = true, ProtoContractContext = "Internal")]
    [ProtoContract]
    public class FeederAssociatedClickHouseCluster : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederAssociatedClickHouseCluster>, IKey, IIsActive
    {
        #region constants
        public const string ClassName = "FeederAssociatedClickHouseCluster";
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// Evaluates to "FeederAssociatedClickHouseCluster.Version", the key passed with the
        /// current version to RandomizeUtility.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + "." + "Version";
        #endregion

        #region ctor
        public FeederAssociatedClickHouseCluster()
        {
        }

        /// <summary>
        /// Copies the record field by field; the enum casts keep each numeric id as it is, even
        /// values the enums do not name.
        /// </summary>
        public FeederAssociatedClickHouseCluster(AssociatedClickHouseCluster data)
        {
            Id = data.Id;
            ClickHouseClusterId = data.ClickHouseClusterId;
            ClickHouseDatabase = (ClickHouseDatabaseType)data.ClickHouseDatabaseId;
            ObjectTypeId = (AvailableObjectType)data.ObjectTypeId;
            ObjectId = data.ObjectId;
            ChangeDate = data.ChangeDate;
            // Only status 0 counts as active, so a status of 1 gives IsActive false.
            IsActive = data.StatusTypeId == 0;
        }

        /// <summary>
        /// Copies through the base class; no member is set here.
        /// </summary>
        public FeederAssociatedClickHouseCluster(FeederAssociatedClickHouseCluster copyFrom)
            : base(copyFrom)
        {
        }
        #endregion

        #region public properties
        /// <summary>
        /// Protobuf tags 1 to 7 identify the members on the wire, so renumbering one breaks reading
        /// data already written. A random minimum of 1 here and on the next two members matches the
        /// positive checks in IsDataValid.
        /// </summary>
        [AutoMember(RndMinValue = 1), DataMember, ProtoMember(1)]
        public int Id 
        { 
            get; 
            set; 
        }

        [AutoMember(RndMinValue = 1), DataMember, ProtoMember(2)]
        public short ClickHouseClusterId 
        { 
            get; 
            set; 
        }

        [AutoMember(RndMinValue = 1), DataMember, ProtoMember(3)]
        public AvailableObjectType ObjectTypeId 
        { 
            get; 
            set; 
        }

        [AutoMember, DataMember, ProtoMember(4)]
        public ClickHouseDatabaseType ClickHouseDatabase
        {
            get;
            set;
        }

        [AutoMember, DataMember, ProtoMember(5)]
        public long? ObjectId
        {
            get;
            set;
        }

        [AutoMember, DataMember, ProtoMember(6)]
        public DateTime ChangeDate
        {
            get;
            set;
        }

        [AutoMember, DataMember, ProtoMember(7)]
        public bool IsActive
        {
            get;
            set;
        }

        public override bool SerializeUsingProtobuf => true;
        public override byte CurrentVersion => CurrentVersionValue;

        public object Key => Id;
        #endregion

        #region public methods
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public bool Equals(FeederAssociatedClickHouseCluster other) => ObjectUtility.AutoMemberEquals(this, other);
        /// <summary>
        /// All three must be positive: Id 5, cluster 0 and object type 3 fail on the cluster.
        /// </summary>
        public bool IsDataValid() => Id > 0 && ClickHouseClusterId > 0 && ObjectTypeId > 0;
        #endregion
    }
}

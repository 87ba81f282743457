namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.DataObjectsEF;
    using ProtoBuf;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Data Hotel object of AssociatedInternetWeatherServicePoint
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false, AllowProtoBufSerialization = true, ProtoContractContext = "Internal")]
    [ProtoContract]
    public class FeederAssociatedInternetWeatherServicePoint : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederAssociatedInternetWeatherServicePoint>, IKey, IIsActive, IMonitorHeaderContentFooterPivoted
    {
        /// <summary>
        /// The class name const
        /// </summary>
        public const string ClassName = "FeederAssociatedInternetWeatherServicePoint";

        /// <summary>
        /// The current version value const
        /// </summary>
        public const byte CurrentVersionValue = (byte)0x02;

        /// <summary>
        /// The randomize version key const
        /// </summary>
        public const string RandomizeVersionKey = "FeederAssociatedInternetWeatherServicePoint.Version";

        /// <summary>
        /// Gets or sets the identifier
        /// </summary>
        /// <value>The identifier</value>
        [DataMember]
        [ProtoMember(1)]
        [AutoMember(RndMinValue = 1)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the associated web monitoring division identifier
        /// </summary>
        /// <value>The associated web monitoring division identifier</value>
        [DataMember]
        [ProtoMember(2)]
        [AutoMember(RndMinValue = 1)]
        public long DivisionId { get; set; }

        /// <summary>
        /// Gets or sets the id of the audience service
        /// </summary>
        /// <value>
        /// The id of the audience service
        /// </value>
        [DataMember]
        [ProtoMember(3)]
        [AutoMember(RndMinValue = 1)]
        public int ServiceId { get; set; }

        /// <summary>
        /// Gets or sets the change date.
        /// </summary>
        /// <value>
        /// The change date.
        /// </value>
        [DataMember]
        [ProtoMember(6)]
        [AutoMember]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [ProtoMember(8)]
        [AutoMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the type of object.
        /// </summary>
        /// <value>
        /// The type of object.
        /// </value>
        [DataMember]
        [ProtoMember(9)]
        [AutoMember(Version = 2, RndMinValue = (long)17, RndMaxValue = (long)18)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// Gets or sets the object identifier.
        /// </summary>
        /// <value>
        /// The object identifier.
        /// </value>
        [DataMember]
        [ProtoMember(10)]
        [AutoMember(Version = 2, RndMinValue = (long)0, RndMaxValue = (long)2147483647)]
        public long ObjectId { get; set; }

        /// <summary>
        /// Gets a value indicating whether [serialize using protobuf].
        /// </summary>
        /// <value>
        /// <c>true</c> if [serialize using protobuf]; otherwise, <c>false</c>.
        /// </value>
        public override bool SerializeUsingProtobuf => true;

        /// <summary>
        /// Gets the current version.
        /// </summary>
        /// <value>
        /// The current version.
        /// </value>
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Gets the key.
        /// </summary>
        public object Key => Id;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeederAssociatedInternetWeatherServicePoint"/> class.
        /// </summary>
        public FeederAssociatedInternetWeatherServicePoint()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeederAssociatedInternetWeatherServicePoint"/> class.
        /// </summary>
        /// <param name="data">Object state.</param>
        public FeederAssociatedInternetWeatherServicePoint(AssociatedInternetWeatherServicePoint data)
        {
            // Copies the entity field by field, so any member added to this class must also be
            // mapped here or it keeps its default.
            Id = data.Id;
            ObjectTypeId = data.ObjectTypeId;
            // A null source ObjectId is stored as 0, which IsDataValid treats as no object link.
            ObjectId = data.ObjectId ?? 0;
            DivisionId = data.DivisionId;
            ServiceId = data.ServiceId;
            ChangeDate = data.ChangeDate;
            // Only a StatusTypeId of 0 counts as active; every other status maps to inactive.
            IsActive = data.StatusTypeId == 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeederAssociatedInternetWeatherServicePoint"/> class.
        /// </summary>
        /// <param name="copyFrom">The copy from.</param>
        public FeederAssociatedInternetWeatherServicePoint(FeederAssociatedInternetWeatherServicePoint copyFrom)
            :
            base(copyFrom)
        {
        }

        /// <summary>
        /// Gets the randomize parameters for the given version.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Randomize parameters</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to the shared utility with this class's current version and version key,
            // so randomized instances only use members whose AutoMember Version applies to the
            // requested version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Determines whether the specified <see cref="FeederAssociatedInternetWeatherServicePoint" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="FeederAssociatedInternetWeatherServicePoint" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="FeederAssociatedInternetWeatherServicePoint" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(FeederAssociatedInternetWeatherServicePoint other)
        {
            // Equality compares the AutoMember properties, so a property without AutoMember is
            // ignored here and two records differing only in it are equal.
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// Determines whether this instance is data valid.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is data valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDataValid()
        {
            // Valid only with a positive Id plus either a positive DivisionId or a positive
            // ObjectId whose type is 17 or 18. For example Id 5, DivisionId 0, ObjectId 9, type 17
            // passes, while the same record with type 16 fails. These are the same two type values
            // the version 2 randomizer produces.
            return Id > 0 && (DivisionId > 0 || (ObjectId > 0 && (ObjectTypeId == 17 || ObjectTypeId == 18)));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Represents on associated ISO and exclusion criteria to dictate where the override should apply.
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false)]
    public class FeederAssociatedInternetServiceOverride : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederAssociatedInternetServiceOverride>, IKey, IName, IRandomize, IIsActive
    {
        #region Constants
        private const string ClassName = "FeederAssociatedInternetServiceOverride";

        /// <summary>
        /// The current version value.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Version Key for using the RandomizeVersioning.GetVersionParameters( ) API
        /// </summary>
        public const string RandomizeVersionKey = "FeederAssociatedInternetServiceOverride.Version";
        #endregion

        #region Properties

        /// <summary>
        /// The id of the <see cref="AssociatedInternetServiceOverride"/>
        /// </summary>
        [CPMember(RndMinValue = 1)]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The InternetServiceOverrideId that further describes how the override will be applied.
        /// </summary>
        [CPMember]
        [DataMember]
        public int InternetServiceOverrideId { get; set; }

        /// <summary>
        /// The Internet Service that this override will apply to.
        /// </summary>
        [CPMember]
        [DataMember]
        public short InternetServiceId { get; set; }

        /// <inheritdoc />
        [CPMember]
        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// Used to track when this data was created
        /// </summary>
        [CPMember]
        [DataMember]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Used to track when this data changes
        /// </summary>
        [CPMember]
        [DataMember]
        public DateTime ChangeDate { get; set; }

        /// <inheritdoc />
        public override byte CurrentVersion => CurrentVersionValue;

        /// <inheritdoc/>
        public override int DictionaryCapacity => 19;

        #endregion
        #region IKey

        /// <inheritdoc />
        public object Key => this.Id;

        #endregion

        #region IName
        /// <inheritdoc />
        public string Name => $"Associated Override #{this.Id}";

        #endregion

        #region Constructors
        /// <summary>
        /// Empty constructor for using auto-serialization 
        /// </summary>
        public FeederAssociatedInternetServiceOverride()
        {

        }

        /// <summary>
        /// Construct an instance of this class using an EF <paramref name="serviceOverride"/> data object.
        /// </summary>
        /// <param name="serviceOverride"><inheritdoc cref="AssociatedInternetServiceOverride" path="/summary"/></param>
        public FeederAssociatedInternetServiceOverride(AssociatedInternetServiceOverride serviceOverride)
        {
            // Copied straight from the EF record; Id is the dictionary key (see Key), so it must
            // stay in step with the database row.
            Id = serviceOverride.Id;
            // Only a StatusTypeId of exactly 0 counts as active here; every other status value,
            // including any unknown one, yields an inactive override.
            IsActive = serviceOverride.StatusTypeId == 0;

            InternetServiceOverrideId = serviceOverride.InternetServiceOverrideId;
            InternetServiceId = serviceOverride.InternetServiceId;
            ChangeDate = serviceOverride.ChangeDate;
            // CreateDate and ChangeDate are copied unchanged, so they carry the same DateTime kind
            // the EF record supplied.
            CreateDate = serviceOverride.CreateDate;
        }

        /// <inheritdoc />
        public FeederAssociatedInternetServiceOverride(int id)
        {
            // Only the key is set; every other member keeps its default, so IsActive is false and
            // the dates are DateTime.MinValue.
            this.Id = id;
        }
        #endregion


        #region Static Methods

        /// <summary>
        /// Called by outside version management to produce random property values for testing
        /// </summary>
        /// <inheritdoc cref="IRandomize.Randomize(IDictionary{string,RandomizeParameter})" />
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters )
        {
            // Delegates to the shared helper, keyed by RandomizeVersionKey, so test randomization
            // can produce data for this class's current version.
            var allowVersions = RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
            return allowVersions;
        }
        #endregion

        #region BaseVersionDataAutoMember overrides         
        /// <inheritdoc/>
        public override void Write( BinaryWriter writer )
        {
            // The base data must be written before the BSON body; Read consumes the two in the
            // same order, and swapping either side misreads the stream.
            base.Write( writer );
            JsonObject.WriteBson( this, writer, true );
        }

        /// <inheritdoc/>
        public override void Read( BinaryReader reader )
        {
            base.Read( reader );
            // Mirrors Write: base fields first, then the BSON body for this object.
            JsonObject.ReadBson( this, reader, true );
        }

        /// <inheritdoc/>
        public override void Write( IDictionary<string, JsonObject> writer )
        {
            SerializationLinker<FeederAssociatedInternetServiceOverride>.SerializeJson( this, writer );
        }

        /// <inheritdoc/>
        public override void Read( IDictionary<string, JsonObject> reader )
        {
            FeederAssociatedInternetServiceOverride value = this;
            // DeserializeJson takes the target by ref, so a local copy of this is passed; the
            // fields are filled on this same instance.
            SerializationLinker<FeederAssociatedInternetServiceOverride>.DeserializeJson( reader, ref value );
        }

        #endregion
        #region IEquatable

        /// <inheritdoc/>
        public bool Equals(FeederAssociatedInternetServiceOverride other)
        {
            // Equality compares the auto-serialized members, so two copies built from the same
            // record compare equal.
            return ObjectUtility.AutoMemberEquals( this, other );
        }
        #endregion

        /// <inheritdoc />
        public bool IsDataValid()
        {
            // Only the key is checked; an Id of 0 or below marks an instance that was never loaded
            // from a record.
            return Id > 0;
        }
    }
}

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.DataObjectsEF;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// This is the feeder object class that represents Wpt Connection Types objects.
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false)]
    public class FeederWebPageTestConnectionType : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederWebPageTestConnectionType>, IKey, IName, IIsActive, IRandomize
    {
        /// <summary>
        /// Name of the class.
        /// </summary>
        private const string ClassName = "FeederWebPageTestConnectionType";

        /// <summary>
        /// Current version created.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// The public version randomizer key for the FeederWebPageTestConnectionType class.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// The unique identifying tag to associate to the FeederWebPageTestConnectionType.
        /// </summary>
        [DataMember]
        [CPMember(RndMinValue = 1)]
        public int Id { get; set; }

        /// <summary>
        /// The name of the connection type.
        /// </summary>
        [DataMember]
        [CPMember(RndHasValuePercentage = 100)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the upload speed.
        /// </summary>
        /// <value>
        /// The upload speed.
        /// </value>
        [DataMember]
        [CPMember]
        public int UploadSpeed { get; set; }

        /// <summary>
        /// Gets or sets the download speed.
        /// </summary>
        /// <value>
        /// The download speed.
        /// </value>
        [DataMember]
        [CPMember]
        public int DownloadSpeed { get; set; }

        /// <summary>
        /// Gets or sets the round trip time.
        /// </summary>
        /// <value>
        /// The round trip time.
        /// </value>
        [DataMember]
        [CPMember]
        public short RoundTripTime { get; set; }

        /// <summary>
        /// The change date.
        /// </summary>
        [DataMember]
        [CPMember]
        public DateTime ChangedDate { get; set; }

        /// <summary>
        /// Gets or sets the SaaS enabled.
        /// </summary>
        /// <value>
        /// The SaaS enabled.
        /// </value>
        [DataMember]
        [CPMember]
        public bool SaasEnabled { get; set; }

        /// <summary>
        /// This type should be active.
        /// </summary>
        [DataMember]
        [CPMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets the current version value.
        /// </summary>
        /// <returns></returns>
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Gets the value for the dictionary capacity.
        /// </summary>
        public override int DictionaryCapacity
        {
            get
            {
                // The capacity is a fixed 19 and does not follow the number of members.
                int sum = 19;

                return sum;
            }
        }

        /// <summary>
        /// Gets the key for this object.
        /// </summary>
        public object Key
        {
            get
            {
                // The boxed Id is the dictionary key, so a later Add with the same Id collides
                // with the earlier entry.
                return Id;
            }
        }

        public FeederWebPageTestConnectionType() { }

        /// <summary>
        /// Maps a database row; unlike the browser type, IsActive is always true because the row
        /// carries no status to read.
        /// </summary>
        public FeederWebPageTestConnectionType(WptConnectionType connectionType)
        {
            Id = connectionType.Id;
            Name = connectionType.Name;
            UploadSpeed = connectionType.UploadSpeed;
            DownloadSpeed = connectionType.DownloadSpeed;
            RoundTripTime = connectionType.RoundTripTime;
            ChangedDate = connectionType.ChangeDate;
            SaasEnabled = connectionType.SaasEnabled;
            IsActive = true;
        }

        /// <summary>
        /// Constructor to get the feeder type by id passing the id tag.
        /// </summary>
        /// <param name="id">The unique id tag to find by.</param>
        public FeederWebPageTestConnectionType(int id)
        {
            // An id-only placeholder with IsActive false and a null Name; it stands for a deleted
            // row.
            Id = id;
        }

        /// <summary>
        /// Sets all the random parameters for the FeederWebPageTestConnectionType class.
        /// </summary>
        /// <param name="version">The version of the FeederWebPageTestConnectionType class to use for the parameters.</param>
        /// <param name="parameters">The dictionary of random parameters.</param>
        /// <returns>The modified dictionary of random parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Writes this object to a stream.
        /// </summary>
        /// <param name="writer">The binary writer to write our object into.</param>
        public override void Write(BinaryWriter writer)
        {
            // The base versioned header comes first, and Read must consume it in the same order.
            base.Write(writer);
            JsonObject.WriteBson(this, writer);
        }

        /// <summary>
        /// Reads this object from a stream.
        /// </summary>
        /// <param name="reader">The binary reader to read our object from.</param>
        public override void Read(BinaryReader reader)
        {
            // Mirrors Write: the base header is read before the BSON body.
            base.Read(reader);
            JsonObject.ReadBson(this, reader);
        }

        /// <summary>
        /// Writes this object to an IBinaryWriter.
        /// </summary>
        /// <param name="writer">The IBinaryWriter to write our object into.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            SerializationLinker<FeederWebPageTestConnectionType>.SerializeJson(this, writer);
        }

        /// <summary>
        /// Reads this object from an IBinaryReader.
        /// </summary>
        /// <param name="reader">The IBinaryReader to read our object from.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // DeserializeJson takes a ref, so the value goes through a local that starts as this.
            FeederWebPageTestConnectionType value = this;
            SerializationLinker<FeederWebPageTestConnectionType>.DeserializeJson(reader, ref value);
        }

        /// <summary>
        /// Determines if this object equals the given object.
        /// </summary>
        /// <param name="other">The other object we are checking.</param>
        /// <returns>Whether they are the same or not.</returns>
        public bool Equals(FeederWebPageTestConnectionType other)
        {
            // Compares every auto member, including ChangedDate and the speeds.
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// Specifies whether this object is valid.
        /// </summary>
        /// <returns>Whether this object is valid or not.</returns>
        public bool IsDataValid()
        {
            // An inactive entry with no name is still valid, so id-only deletion placeholders
            // pass; an active one needs a Name.
            return Id > 0 && (!IsActive || !string.IsNullOrEmpty(Name));
        }
    }
}

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Log;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Common.Server.Feeder;
    using MivoRia.Hawk.Common.DataObjectsEF;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// This is the feeder object class that represents Wpt Browser Types objects.
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false)]
    public class FeederWebPageTestBrowserType : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederWebPageTestBrowserType>, IKey, IName, IIsActive, IRandomize
    {
        /// <summary>
        /// Name of the class.
        /// </summary>
        private const string ClassName = "FeederWebPageTestBrowserType";

        /// <summary>
        /// Current version created.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// The public version randomizer key for the FeederWebPageTestBrowserType class.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// The unique identifying tag to associate to the FeederWebPageTestBrowserType.
        /// </summary>
        [DataMember]
        [CPMember(RndMinValue = 1)]
        public int Id { get; set; }

        /// <summary>
        /// The name of the browser type.
        /// </summary>
        [DataMember]
        [CPMember(RndHasValuePercentage = 100)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the WPT.
        /// </summary>
        /// <value>
        /// The name of the WPT.
        /// </value>
        [DataMember]
        [CPMember]
        public string WptName { get; set; }

        /// <summary>
        /// The change date.
        /// </summary>
        [DataMember]
        [CPMember]
        public DateTime ChangedDate { get; set; }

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
                // The capacity is a fixed 19 and does not follow the number of members, so it is
                // not updated when a property is added.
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
                // The key is the boxed Id, so two objects with the same Id collide in the job's
                // dictionary and the later Add decides which one is kept.
                return Id;
            }
        }

        public FeederWebPageTestBrowserType() { }

        /// <summary>
        /// Maps a database row into the feed shape; only the Active status maps to IsActive true,
        /// and every other status id maps to false.
        /// </summary>
        public FeederWebPageTestBrowserType(WptBrowserType browserType)
        {
            Id = browserType.Id;
            Name = browserType.Name;
            WptName = browserType.WptName;
            ChangedDate = browserType.ChangeDate;
            // The cast to sbyte matters because StatusTypeId on the row is compared as a signed
            // byte; comparing against the raw enum value would not match.
            IsActive = (browserType.StatusTypeId == (sbyte)AvailableStatusType.Active);
        }

        /// <summary>
        /// Constructor to get the feeder type by id passing the id tag.
        /// </summary>
        /// <param name="id">The unique id tag to find by.</param>
        public FeederWebPageTestBrowserType(int id)
        {
            // Builds a placeholder that carries only the Id, with a null Name and IsActive false;
            // the job uses it to mark a deleted row in a delta feed.
            Id = id;
        }

        /// <summary>
        /// Sets all the random parameters for the FeederWebPageTestBrowserType class.
        /// </summary>
        /// <param name="version">The version of the FeederWebPageTestBrowserType class to use for the parameters.</param>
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
            // The base writes its versioned header first, and Read must consume it in the same
            // order before the BSON body.
            base.Write(writer);
            JsonObject.WriteBson(this, writer);
        }

        /// <summary>
        /// Reads this object from a stream.
        /// </summary>
        /// <param name="reader">The binary reader to read our object from.</param>
        public override void Read(BinaryReader reader)
        {
            // Mirrors Write: the base header is read before the BSON body, and swapping the two
            // would misalign the stream.
            base.Read(reader);
            JsonObject.ReadBson(this, reader);
        }

        /// <summary>
        /// Writes this object to an IBinaryWriter.
        /// </summary>
        /// <param name="writer">The IBinaryWriter to write our object into.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            SerializationLinker<FeederWebPageTestBrowserType>.SerializeJson(this, writer);
        }

        /// <summary>
        /// Reads this object from an IBinaryReader.
        /// </summary>
        /// <param name="reader">The IBinaryReader to read our object from.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // DeserializeJson takes a ref, so the value goes through a local that starts as this,
            // filling the current instance.
            FeederWebPageTestBrowserType value = this;
            SerializationLinker<FeederWebPageTestBrowserType>.DeserializeJson(reader, ref value);
        }

        /// <summary>
        /// Determines if this object equals the given object.
        /// </summary>
        /// <param name="other">The other object we are checking.</param>
        /// <returns>Whether they are the same or not.</returns>
        public bool Equals(FeederWebPageTestBrowserType other)
        {
            // Compares every auto member, ChangedDate included, so two rows that differ only in
            // change time are not equal.
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// Specifies whether this object is valid.
        /// </summary>
        /// <returns>Whether this object is valid or not.</returns>
        public bool IsDataValid()
        {
            // An id-only placeholder fails here because its Name is null, unlike the connection
            // type, which accepts an inactive entry without a name.
            return Id > 0 && !string.IsNullOrEmpty(Name);
        }
    }
}

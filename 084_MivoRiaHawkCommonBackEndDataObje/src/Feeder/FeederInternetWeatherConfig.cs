/*
 * Carries a feeder copy of an InternetWeatherConfig entity: the owning object's type and id, an
 * active flag, and the create and change times, keyed and named by Id. The entity constructor
 * turns the status byte into IsActive. Binary Write runs the base Write before writing the object
 * as BSON, and Read consumes the data in the same order. Dictionary reads and writes go through
 * SerializationLinker. Validity requires only a positive Id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false)]
    public class FeederInternetWeatherConfig : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederInternetWeatherConfig>, IKey, IName, IRandomize, IIsActive
    {
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// Key passed with the version to RandomizeUtility when version parameters are picked.
        /// </summary>
        public const string RandomizeVersionKey = "FeederInternetWeatherConfig.Version";

        private const string ClassName = "FeederInternetWeatherConfig";

        /// <summary>
        /// Id
        /// </summary>
        [CPMember(RndMinValue = 1)]
        [DataMember]
        public int Id { get; set; }
        [CPMember]
        [DataMember]
        public AvailableObjectType ObjectTypeId { get; set; }
        [CPMember]
        [DataMember]
        public long ObjectId { get; set; }
        [CPMember]
        [DataMember]
        public bool IsActive { get; set; }
        [CPMember]
        [DataMember]
        public System.DateTime CreateDate { get; set; }
        [CPMember]
        [DataMember]
        public System.DateTime ChangeDate { get; set; }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get
            {
                return 19;
            }
        }

        /// <summary>
        /// Returns the fixed unique identifier.
        /// </summary>
        public object Key { get { return Id; } }

        /// <summary>
        /// Returns the name of the object.
        /// </summary>
        public string Name
        {
            // Built from Id alone, so Id 7 gives "Config #7".
            get { return $"Config #{Id}"; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="FeederInternetWeatherConfig"/> class.
        /// </summary>
        public FeederInternetWeatherConfig() 
        {
        }
        
        public FeederInternetWeatherConfig(InternetWeatherConfig internetServiceOverrideType)
        {
            Id = internetServiceOverrideType.Id;
            ObjectId = internetServiceOverrideType.ObjectId;
            // The cast is unchecked, so a type id with no enum member is kept as its raw number.
            ObjectTypeId = (AvailableObjectType)internetServiceOverrideType.ObjectTypeId;
            // True only when the status byte equals the Active value; every other status yields an
            // inactive config.
            IsActive = internetServiceOverrideType.StatusTypeId == (byte)AvailableStatusType.Active;
            ChangeDate = internetServiceOverrideType.ChangeDate;
            CreateDate = internetServiceOverrideType.CreateDate;
        }

        /// <summary>
        /// Sets only Id; the other members keep their defaults (0, false, DateTime.MinValue).
        /// </summary>
        public FeederInternetWeatherConfig(int id)
        {
            Id = id;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Forwards the requested version and parameters together with this type's current
            // version and randomize key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #region BaseVersionedDataAutoMember
        /// <summary>
        /// Inheritable ability to Write all member data through an BinaryWriter.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer, false, CurrentVersion);
        }

        /// <summary>
        /// Inheritable ability to Read all member data from an BinaryReader.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // The base data is read first because Write put it before the BSON block; changing the
            // order on one side only would misread the stream.
            base.Read(reader);
            JsonObject.ReadBson(this, reader);
        }

        #endregion BaseVersionedDataAutoMember

        #region BaseVersionedData

        public override void Write(IDictionary<string, JsonObject> writer) => SerializationLinker<FeederInternetWeatherConfig>.SerializeJson(this, writer);

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // A class cannot pass this by ref, so a local copy is passed instead; if the linker
            // assigns a new instance to item, this object keeps whatever was set on it before.
            var item = this;
            SerializationLinker<FeederInternetWeatherConfig>.DeserializeJson(reader, ref item);
        }
        #endregion BaseVersionedData

        #region IEquatable<FeederInternetWeatherConfig>

        public bool Equals(FeederInternetWeatherConfig other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }
        #endregion IEquatable<FeederInternetWeatherConfig>


        #region IDataValidator

        public bool IsDataValid()
        {
            // Zero or negative is rejected, so an instance from the parameterless constructor,
            // with Id 0, is invalid until an Id is set.
            if (Id <= 0)
                return false;

            return true;
            
        }
        #endregion IDataValidator
    }
}

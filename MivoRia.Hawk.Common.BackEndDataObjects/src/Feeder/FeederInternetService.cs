/*
 * Represents one internet service: its id, its name, an optional parent service id, the provider,
 * the service type, the active flag, the create and change dates and a list of detail entries. It
 * is built from an entity row, copied through the base class, or started from an id, and detail
 * rows are appended later one at a time. Binary serialization writes the base state and then Bson,
 * and dictionary JSON goes through SerializationLinker. Equality is member-wise through
 * ObjectUtility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataObjectsEF = MivoRia.Hawk.Common.DataObjectsEF;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{

    /// <summary>
    /// Represents internet service.
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false, AllowProtoBufSerialization = true, ProtoContractContext = "Internal")]
    public class FeederInternetService : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederInternetService>, IName, IKey, IIsActive, IRandomize
    {

        public const byte CurrentVersionValue = 3;

        public const string RandomizeVersionKey = "FeederInternetService.Version";


        private const string ClassName = "FeederInternetService";

        /// <summary>
        /// Returns 0 rather than throwing while ListDetails has not been created.
        /// </summary>
        public int CountDetails => ListDetails?.Count ?? 0;

        [CPMember(RndMinValue = 1)]
        [DataMember]
        public short Id { get; set; }

        [CPMember(RndHasValuePercentage = 100)]
        [DataMember]
        public string Name { get; set; }

        [CPMember(RndMinValue = 1)]
        [DataMember]
        public short? ParentInternetServiceId { get; set; }

        [CPMember]
        [DataMember]
        public string Provider { get; set; }

        [CPMember]
        [DataMember]
        public AvailableInternetServiceType InternetServiceTypeId { get; set; }

        [CPMember]
        [DataMember]
        public bool IsActive { get; set; }

        [CPMember(DoMonitor = false, DoMonitorPivoted = false)]
        [DataMember]
        public DateTime CreateDate { get; set; }

        [CPMember]
        [DataMember]
        public DateTime ChangeDate { get; set; }

        [CPMember(RndName = "$Value", RndHasValuePercentage = 100, MaxArrayItems = 15000)]
        [DataMember]
        public List<FeederInternetServiceDetails> ListDetails { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        public object Key => Id;


        public FeederInternetService()
        {
        }

        /// <summary>
        /// Maps entity columns and leaves ListDetails null; details arrive through
        /// AddServiceDetails.
        /// </summary>
        public FeederInternetService(DataObjectsEF.InternetService service)
        {
            Id = service.Id;
            ParentInternetServiceId = service.ParentInternetServiceId;
            Name = service.Name;
            // IsActive is true only when the status equals Active, so any other status, known or
            // unknown, becomes false.
            IsActive = service.StatusTypeId == (byte)AvailableStatusType.Active;
            Provider = service.InternetServiceProvider;
            // A numeric cast to the enum keeps the value even when no named member matches it.
            InternetServiceTypeId = (AvailableInternetServiceType) service.InternetServiceTypeId;
            ChangeDate = service.ChangeDate;
            CreateDate = service.CreateDate;
        }

        /// <summary>
        /// The body copies nothing itself, so every member comes from the base constructor.
        /// </summary>
        public FeederInternetService(FeederInternetService copyFrom)
            : base(copyFrom)
        {
        }

        /// <summary>
        /// Only Id is set; Name stays null, so IsDataValid returns false until a name is assigned.
        /// </summary>
        public FeederInternetService(short id)
        {
            Id = id;
        }

        /// <summary>
        /// Uses this class's version 3 and its own randomize key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Writes the base state before the Bson body, matching the order in which Read consumes
        /// them.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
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
            SerializationLinker<FeederInternetService>.SerializeJson(this, writer);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // `this` cannot be passed by ref inside a class, so a local reference stands in for
            // it.
            var self = this;

            SerializationLinker<FeederInternetService>.DeserializeJson(reader, ref self);
        }

        public bool Equals(FeederInternetService other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        public bool IsDataValid()
        {
            // Requires both a positive Id and a non-empty Name; the details list and the other
            // members are not checked.
            return Id > 0 && !string.IsNullOrEmpty(Name);
        }

        /// <summary>
        /// Creates the list on first use, so CountDetails goes from 0 to 1 after the first call.
        /// Every call appends a converted entry, and entries already in the list are not checked
        /// for duplicates.
        /// </summary>
        public void AddServiceDetails(DataObjectsEF.InternetServiceDetails details)
        {
            if (ListDetails == null)
            {
                ListDetails = new List<FeederInternetServiceDetails>();
            }


            ListDetails.Add(new FeederInternetServiceDetails(details));
        }
    }
}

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
    /// A division's own internet service (custom_internet_service table) with its details; stack
    /// maps use it to include or exclude the matching requests of their tests.
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false, AllowProtoBufSerialization = true, ProtoContractContext = "Internal")]
    public class FeederCustomInternetService : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederCustomInternetService>, IName, IKey, IIsActive, IRandomize
    {
        /// <summary>
        /// This version is written into the BSON record and also used as the randomize version.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "FeederCustomInternetService.Version";

        public int CountDetails => ListDetails?.Count ?? 0;

        [CPMember(RndMinValue = 1)]
        [DataMember]
        public int Id { get; set; }

        [CPMember(RndMinValue = 1)]
        [DataMember]
        public int DivisionId { get; set; }

        [CPMember(RndHasValuePercentage = 100)]
        [DataMember]
        public string Name { get; set; }

        [CPMember]
        [DataMember]
        public AvailableInternetServiceType InternetServiceTypeId { get; set; }

        /// <summary>
        /// True: the matching requests belong to the service; false: they are excluded.
        /// </summary>
        [CPMember]
        [DataMember]
        public bool IsInclude { get; set; }

        [CPMember]
        [DataMember]
        public bool IsActive { get; set; }

        [CPMember]
        [DataMember]
        public DateTime ChangeDate { get; set; }

        [CPMember(RndName = "$Value", MaxArrayItems = 100)]
        [DataMember]
        public List<FeederInternetServiceDetails> ListDetails { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        public object Key => Id;

        public FeederCustomInternetService()
        {
        }

        public FeederCustomInternetService(DataObjectsEF.CustomInternetService service)
        {
            Id = service.Id;
            DivisionId = service.DivisionId;
            Name = service.Name;
            InternetServiceTypeId = (AvailableInternetServiceType)service.InternetServiceTypeId;
            IsInclude = service.IsInclude;
            // Only the Active status counts as active here, not Live as in FeederClient.
            IsActive = service.StatusTypeId == (byte)AvailableStatusType.Active;
            ChangeDate = service.ChangeDate;
        }

        public FeederCustomInternetService(int id)
        {
            Id = id;
        }

        public FeederCustomInternetService(FeederCustomInternetService copyFrom)
            : base(copyFrom)
        {
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The members follow the base data as BSON; Read must mirror this order.
            JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            SerializationLinker<FeederCustomInternetService>.SerializeJson(this, writer);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // DeserializeJson takes its target by ref, so a local copy of this is passed.
            var self = this;
            SerializationLinker<FeederCustomInternetService>.DeserializeJson(reader, ref self);
        }

        public bool Equals(FeederCustomInternetService other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        public bool IsDataValid()
        {
            // Details are not checked, so a service without any details is still valid.
            return Id > 0 && DivisionId > 0 && !string.IsNullOrEmpty(Name);
        }

        public void AddServiceDetails(DataObjectsEF.InternetServiceDetails details)
        {
            // ListDetails stays null until the first detail is added; until then CountDetails
            // reports 0.
            ListDetails ??= new List<FeederInternetServiceDetails>();
            ListDetails.Add(new FeederInternetServiceDetails(details));
        }
    }
}

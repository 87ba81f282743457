/*
 * Carries one service-outage incident record through the feeder, built from a
 * ServiceIsDownIncident entity row and sent over the wire with DataContract and protobuf
 * serialization. The mapping constructor copies entity columns across, turns numeric ids into
 * enums and an activation flag, and splits the packed components string into an array. Equality
 * goes through the shared AutoMember comparison, ordering uses creation time and then incident id,
 * and Key and Name are both derived from IncidentId. A separate static helper renders the
 * component-to-internet-service map as an HTML table for monitor pages.
 */
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(
        AllowByteKeySerialization = false, 
        AllowProtoBufSerialization = true,
        ProtoContractContext = "Internal")]
    [ProtoContract()]
    public class FeederServiceIsDownIncident : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederServiceIsDownIncident>,
        IIsActive, IKey, IComparable<FeederServiceIsDownIncident>, IName
    {
        public const string ClassName = "FeederServiceIsDownIncident";
        
        /// <summary>
        /// Version 2 matches the Version = 2 marker on IncidentServiceStatusUrl, the last protobuf
        /// member added.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public override bool SerializeUsingProtobuf => true;
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Protobuf tag numbers identify fields in stored or transmitted data, so renumbering or
        /// reusing a tag breaks reading payloads written with the old layout.
        /// </summary>
        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(1)]
        public int Id { get; set; }

        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(2)]
        public int IncidentId { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(3)]
        public AvailableIsDownIncidentType IncidentType { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(4)]
        public bool IsActive { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(5)]
        public DateTime CreateDate { get; set; }

        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        [DataMember]
        [ProtoMember(6)]
        public string[] ComponentsAffected { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(7)]
        public DateTime CreatedAt { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(8)]
        public DateTime? ResolvedAt { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(9)]
        public DateTime UpdatedAt { get; set; }

        [AutoMember(RndHasValuePercentage = 100)]
        [DataMember]
        [ProtoMember(10)]
        public string ServiceName { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(11)]
        public int ServiceId { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(12)]
        public AvailableIsDownIncidentStatus IncidentStatus { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(13)]
        public bool IsUserGenerated { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(14)]
        public bool IsResolved { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(15)]
        public string IncidentDescription { get; set; }

        [AutoMember(RndHasValuePercentage = 100)]
        [DataMember]
        [ProtoMember(16)]
        public string IncidentTitle { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(17)]
        public string IncidentUrl { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(18)]
        public string IncidentIsDownUrl { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(19)]
        public DateTime ChangeDate { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(20)]
        public HashSet<Int16> InternetServicesUsed { get; set; }

        [AutoMember(Version = 2)]
        [DataMember]
        [ProtoMember(21)]
        public string IncidentServiceStatusUrl { get; set; }

        /// <summary>
        /// Has no DataMember or ProtoMember attribute, so neither serializer writes it and it is
        /// lost on a round trip.
        /// </summary>
        [AutoMember(MonitorDisplayOverride = "GetDictionaryComponentsToInternetServicesUsedDesc", DoEquals = false)]
        public Dictionary<string, HashSet<Int16>> DictionaryComponentsToInternetServicesUsed { get; set; }

        public FeederServiceIsDownIncident() { }

        public FeederServiceIsDownIncident(ServiceIsDownIncident incident)
        {
            this.Id = incident.Id;
            this.IncidentId = incident.IncidentId;
            // A plain cast does no range check, so an id with no matching member becomes an
            // unnamed enum value rather than an error.
            this.IncidentType = (AvailableIsDownIncidentType)incident.IncidentTypeId;
            // Any status other than Activated, including unknown values, gives false.
            this.IsActive = incident.StatusTypeId == (int)StatusType.Activated;
            this.ChangeDate = incident.ChangeDate;
            this.CreateDate = incident.CreateDate;
            // Null or empty input gives a null array, not an empty one.
            this.ComponentsAffected = ParseComponents(incident.ComponentsAffected);
            this.CreatedAt = incident.CreatedAt;
            this.ResolvedAt = incident.ResolvedAt;
            this.UpdatedAt = incident.UpdatedAt;
            this.ServiceName = incident.ServiceName;
            this.IncidentStatus = (AvailableIsDownIncidentStatus)incident.IncidentStatusId;
            this.IsUserGenerated = incident.IsUserGenerated;
            this.IsResolved = incident.IsResolved;
            this.IncidentDescription = incident.Description;
            this.IncidentTitle = incident.Title;
            this.IncidentUrl = incident.Url;
            this.IncidentIsDownUrl = incident.IsDownUrl;
            this.IncidentServiceStatusUrl = incident.ServiceStatusUrl;
        }
        public FeederServiceIsDownIncident(FeederServiceIsDownIncident copyFrom)
            :base(copyFrom)
        {
        }

        /// <summary>
        /// A null map returns an empty string. Otherwise it writes a header row showing the entry
        /// count, then one key/value row per component whose value cell is the anchors for its
        /// service ids joined by line breaks, for example "api" with {3, 7} gives two links.
        /// </summary>
        public static string GetDictionaryComponentsToInternetServicesUsedDesc(Dictionary<string, HashSet<Int16>> value)
        {
            if (value == null)
                return string.Empty;

            var writer = new HtmlWriter();
            writer.Table().TableKeyValueHeader();
            // Anchor text and links come from the shared job instance, so this needs that
            // singleton to be available whenever monitor output is rendered.
            var job = FeederInternetServiceJob.Instance;
            writer.Tr().Td($"Components-To-InternetServicesUsed (count={value.Count})").Td();
            foreach(var kv in value)
            {
                var serviceLinks = kv.Value.Select(serviceId => job.GetMonitorAnchor(
                    serviceId, DataViewDimensionHelper.GetInternetServiceIdOrFullText(serviceId, true)));
                var svclinks = string.Join("<br/>", serviceLinks);
                writer.TableKeyValueRecord(kv.Key, svclinks);
            }
            writer.TableEnd();
            return writer.ToString();
        }

        public bool Equals(FeederServiceIsDownIncident other)
            => ObjectUtility.AutoMemberEquals(this, other);

        /// <summary>
        /// Both ids must be at least 1, which matches the RndMinValue = 1 bound on the random
        /// generator. A zero id makes the record invalid.
        /// </summary>
        public bool IsDataValid()
            => Id > 0 && IncidentId > 0;

        /// <summary>
        /// Sorts oldest CreatedAt first and breaks ties by IncidentId. For two incidents created at
        /// the same instant with ids 5 and 9, id 5 sorts first and the result is negative.
        /// </summary>
        public int CompareTo(FeederServiceIsDownIncident other)
        {
            var result = CreatedAt.CompareTo(other.CreatedAt);
            if (result == 0)
                result = IncidentId.CompareTo(other.IncidentId);
            return result;
        }

        public string Name 
        {
            get
            {
                // With no title, incident 42 is named "Incident #42".
                if(!string.IsNullOrEmpty(IncidentTitle))
                    return IncidentTitle;
                return $"Incident #{IncidentId}";
            }
        }
        /// <summary>
        /// The key is IncidentId, not the row Id, so two rows that share an incident id have equal
        /// keys.
        /// </summary>
        public object Key => IncidentId;

        public override string GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format)
        {
            return base.GetMonitorContent(format);
        }

        /// <summary>
        /// Splits on the two-character sequence backslash-comma, not on a bare comma. For example,
        /// "api\, web" gives ["api", "web"], while "a,b" stays as the single element "a,b".
        /// </summary>
        private string[] ParseComponents(string componentsAffected)
        {
            if (string.IsNullOrEmpty(componentsAffected))
                return null;

            // Empty pieces are dropped before trimming, so a whitespace-only piece survives as an
            // empty string.
            return componentsAffected.Split(new[] { "\\," }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).ToArray();
        }        
    }
}

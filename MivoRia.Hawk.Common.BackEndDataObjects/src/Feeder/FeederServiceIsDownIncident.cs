/*
 * Carries one service-down incident as a versioned feed record that serializes through both
 * DataContract and protobuf, is keyed by IncidentId and is named by its title. The constructor
 * maps a ServiceIsDownIncident row field by field: it casts the type and status ids to enums,
 * derives IsActive from StatusTypeId and splits the components text into an array, but it does not
 * fill InternetServicesUsed or the component-to-service map. Records sort by creation time and
 * then by incident id. A static helper renders the component map as an HTML table of monitor
 * links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
// ReSharper disable ArrangeThisQualifier

// ReSharper disable CheckNamespace
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract(Namespace = "mivoria.com")]
	[CPDataContract(ProtoContractContext = CPProtoBufContext.Internal, AllowProtoBufSerialization = true, AllowByteKeySerialization = false)]
	[ProtoBuf.ProtoContract]
	public class FeederServiceIsDownIncident : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederServiceIsDownIncident>, IIsActive, IKey, IComparable<FeederServiceIsDownIncident>, IName
	{
		public const string ClassName = "FeederServiceIsDownIncident";
		public const byte CurrentVersionValue = 2;

		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoBuf.ProtoMember(1)]
		public int Id { get; set; }

		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoBuf.ProtoMember(2)]
		public int IncidentId { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(3)]
		public AvailableIsDownIncidentType IncidentType { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(4)]
		public bool IsActive { get; set; }
		
		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(5)]
		public DateTime CreateDate { get; set; }

		[AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
		[DataMember]
		[ProtoBuf.ProtoMember(6)]
		public string[] ComponentsAffected { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(7)]
		public DateTime CreatedAt { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(8)]
		public DateTime? ResolvedAt { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(9)]
		public DateTime UpdatedAt { get; set; }

		[AutoMember(RndHasValuePercentage = 100)]
		[DataMember]
		[ProtoBuf.ProtoMember(10)]
		public string ServiceName { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(11)]
		public int ServiceId { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(12)]
		public AvailableIsDownIncidentStatus IncidentStatus { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(13)]
		public bool IsUserGenerated { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(14)]
		public bool IsResolved { get; set; }
		
		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(15)]
		public string IncidentDescription { get; set; }

		[AutoMember(RndHasValuePercentage = 100)]
		[DataMember]
		[ProtoBuf.ProtoMember(16)]
		public string IncidentTitle { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(17)]
		public string IncidentUrl { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(18)]
		public string IncidentIsDownUrl { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(19)]
		public DateTime ChangeDate { set; get; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(20)]
		public HashSet<short> InternetServicesUsed { get; set; }

		/// <summary>
		/// Marked with AutoMember Version = 2, which matches CurrentVersionValue.
		/// </summary>
		[AutoMember(Version = 2)]
		[DataMember]
		[ProtoBuf.ProtoMember(21)]
		public string IncidentServiceStatusUrl { get; set; }

		/// <summary>
		/// This property has neither DataMember nor ProtoMember, so neither serializer writes it.
		/// On monitor pages it is shown through GetDictionaryComponentsToInternetServicesUsedDesc.
		/// </summary>
		[AutoMember(MonitorDisplayOverride = nameof(GetDictionaryComponentsToInternetServicesUsedDesc), DoEquals = false)]
		public Dictionary<string, HashSet<short>> DictionaryComponentsToInternetServicesUsed { get; set; }
		
		public override bool SerializeUsingProtobuf => true; // support for protobuf serialization, not enough for support by "ByteKey" serialization

		public override byte CurrentVersion => CurrentVersionValue;

		public object Key => IncidentId;
		
		/// <summary>
		/// Falls back to the id when there is no title, for example "Incident #42" when
		/// IncidentTitle is null or empty.
		/// </summary>
		public string Name => string.IsNullOrEmpty(IncidentTitle) ? $"Incident #{IncidentId}" : IncidentTitle;

		public FeederServiceIsDownIncident()
		{

		}

		public FeederServiceIsDownIncident(ServiceIsDownIncident incident)
		{
			Id = incident.Id;
			// We needs to mark this as incident id, since that's what is propagates to all feeds. so this is required for proper adding and deleting 
			IncidentId = incident.IncidentId;
			// The id columns are cast straight to the enums, so their numeric values must line up
			// with the enum members.
			IncidentType = (AvailableIsDownIncidentType) incident.IncidentTypeId;
			// Only status type 0 counts as active, and any other value makes the record inactive.
			IsActive = incident.StatusTypeId == 0;
			ChangeDate = incident.ChangeDate;
			CreateDate = incident.CreateDate;
			ComponentsAffected = ParseComponents(incident.ComponentsAffected);
			CreatedAt = incident.CreatedAt;
			ResolvedAt = incident.ResolvedAt;
			UpdatedAt = incident.UpdatedAt;
			ServiceName = incident.ServiceName;
			IncidentStatus = (AvailableIsDownIncidentStatus) incident.IncidentStatusId;
			IsUserGenerated = incident.IsUserGenerated;
			IsResolved = incident.IsResolved;
			IncidentDescription = incident.Description;
			IncidentTitle = incident.Title;
			IncidentUrl = incident.Url;
			IncidentIsDownUrl = incident.IsDownUrl;
			IncidentServiceStatusUrl = incident.ServiceStatusUrl;
		}

		public FeederServiceIsDownIncident(FeederServiceIsDownIncident copyFrom) : base(copyFrom)
		{
		}
		/// <summary>
		/// A null map renders as an empty string. Otherwise the helper builds a key/value table
		/// with one header row showing the count, followed by one row per component whose value
		/// cell lists that component's service links.
		/// </summary>
		public static string GetDictionaryComponentsToInternetServicesUsedDesc(Dictionary<string, HashSet<short>> value)
		{
			if (value is null)
			{
				return string.Empty;
			}

			var html = new HtmlWriter();
			html.Table().TableKeyValueHeader();

			// The job instance is fetched once and shared by every anchor built in the loop.
			var internetServiceJob = FeederInternetServiceJob.Instance;
			html.Tr().Td($"Components-To-InternetServicesUsed (count={value.Count})").Td();
			foreach (var keyValue in value)
			{
				// Each short service id becomes a monitor anchor into the internet service job,
				// labelled by DataViewDimensionHelper. The lazy Select runs when string.Join
				// enumerates it.
				var serviceAnchors = keyValue.Value.Select(serviceId => MonitorQuerySingleton.GetMonitorAnchor(internetServiceJob, serviceId, DataViewDimensionHelper.GetInternetServiceIdOrFullText(serviceId, true)));
				var serviceAnchorsString = string.Join("<br/>", serviceAnchors);
				html.TableKeyValueRecord(keyValue.Key, serviceAnchorsString);
			}

			html.TableEnd();
			return html.ToString(); ;
		}
		public bool Equals(FeederServiceIsDownIncident other)
		{
			return this.AutoMemberEquals(other);
		}

		public bool IsDataValid()
		{
			// Both the row id and the incident id must be positive.
			return Id > 0 && IncidentId > 0;
		}

		/// <summary>
		/// Records are ordered by CreatedAt, and IncidentId breaks ties. Two incidents created at
		/// the same instant with ids 5 and 3 therefore sort 3 before 5.
		/// </summary>
		public int CompareTo(FeederServiceIsDownIncident other)
		{
			var result = CreatedAt.CompareTo(other.CreatedAt);

			if (result == 0)
			{
				result = IncidentId.CompareTo(other.IncidentId);
			}

			return result;
		}

		private string[] ParseComponents(string componentsAffected)
		{
			if (string.IsNullOrEmpty(componentsAffected))
			{
				// Could be that there are no components at all and the API returns us a "null" string value, or something goes wrong with the parsing.
				return null;
			}

			// The text is split on the two-character sequence backslash-comma, not on a plain
			// comma, and then each piece is trimmed. For example, "API\, Web \,DB" gives ["API",
			// "Web", "DB"], while "a,b" stays one item. Empty pieces are removed before trimming,
			// so a piece made only of spaces survives as "".
			return componentsAffected.Split(new[] { @"\," }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			// Simply defers to the base monitor rendering.
			return base.GetMonitorContent(format);
		}
	}
}

using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table synthetic_location
    /// </summary>
    [Table("synthetic_location")]
    public class SyntheticLocation : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// The short key widens to long for the change log.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table synthetic_location
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public short Id { get; set; }
        /// <summary>
        /// NameStringKeyId below maps to the column "string_key_id", not to "name_string_key_id" as
        /// in the other tables.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Reference id for table string_key
        /// </summary>
        [Column("string_key_id")]
        public int? NameStringKeyId { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id"), DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// Reference id for table synthetic_population
        /// </summary>
        [Column("synthetic_population_id")]
        public short? SyntheticPopulationId { get; set; }
        /// <summary>
        /// Reference id for table internet_service_provider
        /// </summary>
        [Column("internet_service_provider_id")]
        public int InternetServiceProviderId { get; set; }
        /// <summary>
        /// Reference id for table geography_city
        /// </summary>
        [Column("geography_city_id")]
        public int GeographyCityId { get; set; }
        /// <summary>
        /// Reference id for table location_facility
        /// </summary>
        [Column("location_facility_id")]
        public int? LocationFacilityId { get; set; }
        /// <summary>
        /// Reference id for table object_type
        /// </summary>
        [Column("object_type_id"), DefaultValue((byte)0)]
        public Byte? ObjectTypeId { get; set; }
        /// <summary>
        /// Nullable and paired with the nullable ObjectTypeId. The DefaultValue on the type does
        /// not set the property, so both start as null.
        /// </summary>
        [Column("object_id")]
        public int? ObjectId { get; set; }
        /// <summary>
        /// Stored as raw text; it is not parsed here.
        /// </summary>
        [Column("external_ip_cidrs")]
        public string ExternalIpCidrs { get; set; }
        /// <summary>
        /// This column name is used as it stands.
        /// </summary>
        [Column("perring")]
        public string Perring { get; set; }
        /// <summary>
        /// A URL kept as a string and not checked here.
        /// </summary>
        [Column("log_server_url")]
        public string LogServerUrl { get; set; }
        /// <summary>
        /// A 64-bit flag set; each bit is a monitor type and null means no flags are stored. It
        /// sits beside the package's MonitorTypeBitFlagsOther.
        /// </summary>
        [Column("monitor_type_bit_flags")]
        public Int64? MonitorTypeBitFlags { get; set; }
        /// <summary>
        /// A 32-bit flag set whose bit meanings are defined outside this class.
        /// </summary>
        [Column("synthetic_location_bit_flags")]
        public Int32? SyntheticLocationBitFlags { get; set; }
        /// <summary>
        /// Reference id for table synthetic_network_type
        /// </summary>
        [Column("synthetic_network_type_id")]
        public byte SyntheticNetworkTypeId { get; set; }
        /// <summary>
        /// Reference id for table wireless_network_type
        /// </summary>
        [Column("wireless_network_type_id")]
        public byte? WirelessNetworkTypeId { get; set; }
        /// <summary>
        /// Reference id for table synthetic_operating_system_type
        /// </summary>
        [Column("synthetic_operating_system_type_id")]
        public byte SyntheticOperatingSystemTypeId { get; set; }
        /// <summary>
        /// A byte, so at most 255 cores; null means the value is not recorded.
        /// </summary>
        [Column("cores_per_machine")]
        public byte? CoresPerMachine { get; set; }
        /// <summary>
        /// Reference id for table synthetic_monitor_package
        /// </summary>
        [Column("synthetic_monitor_package_id")]
        public int? SyntheticMonitorPackageId { get; set; }
        /// <summary>
        /// An int holds 32-bit AS numbers only when they fit in the signed range, so values above
        /// 2147483647 do not fit.
        /// </summary>
        [Column("asn_value")]
        public int? AsnValue { get; set; }
        /// <summary>
        /// Required by IChangeAndCreateDate and non-nullable.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Non-nullable; an unset value saves as DateTime.MinValue.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
        /// <summary>
        /// The provider and support fields that follow are optional free text.
        /// </summary>
        [Column("provider_name")]
        public string ProviderName { get; set; }
        /// <summary>
        /// Stored as given, with no format check.
        /// </summary>
        [Column("provider_email")]
        public string ProviderEmail { get; set; }
        /// <summary>
        /// Free text.
        /// </summary>
        [Column("provider_phone")]
        public string ProviderPhone { get; set; }
        /// <summary>
        /// A URL kept as a string.
        /// </summary>
        [Column("ticket_portal_url")]
        public string TicketPortalUrl { get; set; }
        /// <summary>
        /// Free text.
        /// </summary>
        [Column("support_information")]
        public string SupportInformation { get; set; }
        /// <summary>
        /// Free text.
        /// </summary>
        [Column("notes")]
        public string Notes { get; set; }
        /// <summary>
        /// A URL kept as a string and not checked here.
        /// </summary>
        [Column("bgp_server_url")]
        public string BgpServerUrl { get; set; }
        /// <summary>
        /// Non-nullable short, so it defaults to 0 when not set.
        /// </summary>
        [Column("max_executing_agents")]
        public short MaxExecutingAgents { get; set; }
        /// <summary>
        /// Stored as plain text.
        /// </summary>
        [Column("node_to_node_address")]
        public string NodeToNodeAddress { get; set; }
    }
}

/*
 * Maps each row of table synthetic_agent_rejected to one object through data-annotation
 * attributes, naming every column explicitly; unlike most tables here it implements no shared
 * data-object interface, so it exposes no ChangeLogId.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table synthetic_agent_rejected
    /// </summary>
    [Table("synthetic_agent_rejected")]
    public class SyntheticAgentRejected
    {
        /// <summary>
        /// 			Primary Key for table synthetic_agent_rejected
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        [Column("machine_name")]
        public string MachineName { get; set; }
        [Column("mac_address")]
        public string MACAddress { get; set; }
        /// <summary>
        /// Reference id for table synthetic_agent_status_type
        /// </summary>
        [Column("status_type_id"), DefaultValue((byte)1)]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// Held as a plain string; this class enforces no address format.
        /// </summary>
        [Column("ip_address_external")]
        public string IPAddressExternal { get; set; }
        [Column("ip_address_internal")]
        public string IPAddressInternal { get; set; }
        /// <summary>
        /// DefaultValue only records metadata and does not initialize the property, so a newly
        /// constructed object still holds 0 here until assigned.
        /// </summary>
        [Column("number_of_cores"), DefaultValue(1)]
        public int NumberOfCores { get; set; }
        [Column("memory_capacity"), DefaultValue(1)]
        public int MemoryCapacity { get; set; }
        [Column("os_name")]
        public string OSName { get; set; }
        /// <summary>
        /// Reference id for table client
        /// </summary>
        [Column("client_id"), DefaultValue(1)]
        public int? ClientId { get; set; }
        /// <summary>
        /// Stored as text with no length or format constraint declared here.
        /// </summary>
        [Column("license_key")]
        public string LicenseKey { get; set; }
        /// <summary>
        /// Non-nullable, so an unassigned value is DateTime.MinValue rather than null.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
    }
}

/*
 * Maps one synthetic_agent_rejected row, which records a machine's name, addresses, hardware and
 * OS details, client and license key. Id and MachineName are both marked IsPrimaryKey, so the
 * mapper identifies a row by the pair, and the database fills in Id and CreateDate on insert.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// describes requests of synthetic agents that were rejected (for the debug purposes)
    /// </summary>
    [Table(Name = "synthetic_agent_rejected")]
    public class SyntheticAgentRejected
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "machine_name", DbType = "VARCHAR(64)", IsPrimaryKey = true, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string MachineName { get; set; }

        /// <summary>
        /// CHAR(12) is fixed length, so a shorter value comes back padded with spaces when it is
        /// read.
        /// </summary>
        [Column(Name = "mac_address", DbType = "CHAR(12)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string MACAddress { get; set; }

        /// <summary>
        /// DefaultValue is component metadata only and does not set the property, so a new instance
        /// holds 0 here until assigned, as do NumberOfCores and MemoryCapacity, and ClientId starts
        /// as null.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue((byte)1)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "ip_address_external", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string IPAddressExternal { get; set; }

        [Column(Name = "ip_address_internal", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string IPAddressInternal { get; set; }

        [Column(Name = "number_of_cores", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue(1)]
        public int NumberOfCores { get; set; }

        [Column(Name = "memory_capacity", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue(1)]
        public int MemoryCapacity { get; set; }

        [Column(Name = "os_name", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string OSName { get; set; }

        [Column(Name = "client_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue(1)]
        public int? ClientId { get; set; }

        [Column(Name = "license_key", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string LicenseKey { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// ChangeDate is required and not generated, so the caller must set it before an insert.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
    }
}

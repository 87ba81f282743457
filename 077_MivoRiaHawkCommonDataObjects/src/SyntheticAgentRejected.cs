/*
 * Maps the synthetic_agent_rejected table, one row per rejected agent, with its machine, network
 * addresses, hardware, client and license details. Unlike the other mapped classes it implements
 * no data object interface and has no ChangeLogId. Both Id and MachineName carry IsPrimaryKey, so
 * LINQ to SQL identifies a row by that pair. Id and CreateDate come from the database on insert,
 * while every other value, ChangeDate included, is sent as the caller set it.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Common;
using System.Linq.Expressions;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="synthetic_agent_rejected")]
	public class SyntheticAgentRejected
	{
        /// <summary>
        /// Part of the composite key with MachineName; the database generates it on insert and
        /// AutoSync.OnInsert copies it back.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }

        /// <summary>
        /// A non-null key column, so MachineName must be set before insert, and two objects with
        /// the same Id and MachineName count as one entity within a data context.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="machine_name", DbType="VARCHAR(64)", IsPrimaryKey=true, CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string MachineName { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="mac_address", DbType="CHAR(12)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string MACAddress { get; set; }

        /// <summary>
        /// The DefaultValue attributes in this class are only metadata and assign nothing, so a new
        /// instance has StatusTypeId, NumberOfCores and MemoryCapacity at 0 and ClientId at null
        /// until set.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        [DefaultValue((byte)1)]
        public byte StatusTypeId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="ip_address_external", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string IPAddressExternal { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="ip_address_internal", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string IPAddressInternal { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="number_of_cores", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        [DefaultValue(1)]
        public int NumberOfCores { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="memory_capacity", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        [DefaultValue(1)]
        public int MemoryCapacity { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="os_name", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string OSName { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="client_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        [DefaultValue(1)]
        public System.Nullable<int> ClientId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="license_key", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string LicenseKey { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Unlike CreateDate, this is not generated by the database and cannot be null, so the
        /// caller must assign it before insert; UpdateCheck.Never keeps it out of conflict
        /// detection.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
	}
}

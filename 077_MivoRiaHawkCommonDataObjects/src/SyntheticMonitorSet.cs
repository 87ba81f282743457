/*
 * Maps one row of synthetic_monitor_set through LINQ to SQL attributes. The database generates Id
 * and copies it back after insert, and ChangeLogId returns that Id as long. The other columns are
 * compared during updates only when modified, while change_date and create_date are never
 * compared.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="synthetic_monitor_set")]
	public class SyntheticMonitorSet : IDataObject
	{
	    public long ChangeLogId
	    {
	        // Id widened to long; it is unmapped, so nothing is stored for it.
	        get { return Id; }
	    }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id {get; set;}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// These are non-nullable 64-bit flags, unlike the package's nullable
		/// MonitorTypeBitFlagsOther.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="monitor_type_bit_flags", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public long MonitorTypeBitFlags { get; set; }

		/// <summary>
		/// TINYINT maps to byte, so JobsPerCore holds 0 to 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="jobs_per_core", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte JobsPerCore { get; set; }

		/// <summary>
		/// Name pins the column name, so the property can be renamed without touching the mapping.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="monior_set_bit_flags", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? MoniorSetBitFlags { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_network_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? SyntheticNetworkTypeId { get; set; }

		/// <summary>
		/// Never checked for concurrency, so an update does not fail if another writer changed this
		/// date.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }

	}

}

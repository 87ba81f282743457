/*
 * Maps one row of synthetic_population through LINQ to SQL, with a SMALLINT Id that the database
 * generates and copies back after insert. Name and description each sit beside a nullable string
 * key id column. Several nullable VARCHAR(255) columns hold server URLs. Unlike the monitor
 * entities, both contact id columns here are kept out of concurrency checks along with the dates,
 * and no ChangeLogId is exposed.
 */
using System;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="synthetic_population")]
	public class SyntheticPopulation : IChangeAndCreateDate
	{
		/// <summary>
		/// The SMALLINT key maps to short, so ids go up to 32767, and AutoSync.OnInsert writes the
		/// generated value back into Id after insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="SMALLINT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public short Id { get; set; }

		/// <summary>
		/// VARCHAR rather than NVARCHAR, unlike the names on the monitor entities.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		/// <summary>
		/// Nullable int that is added to update checks only after it is modified.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="description", DbType="VARCHAR(512)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_population_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte SyntheticPopulationTypeId { get; set; }

		/// <summary>
		/// CanBeNull=true lets each URL column be stored as NULL, and VARCHAR(255) limits its
		/// length to 255 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="schedule_server_url", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string ScheduleServerUrl { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="log_server_url", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string LogServerUrl { get; set; }

		/// <summary>
		/// A short? matches the nullable SMALLINT, so a null value is written as NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="default_synthetic_location_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public short? DefaultSyntheticLocationId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="capture_server_url", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string CaptureServerUrl { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="data_center_capture_server_url", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string DataCenterCaptureServerUrl { get; set; }

		/// <summary>
		/// Nullable SMALLINT like BackupId, ranging from -32768 to 32767 when set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="order_number", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public short? OrderNumber { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="backup_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public short? BackupId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Never here, unlike the WhenChanged contact ids on the monitor entities, so a contact
		/// change by another writer does not raise a conflict.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

	}

}

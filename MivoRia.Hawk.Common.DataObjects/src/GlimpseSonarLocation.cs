/*
 * Maps two LINQ to SQL tables. glimpse_sonar_location rows name a location with optional division
 * and group ids, and glimpse_sonar_location_ip_address rows attach IP ranges to a location through
 * GlimpseSonarLocationId. In both tables the database assigns Id, which is read back on insert.
 * Data columns are concurrency-checked only once modified, while the change and create fields
 * never are.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	using System;
	using System.Data.Linq;

	[Table(Name = "glimpse_sonar_location")]
	public class GlimpseSonarLocation : IDataObject, IChangeAndCreateDate
	{
		/// <summary>
		/// It has no Column attribute, so LINQ to SQL does not map it; it exposes Id as a long for
		/// code that keys by ChangeLogId.
		/// </summary>
		public long ChangeLogId { get { return Id; } }

		[Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

		[Column(Name = "division_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? DivisionId { get; set; }

		/// <summary>
		/// The property name differs from the column name, so queries on SonarGroupId translate to
		/// glimpse_sonar_group_id.
		/// </summary>
		[Column(Name = "glimpse_sonar_group_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? SonarGroupId { get; set; }

		[Column(Name = "name", DbType = "nvarchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public String Name { get; set; }

		[Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte StatusTypeId { get; set; }

		/// <summary>
		/// The column is backed by a Byte, so the stored value stays within 0 to 255.
		/// </summary>
		[Column(Name = "glimpse_sonar_location_flags", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte GlimpseSonarLocationFlags { get; set; }

		[Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// Not marked IsDbGenerated, so the value assigned here is written on insert, and
		/// AutoSync.OnInsert then refreshes it from the stored row.
		/// </summary>
		[Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
	}

	/// <summary>
	/// Each row belongs to one location: GlimpseSonarLocationId is non-nullable, so an unset value
	/// is inserted as 0.
	/// </summary>
	[Table(Name = "glimpse_sonar_location_ip_address")]
	public class GlimpseSonarLocationIpAddress : IDataObject, IChangeAndCreateDate
	{
		public long ChangeLogId { get { return Id; } }

		[Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

		[Column(Name = "glimpse_sonar_location_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 GlimpseSonarLocationId { get; set; }

		/// <summary>
		/// All four range bounds are nullable strings. The start columns allow 43 characters and
		/// the end columns 39, so a start string may be longer than any end string.
		/// </summary>
		[Column(Name = "ip_range_start", DbType = "varchar(43)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public String IpRangeStart { get; set; }

		[Column(Name = "ip_range_end", DbType = "varchar(39)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public String IpRangeEnd { get; set; }

		[Column(Name = "internal_ip_range_start", DbType = "varchar(43)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public String InternalIpRangeStart { get; set; }

		[Column(Name = "internal_ip_range_end", DbType = "varchar(39)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public String InternalIpRangeEnd { get; set; }

		[Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
	}
}

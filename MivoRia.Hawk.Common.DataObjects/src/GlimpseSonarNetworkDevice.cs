/*
 * Maps network devices and their IP ranges for LINQ to SQL. glimpse_sonar_network_device rows
 * carry a name, a device type and optional division and group ids, and
 * glimpse_sonar_network_device_ip_address rows refer to a device through
 * GlimpseSonarNetworkDeviceId. The database assigns every Id, and AutoSync copies it back after
 * insert. Modified data columns join the optimistic concurrency check, while the change and create
 * columns are never checked.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	using System;

	[Table(Name = "glimpse_sonar_network_device")]
	public class GlimpseSonarNetworkDevice
	{
		/// <summary>
		/// It has no Column attribute, so it is unmapped; it returns Id widened to long.
		/// </summary>
		public long ChangeLogId { get { return Id; } }

		[Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

		[Column(Name = "division_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? DivisionId { get; set; }

		/// <summary>
		/// Mapped to glimpse_sonar_group_id despite the shorter property name.
		/// </summary>
		[Column(Name = "glimpse_sonar_group_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? SonarGroupId { get; set; }

		[Column(Name = "name", DbType = "nvarchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public String Name { get; set; }

		/// <summary>
		/// The device type id is a TINYINT read as Byte, so it must fit within 0 to 255.
		/// </summary>
		[Column(Name = "glimpse_sonar_network_device_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte GlimpseSonarNetworkDeviceTypeId { get; set; }

		[Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte StatusTypeId { get; set; }

		[Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
	}

	[Table(Name = "glimpse_sonar_network_device_ip_address")]
	public class GlimpseSonarNetworkDeviceIpAddress : IDataObject, IChangeAndCreateDate
	{
		public long ChangeLogId { get { return Id; } }

		[Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

		/// <summary>
		/// A non-nullable link to the owning device, so an unset value is sent as 0.
		/// </summary>
		[Column(Name = "glimpse_sonar_network_device_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 GlimpseSonarNetworkDeviceId { get; set; }

		/// <summary>
		/// Unlike the location IP table, the range start is required here (CanBeNull = false) while
		/// the end stays optional, so a device range may carry a start only.
		/// </summary>
		[Column(Name = "ip_range_start", DbType = "varchar(43)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public String IpRangeStart { get; set; }

		[Column(Name = "ip_range_end", DbType = "varchar(39)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public String IpRangeEnd { get; set; }

		[Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// Not IsDbGenerated, so the assigned date is inserted as it stands, and AutoSync.OnInsert
		/// reloads it from the row afterwards.
		/// </summary>
		[Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
	}
}

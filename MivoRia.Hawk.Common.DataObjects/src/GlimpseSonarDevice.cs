/*
 * Maps one glimpse_sonar_device row for LINQ to SQL, with lazily loaded references to its division
 * and sonar group. Each reference pairs an id column with an EntityRef field named by the
 * Association's Storage, and ThisKey matches that id against the other type's primary key. Several
 * columns, including user, division and change date, use UpdateCheck.Never, so an update checks
 * only the primary key and the WhenChanged columns for conflicts.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "glimpse_sonar_device")]
	public class GlimpseSonarDevice : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Backing storage for the two associations. LINQ to SQL fills these fields directly
		/// through Storage, and Entity stays null until it is loaded or assigned.
		/// </summary>
		private EntityRef<GlimpseSonarGroup> _sonarGroupRef;
		private EntityRef<Division> _divisionRef;
		#region IDataObject Members
		public long ChangeLogId { get { return Id; } }
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "user_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public long UserId { get; set; }

		[Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int DivisionId { get; set; }

		[Association(Storage = "_divisionRef", ThisKey = "DivisionId")]
		public Division Division
		{
			get { return _divisionRef.Entity; }
			// Assigning only replaces the entity held in _divisionRef. DivisionId is a separate
			// column property and is not updated here.
			set { _divisionRef.Entity = value; }
		}

		[Column(Name = "glimpse_sonar_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int GlimpseSonarGroupId { get; set; }

		/// <summary>
		/// Uses the same pattern as Division: reads and writes go through _sonarGroupRef, and the
		/// setter does not change GlimpseSonarGroupId.
		/// </summary>
		[Association(Storage = "_sonarGroupRef", ThisKey = "GlimpseSonarGroupId")]
		public GlimpseSonarGroup GlimpseSonarGroup { get { return _sonarGroupRef.Entity; } set { _sonarGroupRef.Entity = value; } }

		[Column(Name = "device_name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string DeviceName { get; set; }

		[Column(Name = "alias_name", DbType = "VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string AliasName { get; set; }

		[Column(Name = "device_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int DeviceFlags { get; set; }

		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		[Column(Name = "last_activity_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime LastActivityDate { get; set; }

		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// CanBeNull is left at its default, which for this int? property maps the column as
		/// nullable.
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		[Column(Name = "is_uninstalled", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public bool IsUninstalled { get; set; }
		#endregion
	}
}

/*
 * Maps rows of the incident table to objects for LINQ to SQL, tying each column to a property and
 * reaching the owning division through an association keyed on DivisionId. The database generates
 * both the id and the create date, and both are read back onto the object after an insert.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table( Name = "incident" )]
	public class Incident : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Backing store for the Division association. The Association attribute names this field
		/// in Storage, so renaming it breaks the mapping.
		/// </summary>
		private EntityRef<Division> _divisionRef;

		[Column( Name = "id", IsPrimaryKey = true, AutoSync = AutoSync.OnInsert, IsDbGenerated = true,
			DbType = "BIGINT" )]
		public long Id { get; set; }

		#region IDataObject Implementation

		/// <summary>
		/// Returns Id, so it stays 0 until an insert syncs the generated key back.
		/// </summary>
		public long ChangeLogId
		{
			get { return Id; }
		}

		#endregion IDataObject Implementation

		[Column( Name = "division_id", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "INT" )]
		public int DivisionId { get; set; }

		/// <summary>
		/// Joined through ThisKey on DivisionId; get and set pass through the EntityRef field.
		/// </summary>
		[Association( Storage = "_divisionRef", ThisKey = "DivisionId" )]
		public Division Division
		{
			get { return _divisionRef.Entity; }
			set { _divisionRef.Entity = value; }
		}

		[Column( Name = "name", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "NVARCHAR(128)" )]
		public string Name { get; set; }

		[Column( Name = "description", UpdateCheck = UpdateCheck.Never, CanBeNull = true,
			DbType = "NVARCHAR(255)" )]
		public string Description { get; set; }

		[Column( Name = "ticket_id", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "NVARCHAR(32)"
		)]
		public string TicketId { get; set; }

		[Column( Name = "status_type_id", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "TINYINT"
		)]
		public byte StatusTypeId { get; set; }

		[Column( Name = "start_time", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "DATETIME"
		)]
		public DateTime StartTime { get; set; }

		/// <summary>
		/// Null while the incident has not ended, unlike StartTime, which may not be null.
		/// </summary>
		[Column( Name = "end_time", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "DATETIME"
		)]
		public DateTime? EndTime { get; set; }

		/// <summary>
		/// WhenChanged means this column joins the concurrency check only when its value was modified.
		/// </summary>
		[Column( Name = "change_date", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false, DbType = "DATETIME"
		)]
		public DateTime ChangeDate { get; set; }

		[Column( Name = "change_contact_id", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true, DbType = "INT"
		)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// IsDbGenerated leaves this value to the database on insert, and AutoSync.OnInsert copies
		/// the stored value back into the property afterwards.
		/// </summary>
		[Column( Name = "create_date", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false,
			IsDbGenerated = true, AutoSync = AutoSync.OnInsert, DbType = "DATETIME" )]
		public DateTime CreateDate { get; set; }

		[Column( Name = "create_contact_id", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true, DbType = "INT"
		)]
		public int? CreateContactId { get; set; }
	}
}

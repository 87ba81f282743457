/*
 * Maps the alert_template_message table, storing one message text per alert template, message type
 * and optional language. Each row also holds a status and records who created and last changed it,
 * and when, for IChangeAndCreateDate.
 */
#region

using System;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;


#endregion

namespace MivoRia.Hawk.Common.DataObjects {
	[Table(Name = "alert_template_message")]
	public class AlertTemplateMessage : IChangeAndCreateDate {
		/// <summary>
		/// The database assigns the id on insert, and AutoSync.OnInsert writes it back to the
		/// object once the insert is submitted.
		/// </summary>
		[Column(Name = "id",
			DbType = "INT",
			IsPrimaryKey = true,
			IsDbGenerated = true,
			AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "alert_template_id",
			DbType = "INT",
			CanBeNull = false,
			UpdateCheck = UpdateCheck.WhenChanged)]
		public int AlertTemplateId { get; set; }

		[Column(Name = "alert_message_type_id",
			DbType = "TINYINT",
			CanBeNull = false,
			UpdateCheck = UpdateCheck.WhenChanged)]
		public byte AlertMessageTypeId { get; set; }

		[Column(Name = "status_type_id",
			DbType = "TINYINT",
			CanBeNull = false,
			UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }


		[Column(Name = "message",
			DbType = "NVARCHAR(MAX)",
			CanBeNull = false,
			UpdateCheck = UpdateCheck.WhenChanged)]
		public string Message { get; set; }

		/// <summary>
		/// Nullable, so a message may be stored without a language.
		/// </summary>
		[Column(Name = "language_id",
			DbType = "TINYINT",
			UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? LanguageId { get; set; }


		/// <summary>
		/// This value is not generated by the database, so the caller must set it.
		/// UpdateCheck.Never keeps it, the contact ids and the create date out of optimistic
		/// concurrency checks.
		/// </summary>
		[Column(Name = "change_date",
			DbType = "DATETIME",
			CanBeNull = false,
			UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date",
			DbType = "DATETIME",
			CanBeNull = false,
			IsDbGenerated = true,
			AutoSync = AutoSync.OnInsert,
			UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
	}
}

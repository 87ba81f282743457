/*
 * Maps the language_string table. Each row holds one text value for one language and one string
 * key. StringKeyId is the column that the NameLanguageString sets in InternetServiceProvider and
 * InternetServiceProviderGlobal join against. IDataObject is not implemented, so there is no
 * ChangeLogId.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table( Name = "language_string" )]
	public class LanguageString : IChangeAndCreateDate, ICreateDate
	{
		[Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
		public int Id { get; set; }

		[Column( Name = "language_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public byte LanguageId { get; set; }

		/// <summary>
		/// This is the OtherKey of those sets, so changing it moves the row from one name's set to
		/// another's.
		/// </summary>
		[Column( Name = "string_key_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public int StringKeyId { get; set; }

		/// <summary>
		/// CanBeNull is left at its default, so a null StringValue is stored as NULL.
		/// </summary>
		[Column( Name = "string_value", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged )]
		public string StringValue { get; set; }

		/// <summary>
		/// ChangeDate is not generated; the caller sets it before saving.
		/// </summary>
		[Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime ChangeDate { get; set; }

		[Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public int? ChangeContactId { get; set; }

		[Column( Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never )]
		public DateTime CreateDate { get; set; }

		[Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public int? CreateContactId { get; set; }
	}
}

/*
 * Carries one change log entry read from the database: the change type, the object and division it
 * touched, the serialized change data and the contact who made it. It has no Table attribute, so
 * its Column attributes only name the result columns that fill it, and the private setters keep
 * callers from altering a loaded record.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	public class ChangeLogRecord: IDataObject
	{
		#region IDataObject Members
		[Column(Name = "id", DbType = "BIGINT")]
		public long Id { get; private set; }

		[Column(Name = "change_date", DbType = "DATETIME")]
		public DateTime ChangeDate { get; private set; }

		[Column(Name = "change_type_id", DbType = "TINYINT")]
		public byte ChangeTypeId { get; private set; }

		[Column(Name = "division_id", DbType = "INT", CanBeNull = true)]
		public int? DivisionId { get; private set; }

		[Column(Name = "object_type_id", DbType = "TINYINT")]
		public byte ObjectTypeId { get; private set; }

		[Column(Name = "object_id", DbType = "BIGINT")]
		public long ObjectId { get; private set; }

		[Column(Name = "format_version", DbType="INT")]
		public int FormatVersion { get; private set; }

		[Column(Name = "change_data", DbType = "VARCHAR(MAX)", CanBeNull = true)]
		public string ChangeData { get; private set; }

		[Column(Name = "localization_ids_heavy", DbType = "VARCHAR(MAX)", CanBeNull = true)]
		public string LocalizationIdsHeavy { get; private set; }

		[Column(Name = "contact_id", DbType = "INT")]
		public int? ContactId { get; private set; }

		[Column(Name = "contact_email", DbType = "VARCHAR(1000)", CanBeNull = true)]
		public string ContactEmail { get; private set; }

		[Column(Name = "contact_first_name", DbType = "VARCHAR(1000)", CanBeNull = true)]
		public string ContactFirstName { get; private set; }

		[Column(Name = "contact_last_name", DbType = "VARCHAR(1000)", CanBeNull = true)]
		public string ContactLastName { get; private set; }
		
		/// <summary>
		/// A plain settable property with no column mapping and no link to Id, so it stays 0 until
		/// code assigns it.
		/// </summary>
		public long ChangeLogId { get; set; }
	}
	#endregion
}

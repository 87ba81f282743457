/*
 * Maps alert_instructions rows: a named block of instruction text owned by an object identified by
 * a type id and an optional id, with status and audit fields.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_instructions")]
	public class AlertInstructions : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Implemented explicitly, so ChangeLogId is reachable only through an IDataObject
		/// reference, not on an AlertInstructions variable; it widens the int key to long.
		/// </summary>
		long IDataObject.ChangeLogId => Id;

		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int Id
		{
			get;
			set;
		}

		[Column("object_type_id")]
		public byte ObjectTypeId
		{
			get;
			set;
		}

		[Column("object_id")]
		public long? ObjectId
		{
			get;
			set;
		}

		[Column("name")]
		public string Name
		{
			get;
			set;
		}

		[Column("instructions")]
		public string Instructions
		{
			get;
			set;
		}

		[Column("status_type_id")]
		public byte StatusTypeId
		{
			get;
			set;
		}

		[Column("change_date")]
		public DateTime ChangeDate
		{
			get;
			set;
		}

		[Column("change_contact_id")]
		public int? ChangeContactId
		{
			get;
			set;
		}

		[Column("create_date")]
		public DateTime CreateDate
		{
			get;
			set;
		}

		[Column("create_contact_id")]
		public int? CreateContactId
		{
			get;
			set;
		}
	}
}

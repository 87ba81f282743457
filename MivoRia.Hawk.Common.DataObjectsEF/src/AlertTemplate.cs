/*
 * Maps alert_template rows: a named template owned by an object given by a type id and an optional
 * id, pointing at an alert object by byte type and byte id, with a monitor type mask, status and
 * audit fields. It implements the date interfaces but not IDataObject, so it has no ChangeLogId.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_template")]
	public class AlertTemplate : IChangeAndCreateDate, ICreateDate
	{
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

		[Column("alert_object_type_id")]
		public byte AlertObjectTypeId
		{
			get;
			set;
		}

		[Column("alert_object_id")]
		public byte AlertObjectId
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

		[Column("monitor_type_bit_flags")]
		public long MonitorTypeBitFlags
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

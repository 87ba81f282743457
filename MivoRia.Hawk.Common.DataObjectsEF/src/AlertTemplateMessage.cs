/*
 * Maps alert_template_message rows: one message text for an alert template and message type, with
 * an optional language id, status and audit fields. Like AlertTemplate it implements only the date
 * interfaces, and it refers to the template and message type by id alone.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_template_message")]
	public class AlertTemplateMessage : IChangeAndCreateDate, ICreateDate
	{
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int Id
		{
			get;
			set;
		}

		[Column("alert_template_id")]
		public int AlertTemplateId
		{
			get;
			set;
		}

		[Column("alert_message_type_id")]
		public byte AlertMessageTypeId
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

		[Column("message")]
		public string Message
		{
			get;
			set;
		}

		[Column("language_id")]
		public byte? LanguageId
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

/*
 * Maps alert_group_item_notification rows, each linking one alert group item to one notification
 * group with a creation date and creator; it implements ICreateDate only, as the table has no
 * change columns.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_group_item_notification")]
	public class AlertGroupItemNotification : IDataObject, ICreateDate
	{
		public long ChangeLogId => Id;

		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int Id
		{
			get;
			set;
		}

		[Column("alert_group_item_id")]
		public int AlertGroupItemId
		{
			get;
			set;
		}

		[Column("notification_group_id")]
		public int NotificationGroupId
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

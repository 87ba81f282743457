/*
 * Maps alert_group rows, each a named group with optional division, notification group, endpoint
 * and remote tracing object links, plus a status and who changed or created it and when. It
 * implements the shared data-object and date interfaces, so code working through those interfaces
 * can read its change log id and dates.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_group")]
	public class AlertGroup : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int Id
		{
			get;
			set;
		}

		/// <summary>
		/// Widens the int key to the long the IDataObject interface expects; it is computed from Id
		/// on each read.
		/// </summary>
		public long ChangeLogId => Id;

		[Column("division_id")]
		public int? DivisionId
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

		[Column("notification_group_id")]
		public int? NotificationGroupId
		{
			get;
			set;
		}

		[Column("endpoint_id")]
		public int? EndpointId
		{
			get;
			set;
		}

		[Column("tracing_object_type_id")]
		public byte? TracingObjectTypeId
		{
			get;
			set;
		}

		[Column("tracing_object_id_remote")]
		public long? TracingObjectIdRemote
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

		[Column("status_type_id")]
		public byte StatusTypeId
		{
			get;
			set;
		}
	}
}

/*
 * Maps alert_sub_type lookup rows: each subtype belongs to an alert type and carries names with
 * string key ids, monitor, display test type and notification level masks, a status and an
 * optional order number.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_sub_type")]
	public class AlertSubtype : IDataObject
	{
		/// <summary>
		/// Widens the unsigned Id, so the change log sees 40000 rather than the stored -25536.
		/// </summary>
		public long ChangeLogId => Id;

		/// <summary>
		/// The smallint key column is read and written through this signed mirror; the generated
		/// key 40000 arrives as -25536 and Id reports 40000.
		/// </summary>
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public short IdSigned
		{
			get
			{
				return (short)Id;
			}
			set
			{
				Id = (ushort)value;
			}
		}

		[NotMapped]
		public ushort Id
		{
			get;
			set;
		}

		[Column("alert_type_id")]
		public byte AlertTypeId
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

		[Column("name_string_key_id")]
		public int? NameStringKeyId
		{
			get;
			set;
		}

		[Column("description")]
		public string Description
		{
			get;
			set;
		}

		[Column("description_string_key_id")]
		public int? DescriptionStringKeyId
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

		[Column("test_type_display_flags")]
		public int DisplayTestTypeBitFlags
		{
			get;
			set;
		}

		[Column("notification_level_bit_flags")]
		public int NotificationLevelBitFlags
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

		[Column("order_number")]
		public byte? OrderNumber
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
	}
}

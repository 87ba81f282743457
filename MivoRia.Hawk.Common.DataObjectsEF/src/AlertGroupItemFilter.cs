/*
 * Maps alert_group_item_filter rows, each a filter attached to one alert group item, with a filter
 * type, its values kept together in one denormalized string, an optional associated object id or
 * key, regex and filter flag masks, status and audit fields.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_group_item_filter")]
	public class AlertGroupItemFilter : IDataObject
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

		[Column("status_type_id")]
		public byte StatusTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// Non-nullable signed mirror of FilterTypeId for the smallint column; the casts keep all
		/// 16 bits, so type 32768 is stored as -32768 and restored unchanged.
		/// </summary>
		[Column("filter_type_id")]
		public short FilterTypeIdSigned
		{
			get
			{
				return (short)FilterTypeId;
			}
			set
			{
				FilterTypeId = (ushort)value;
			}
		}

		/// <summary>
		/// Unsigned filter type used by callers; it is saved only through FilterTypeIdSigned.
		/// </summary>
		[NotMapped]
		public ushort FilterTypeId
		{
			get;
			set;
		}

		[Column("filter_values_denormalized")]
		public string FilterValuesDenormalized
		{
			get;
			set;
		}

		[Column("filter_associated_object_id")]
		public int? FilterAssociatedObjectId
		{
			get;
			set;
		}

		[Column("filter_associated_key")]
		public string FilterAssociatedKey
		{
			get;
			set;
		}

		[Column("regex_flags")]
		public int? RegexFlags
		{
			get;
			set;
		}

		[Column("filter_flags")]
		public int? FilterFlags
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

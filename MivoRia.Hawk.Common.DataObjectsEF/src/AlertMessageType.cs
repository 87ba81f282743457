/*
 * Maps alert_message_type lookup rows with a byte key, a name and description and an optional
 * string key id for each; it implements none of the shared data-object interfaces.
 */
using System;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_message_type")]
	public class AlertMessageType
	{
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public byte Id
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

		[Column("create_date")]
		public DateTime CreateDate
		{
			get;
			set;
		}
	}
}

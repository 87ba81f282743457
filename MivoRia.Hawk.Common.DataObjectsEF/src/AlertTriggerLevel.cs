/*
 * Maps alert_trigger_level lookup rows with a byte key, a name and description plus optional
 * string key ids, and a creation date but no change or contact fields.
 */
using System;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_trigger_level")]
	public class AlertTriggerLevel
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

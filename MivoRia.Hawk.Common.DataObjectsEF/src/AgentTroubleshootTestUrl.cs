/*
 * Maps agent_troubleshoot_test_url rows: a database-generated byte key, a URL and an optional
 * country id.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("agent_troubleshoot_test_url")]
	public class AgentTroubleshootTestUrl
	{
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public byte Id
		{
			get;
			set;
		}

		[Column("url")]
		public string Url
		{
			get;
			set;
		}

		[Column("country_id")]
		public short? CountryId
		{
			get;
			set;
		}
	}
}

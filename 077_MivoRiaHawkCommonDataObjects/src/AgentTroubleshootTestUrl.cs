using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Properties are set only by the mapper through private setters, so rows are only read from this table.
	/// </summary>
	[Table(Name = "agent_troubleshoot_test_url")]
	public class AgentTroubleshootTestUrl
	{
		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte Id { get; private set; }

		[Column(Name = "url", DbType = "VARCHAR(1024)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public string Url { get; private set; }

		/// <summary>
		/// Null means the URL is not tied to a country.
		/// </summary>
		[Column(Name = "country_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public short? CountryId { get; private set; }
	}
}

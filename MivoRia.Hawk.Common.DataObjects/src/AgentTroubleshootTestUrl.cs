using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Row of agent_troubleshoot_test_url. The properties are set only by the mapper through
    /// private setters, so rows are meant for reading, not for building inserts in code.
    /// </summary>
    [Table(Name = "agent_troubleshoot_test_url")]
    public class AgentTroubleshootTestUrl
    {
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; private set; }

        [Column(Name = "url", DbType = "VARCHAR(1024)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Url { get; private set; }

        /// <summary>
        /// Null when the address is not tied to a country.
        /// </summary>
        [Column(Name = "country_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? CountryId { get; private set; }
    }
}

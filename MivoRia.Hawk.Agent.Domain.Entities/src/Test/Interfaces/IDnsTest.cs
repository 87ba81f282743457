/*
 * Defines a DNS test as a base test plus additional configuration data and a single query type,
 * with a read-only interface mapped onto ISyntheticNodeTest and a mutable twin whose setter
 * carries no mapping.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(ISyntheticNodeTest))]
    public interface IDnsTest : IBaseTest, IAdditionalConfigurationDataFeature
    {
        /// <summary>
        /// ISyntheticNodeTest.DnsQueryTypeId
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "DnsQueryTypeId")]
        AvailableDnsQueryType DnsQueryTypeId { get; }
    }

    public interface IDnsTestMutable : IBaseTestMutable, IAdditionalConfigurationDataFeatureMutable
    {
        AvailableDnsQueryType DnsQueryTypeId { get; set; }
    }
}

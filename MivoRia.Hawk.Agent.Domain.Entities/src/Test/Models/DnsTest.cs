/*
 * Adds a DNS query type and an additional configuration string to the shared test settings
 * inherited from BaseTest. Both are auto-properties, and the explicit IDnsTestMutable and
 * IAdditionalConfigurationDataFeatureMutable members forward to them.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class DnsTest : BaseTest, IDnsTest, IDnsTestMutable, IAdditionalConfigurationDataFeature, IAdditionalConfigurationDataFeatureMutable
    {

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x0
        /// </summary>
        #region Public Properties
        public AvailableDnsQueryType DnsQueryTypeId { get; set; }

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x8
        /// </summary>
        public string AdditionalConfigurationData { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties

        AvailableDnsQueryType IDnsTestMutable.DnsQueryTypeId
        {
            get { return DnsQueryTypeId; }
            set { DnsQueryTypeId = value; }
        }

        /// <summary>
        /// The configuration text is stored exactly as given, null included, and nothing here
        /// parses it.
        /// </summary>
        string IAdditionalConfigurationDataFeatureMutable.AdditionalConfigurationData
        {
            get { return AdditionalConfigurationData; }
            set { AdditionalConfigurationData = value; }
        }

        #endregion Explicit Interface Properties
    }
}

/*
 * Registers an AutoMapper map from monitor test results to DNS trace result data, building each
 * destination through its constructor with true.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Converters;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class DnsDataProfile : global::AutoMapper.Profile
    {
        public DnsDataProfile()
        {
            this.CreateMap<IMonitorTestResults, SyntheticNodeDnsTraceTestResultsData>()
                .ConstructUsing(src => new SyntheticNodeDnsTraceTestResultsData(true));
        }

        /// <summary>
        /// Returns a fixed name, so AutoMapper lists this profile under the same name each time.
        /// </summary>
        public override string ProfileName
        {
            get
            {
                return "DnsDataProfile";
            }
        }
    }
}

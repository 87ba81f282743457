using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.Interfaces
{
    /// <summary>
    /// Decides from a DNS trace whether results should be dropped because of a network-wide outage.
    /// </summary>
    public interface ITestResultsFilter
    {
        /// <summary>
        /// Filter the test results as per network outage filter.
        /// </summary>
        /// <returns>True, if results are to be ignored because of the filter. Otherwise, false.</returns>
        bool FilterResults(DnsTraceData dnsTraceData);
    }
}

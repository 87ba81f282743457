/*
 * Contract that returns a boolean filter decision for one set of DNS trace data.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    public interface ITestResultsFilter
    {
        bool FilterResults(DnsTraceData dnsTraceData);
    }
}

/*
 * Factory contract that returns an ITestResultsFilter for network outage detection.
 */
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

namespace MivoRia.Hawk.Synthetic.Library.Factories
{
    public interface INetworkOutageDetectorFilterFactory
    {
        ITestResultsFilter Create();
    }
}

/*
 * Contract for results that carry a settable DNS trace; ITestResultsWaterfallData inherits it.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IDnsTraceData
	{
		DnsTraceData DnsTrace { get; set; }
	}
}

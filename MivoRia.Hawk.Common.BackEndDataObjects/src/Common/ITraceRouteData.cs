/*
 * Contract for results that carry a settable trace route; ITestResultsWaterfallData inherits it.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface ITraceRouteData
	{
		TraceRouteData TraceRoute { get; set; }
	}
}

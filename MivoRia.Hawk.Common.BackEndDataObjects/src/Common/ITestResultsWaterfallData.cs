/*
 * Waterfall results that gather debug-on-error results, ping, DNS trace, trace route and custom
 * data elements under one contract, with a conversion into a TestWaterfall.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface ITestResultsWaterfallData : ICustomDebugOnErrorTestResultsData, IPingData, IDnsTraceData, ITraceRouteData, ICustomDataElementContainer
	{
		TestWaterfall ConvertToTestWaterfall();
	}
}

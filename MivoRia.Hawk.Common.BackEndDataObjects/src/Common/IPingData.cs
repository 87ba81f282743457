/*
 * Contract for results that carry settable ping data; ITestResultsWaterfallData inherits it.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IPingData
	{
		PingData Ping { get; set; }
	}
}

/*
 * Extends test results data with a settable DOM time in milliseconds, beside the inherited total
 * time.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IDomTestResultsWaterfallData : ITestResultsData
	{
		int DomTimeMSec { get; set; }
	}
}

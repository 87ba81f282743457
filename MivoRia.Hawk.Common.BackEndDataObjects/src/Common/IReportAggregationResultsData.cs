/*
 * Adds a settable Results object to the aggregating report row contract.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IReportAggregationResultsData : IReportAggregationData
	{
		Results ResultsObject { get; set; }
	}
}

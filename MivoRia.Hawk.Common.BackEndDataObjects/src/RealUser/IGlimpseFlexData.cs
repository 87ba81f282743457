/*
 * Aggregating real-user data backed by a settable flex record, with dimension keys looked up by
 * JSON path or by string key.
 */
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	public interface IGlimpseFlexData : IReportAggregationData
	{
		GlimpseFlexRecord FlexRecord { get; set; }

		string GetDimensionKey(JsonPath jsonPath);
		string GetDimensionKey(string key);
	}
}

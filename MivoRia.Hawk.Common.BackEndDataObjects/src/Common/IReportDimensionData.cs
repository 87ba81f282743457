/*
 * Adds key lookup to the registered-dimension contract: given a filter and that filter's
 * object-generation delegate, an implementer returns the dimension key as an untyped object.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IReportDimensionData : IReportDimensionRegistered
	{
		object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject);
	}
}

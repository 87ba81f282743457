/*
 * Base of the report dimension contracts, listing the non-date custom report keys an implementer
 * registers as dimensions.
 */
using System.Collections.Generic;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IReportDimensionRegistered
	{
		List<AvailableLightCustomReportNonDateKey> RegisteredDimensions { get; }
	}
}

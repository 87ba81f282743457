/*
 * Generic feeder job over items of type T: it names an object type, holds the list of items to be
 * fed and a logger, and hands out Hawk data contexts, with one overload taking a timeout in
 * seconds.
 */
using System.Collections.Generic;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IFeederSyntheticTestJob<T>
	{
		AvailableObjectType ObjectType { get; }
		List<T> ListItemsToBeFed { get; }

		ILogger Log { get; }

		IHawkDataContext GetHawkDataContext(int timeoutSec);
		IHawkDataContext GetHawkDataContext();
	}
}

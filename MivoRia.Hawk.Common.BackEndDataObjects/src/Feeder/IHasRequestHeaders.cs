/*
 * Collects request header flyweights one at a time through a bool-returning add, and exposes their
 * count, list and a specific-setting flag.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IHasRequestHeaders
	{
		bool AddRequestHeader(FeederAssociatedRequestHeaderFlyweight requestHeader);

		int CountRequestHeaders { get; }
		IList<FeederAssociatedRequestHeaderFlyweight> ListRequestHeaders { get; }
		bool UtilizeRequestSettingSpecific { get; }
	}
}

/*
 * Feeder job lookup by division id, returning a division or its time zone, and reporting whether
 * the first feed has completed.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IFeederDivisionJob
	{
		bool IsFirstFeedComplete { get; }

		FeederDivision GetDivision(int divisionId);
		FeederTimeZone GetTimeZone(int divisionId);
	}
}

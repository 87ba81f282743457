using System;
using System.Globalization;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.Utility;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
	/// <summary>
	/// NOTE: this is a NEW commENG based Core service web request job used by the new ScheduleJob and corrsponding result submission jobs
	/// to submit results to the new replacement/successor commENG counterpart while REPLACING the old legacy jobs and corrsponing services based upon BaseServerWebRequestJob 
	/// <para>Spawned on-demand by the ScheduleJob, Synthetic or Ping jobs, this job submits the test results to the commENG service,
	/// whether they are DNS trace hops ping trace test results (not managed by a queued-up worker job pool since they don't require the additional
	/// asynchronous processing time), or a Synthetic test results or a ping test results to the commENG service along with the corresponding legacy web request
	/// headers that indicate the monitor type (i.e. CT for synthetic or PT for ping) that thte Core commENG service responsible for processing the submitted results
	/// </para>
	/// </summary>
	internal abstract class BaseServerWebRequestJob2 : BaseCommEngWebRequestJob
	{
		protected BaseServerWebRequestJob2(string timeIntervalKey, string serverUrl)
			: base(timeIntervalKey, serverUrl)
		{ }

		/// <summary>
		/// Same format as the legacy base: instantaneous results show inst, m and d; others show
		/// id, m and the sortable report time in w.
		/// </summary>
		internal static string GetJobDetails(Results result, bool applyTrailingComma = true)
		{
			var details = string.Empty;

			if (result != null)
			{
				if (!result.IsInstantaneous)
				{
					details = GetJobDetails(result.TestId, result.MonitorTypeValue, result.ReportTimestamp, applyTrailingComma);
				}
				else
				{
					details = string.Format(CultureInfo.InvariantCulture, "inst={0}, m={1}, d={2}{3}",
						result.InstantaneousId, (int)result.MonitorTypeValue, result.DivisionId, applyTrailingComma ? ", " : string.Empty);
				}
			}

			return details;
		}
		internal static string GetJobDetails(long testId, AvailableMonitorType monitorType, DateTime reportTimestamp,
			bool applyTrailingComma = true)
		{
			return string.Format(CultureInfo.InvariantCulture, "id={0}, m={1}, w={2}{3}",
				testId, (int)monitorType, DateTimeUtility.GetString(reportTimestamp, DateTimeUtility.Format.DefaultSortString), applyTrailingComma ? ", " : string.Empty);
		}

		protected override string GetNextWebRequestHeaders()
		{
			// Null is returned, so no identification headers are sent with these requests.
			return null; //NOTE: no longer needed/obselete in a commENG world
		}

		protected override bool ValidateResponseData(byte[] responseData)
		{
			// Every response is accepted without reading headers, so the activation token is never
			// updated here.
			return true; //NOTE: no longer needed/obselete in a commENG world
		}
	}
}

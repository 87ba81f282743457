/*
 * Builds a bounded queue of Results processed by TJob worker jobs, with its limits exposed as
 * configuration parameters named after the job type. The stopwatch started in the constructor
 * gives the time base: Enqueue stamps each accepted item with the seconds elapsed on it, and
 * BaseResultsJob.Run later compares that stamp with the current elapsed value to expire stale
 * add-on tests. The pool also reports its queue state as an HTML monitor page and raises OnJobDone
 * for finished results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
	internal abstract class BaseResultsJobPool<TJob> : QueueJobPool<Results, TJob>, IMonitorQuery
		where TJob : Job, new()
	{
		private static readonly string TJobTypeName = typeof(TJob).Name;
		private static readonly string CleanTJobTypeName = TJobTypeName.Replace("Job", String.Empty);
		#region Configurable Parameters
		private static readonly string ParameterMaxAddOnTestAgeSec = $"{CleanTJobTypeName}MaxAddOnTestAgeSec";
		private static readonly string ParameterMaxAddOnTestAgeSecDescription =
			$"Specifies the maximum age in seconds that an add-on test for the {TJobTypeName} worker job may remain in the pending processing queue before being considered expired, its execution skipped and the primary test results being queued up for return to Core without attached add-on test results. Set to 0 to disable add-on test expiration.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxAddOnTestAgeSecLimits = new ConfigParameterIntegerLimits(30, 0, 86400);

		private static readonly string ParameterMaxAllowedJobs = $"{CleanTJobTypeName}MaxAllowedJobs";
		private static readonly string ParameterMaxAllowedJobsDescription =
			$"Specifies the absolute cap limit of total number of {TJobTypeName} worker jobs that will be created.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxAllowedJobsLimits = new ConfigParameterIntegerLimits(10, 1, 100);

		private static readonly string ParameterMaxJobsPerCore = $"{CleanTJobTypeName}MaxJobsPerCore";
		private static readonly string ParameterMaxJobsPerCoreDescription =
			$"Specifies the number of background processing {TJobTypeName} parallel worker jobs that will be created per CPU core (as defined by dynamic config settings) and capped by the {ParameterMaxAllowedJobs} configuration setting.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxJobsPerCoreLimits = new ConfigParameterIntegerLimits(2, 1, 10);

		public static int MaxAddOnTestAgeSec { get; private set; } = ParameterMaxAddOnTestAgeSecLimits.DefaultInt;
		public static int MaxAllowedJobs { get; private set; } = ParameterMaxAllowedJobsLimits.DefaultInt;
		public static int MaxJobsPerCore { get; private set; } = ParameterMaxJobsPerCoreLimits.DefaultInt;
		#endregion Configurable Parameters

		public event EventHandler<ResultsEventArgs> OnJobDone;

		public int MaxTestsToRequest
		{
			get
			{
				// Number of idle job slots, e.g. 10 jobs with 4 queued items gives 6; a queue
				// longer than the job count gives 0, not a negative value.
				return Math.Max(0, CountJobs - CountQueue);
			}
		}

		public abstract string MonitorDescription { get; }

		public abstract string MonitorName { get; }

		protected Stopwatch AddOnTestsEnqueueTimeBase { get; } = new Stopwatch();

		public virtual int TimeBaseElapsedSeconds => (int)AddOnTestsEnqueueTimeBase.Elapsed.TotalSeconds;


		protected static void AddParameters(ConfigParameterContainer parameters)
		{
			// Each parameter's delegate writes the matching static property whenever the
			// configuration value is applied.
			new IntConfigParameter
			(
				ParameterMaxAddOnTestAgeSec,
				ParameterMaxAddOnTestAgeSecDescription,
				ParameterMaxAddOnTestAgeSecLimits,
				ConfigParameter.InputTypes.TextBox | ConfigParameter.InputTypes.View,
				v_ => MaxAddOnTestAgeSec = v_
			)
			.AddTo(parameters);
			new IntConfigParameter
			(
				ParameterMaxAllowedJobs,
				ParameterMaxAllowedJobsDescription,
				ParameterMaxAllowedJobsLimits,
				ConfigParameter.InputTypes.TextBox | ConfigParameter.InputTypes.View,
				v_ => MaxAllowedJobs = v_
			)
			.AddTo(parameters);
			new IntConfigParameter
			(
				ParameterMaxJobsPerCore,
				ParameterMaxJobsPerCoreDescription,
				ParameterMaxJobsPerCoreLimits,
				ConfigParameter.InputTypes.TextBox | ConfigParameter.InputTypes.View,
				v_ => MaxJobsPerCore = v_
			)
			.AddTo(parameters);
		}

		protected BaseResultsJobPool(byte currentFileVersion, string cacheFileName, int maxParallelJobs)
			: base(currentFileVersion, cacheFileName, FileUtility.DirectoryCache, maxParallelJobs)
		{
			// Starting here makes every stamp relative to the pool's construction.
			AddOnTestsEnqueueTimeBase.Start();
		}

		public virtual string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			var log = new HtmlWriter();
			var format = MivoRia.Common.Interfaces.Core.MonitorFormat.Html;
			log.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

			log.Table().TableKeyValueHeader();
			log.TableKeyValueRecord("Max-Queue", MaxQueueSize);
			log.TableKeyValueRecord("Count-Jobs", CountJobs);
			log.TableKeyValueRecord("Count-Queue",CountQueue);
			log.TableEnd().BodyEndHtmlEnd();

			return log.ToString();
		}

		public override bool Enqueue(Results item, bool doResume)
		{
			bool success = false;

			lock (_lockQueue)
			{
				// The capacity check and the stamp are made under the same lock, so the count
				// cannot change between the test and the insert.
				if (_queueData.Count < MaxQueueSize)
				{
					BaseResultsJob.SetAddOnTestSubmissionTimeOffset(item, TimeBaseElapsedSeconds);
					success = base.Enqueue(item, doResume);
				}
			}

			// A full queue leaves the item unstamped and unqueued, and the caller gets false.
			if (!success)
				Log?.Warn("{0}.Enqueue - Not enough capacity (id={1}, m={2})", GetType().Name, item.TestId, (int)item.MonitorTypeValue);

			return success;
		}

		public override void ReadWrite(bool read)
		{
			// In test mode the cache file is neither read nor written.
			if (!BaseJob.IsInTestMode)
				base.ReadWrite(read);
		}

		public void DoOnJobDone(Results results)
		{
			// Does nothing when no handler is subscribed.
			OnJobDone?.Invoke(this, new ResultsEventArgs(results));
		}
	}
}

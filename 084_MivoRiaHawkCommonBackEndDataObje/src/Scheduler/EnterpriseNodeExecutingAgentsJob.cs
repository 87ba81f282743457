/*
 * Keeps, for each enterprise or private synthetic location, an EnterpriseNodeExecutingAgents
 * record of which agent machines may execute tests, and rebuilds that set every run from the
 * schedule-server synthetic-location job. The DictionaryJob base persists the dictionary to a gzip
 * dat file in the cache directory. Init creates the singleton and registers it for monitor
 * queries. Initialize requires the schedule-server machine and synthetic-location singletons to
 * exist first. DoWork runs the base work before the rebuild on the first iteration and after it on
 * later ones. CanAgentExecute and the monitor query read the dictionary that the rebuild swaps in.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
	/// <summary>
	/// Dictionary key is the synthetic location id, and the value is that location's
	/// executing-agent record.
	/// </summary>
	public class EnterpriseNodeExecutingAgentsJob : DictionaryJob<short, EnterpriseNodeExecutingAgents>,
		IMonitorQuery
	{
		// Define the constant class name (used for locking the singleton initialization step).
		public const string ClassName = "EnterpriseNodeExecutingAgentsJob";

		// Define parameter name and description constants.

		private const string ParameterAgentTestExecutionRestrictionEnabled = "EnterpriseNodeExecutingAgentsTestExecutionRestrictionEnabled";
		private const string ParameterAgentTestExecutionRestrictionEnabledDescription = "Specifies whether restricting enterprise agent test execution is enabled.";
		private const bool ParameterAgentTestExecutionRestrictionEnabledDefault = true;
		/// <summary>
		/// Set only through the bool parameter callback; when false, CanAgentExecute admits every
		/// agent without any lookup.
		/// </summary>
		private static bool _shouldRestrictExecution = true;

		private const string ParameterAgentMaxInactivitySec = "EnterpriseNodeExecutingAgentsMaxInactivitySec";
		private const string ParameterAgentMaxInactivitySecDescription = "Specifies the maximum number of seconds an enterprise agent can be inactive before it is considered to have degraded health and is eligible to be removed as a test-executing agent by the population leader.";
		private static readonly ConfigParameterIntegerLimits ParameterAgentMaxInactivitySecLimits = new(60L, 5L, 500L);
		/// <summary>
		/// Passed to each location record's SetExecutingAgents as its inactivity threshold; it
		/// starts at the limits' default value.
		/// </summary>
		private static int _maxAgentInactivitySec = ParameterAgentMaxInactivitySecLimits.DefaultInt;

		private const string ParameterRunFreqSec = "EnterpriseNodeExecutingAgentsRunFreqSec";
		private const string ParameterRunFreqSecDescription = "Specifies the frequency (in seconds) enterprise executing agent data is built.";
		private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new(60L, 30L, 300L);
		/// <summary>
		/// Copied into RunFrequencySec by the constructor; later config changes update both this
		/// field and a live instance.
		/// </summary>
		private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;

		/// <summary>
		/// Guards singleton creation and the run-frequency callback, so a config change that races
		/// with Init still reaches the new instance.
		/// </summary>
		private static object _lockInstance = new();
		public static EnterpriseNodeExecutingAgentsJob Instance { get => _instance; }

		private const string MonitorParameterLocation = "location";

		/// <summary>The dat file.</summary>
		private const string Filename = "enterprise_node_executing_agents.dat.gz";
		private static EnterpriseNodeExecutingAgentsJob _instance;

		private ScheduleServerFeederMachineJob _machineJob;
		private ScheduleServerFeederSyntheticLocationJob _syntheticLocationJob;

		public string MonitorName
		{
			get => "enterprise-node-executing-agent";
		}

		public string MonitorDescription
		{
			get => $"Displays the test-execution status of enterprise node agents.<br>Use the format parameter '{MonitorParameterLocation}' to specify a specific synthetic location.";
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		private EnterpriseNodeExecutingAgentsJob()
			: base(Filename, FileUtility.DirectoryCache)
		{
			// Initialize the start-up run frequency of the job.
			RunFrequencySec = _runFreqSec;
		}

		/// <summary>
		/// Initializes the Singleton.
		/// </summary>
		public static EnterpriseNodeExecutingAgentsJob Init()
		{
			// locking the creation and assignment
			lock (_lockInstance)
			{
				// if the instance is null, we do not have an instance yet.  So go ahead and create that instance
				if (_instance == null)
				{
					_instance = new EnterpriseNodeExecutingAgentsJob();
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				// else its not null, throw an already initialized exception)
				else
				{
					// A second Init always throws; the instance is created once per process.
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}
			// return the instance
			return _instance;
		}

		/// <summary>
		/// Adds the parameters with type to the provided parameter container.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			parameters.Add(new IntConfigParameter(
				ParameterRunFreqSec,
				ParameterRunFreqSecDescription,
				ParameterRunFreqSecLimits,
				val =>
				{
					lock (_lockInstance)
					{
						_runFreqSec = val;
						if (_instance != null)
							_instance.RunFrequencySec = _runFreqSec;
					}
				}));

			parameters.Add(new BoolConfigParameter(
				ParameterAgentTestExecutionRestrictionEnabled,
				ParameterAgentTestExecutionRestrictionEnabledDescription,
				ParameterAgentTestExecutionRestrictionEnabledDefault,
				val => _shouldRestrictExecution = val));
		}

		protected override void Initialize()
		{
			// Both casts require the feeder singletons to be the schedule-server subclasses, and
			// their Init must run before this job initializes; a null instance throws
			// SingletonNotInitializedException.
			_machineJob = (ScheduleServerFeederMachineJob)FeederMachineJob.Instance ?? throw new SingletonNotInitializedException();
			_syntheticLocationJob = (ScheduleServerFeederSyntheticLocationJob)FeederSyntheticLocationJob.Instance ?? throw new SingletonNotInitializedException();

			base.Initialize();
		}

		public override bool DoWork() => DoWork(true);

		public bool DoWork(bool doReadWrite)
		{
			// Read once so both checks below use the same value, even if base.DoWork changes the
			// flag.
			var isFirstIteration = IsFirstIteration;
			// On the first run the base work comes first, so the rebuild's this[...] lookups can
			// start from whatever that call placed in the dictionary.
			if (doReadWrite && isFirstIteration)
				base.DoWork();

			SetExecutingAgents(DateTime.UtcNow);

			// On later runs the base work follows the rebuild and handles the fresh dictionary;
			// with doReadWrite false only the rebuild happens.
			if (doReadWrite && !isFirstIteration)
				base.DoWork();

			// Always true, so the job stays scheduled.
			return true;
		}

		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			if (parameters is not null)
			{
				// The location value must parse as a short and have a record. Otherwise, for
				// example with "location=abc" or an unknown id, the method falls through to the
				// full summary.
				if (parameters.TryGetValue(MonitorParameterLocation, out var sSyntheticLocationId) &&
					short.TryParse(sSyntheticLocationId, out var syntheticLocationId))
				{
					var executingAgents = this[syntheticLocationId];
					if (executingAgents is not null)
					{
						var hw = new HtmlWriter();
						hw.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.KeyValueRecords, $"{MonitorName}:{MonitorParameterLocation}={syntheticLocationId}"));
						hw.Append(executingAgents.GetMonitorContent(MonitorFormat.KeyValueRecords));
						hw.BodyEndHtmlEnd();
						return hw.ToString();
					}
				}
			}

			return GetMonitorResultsAll();
		}

		public bool CanAgentExecute(int agentMachineId)
		{
			if (!_shouldRestrictExecution)
				return true;

			FeederMachine machine = _machineJob[agentMachineId];
			// An agent whose machine is unknown to the machine job is refused, unless restriction
			// is disabled.
			if (machine is null)
				return false;

			short syntheticLocationId = machine.SyntheticLocationId;

			EnterpriseNodeExecutingAgents executingAgents = this[syntheticLocationId];
			// If the specified synthetic location has no executing agents associated with it, the job may have just run or may have not yet run.
			// Either way, the population leader doesn't know yet it may be receiving instructions from an agent in a different synthetic location.
			// If we disallowed agents from executing until the job is known to have run, we would likely never allow any enterprise agents to execute in situations that could not be easily rectified.
			if (executingAgents is null)
				return true;

			return executingAgents.CanAgentExecute(agentMachineId);
		}

		private void SetExecutingAgents(DateTime utcNow)
		{
			var timer = new LoggerTimer(Log);

			// A null list, from a missing job or a connection-only mode, gives a count of 0, so an
			// empty dictionary is swapped in and every location is cleared.
			List<short> listSyntheticLocationIds = _syntheticLocationJob?.GetListEnterpriseAndPrivateSyntheticLocationIds();
			int totalCountLocationIds = listSyntheticLocationIds?.Count ?? 0;
			IDictionary<short, EnterpriseNodeExecutingAgents> resultsDictionary = new Dictionary<short, EnterpriseNodeExecutingAgents>(totalCountLocationIds);
			for (int i = 0; i < totalCountLocationIds; ++i)
			{
				short syntheticLocationId = listSyntheticLocationIds[i];
				// The existing record is reused and updated in place, so its state carries from
				// one run to the next.
				EnterpriseNodeExecutingAgents executingAgents = this[syntheticLocationId];
				if (executingAgents is null)
					executingAgents = new() { SyntheticLocationId = syntheticLocationId };

				executingAgents.SetExecutingAgents(utcNow, _maxAgentInactivitySec);
				// Locations left with zero executing agents are dropped; CanAgentExecute then
				// finds no record and allows the agent.
				if (executingAgents.Count > 0)
					resultsDictionary[syntheticLocationId] = executingAgents;
			}

			// https://stackoverflow.com/a/17528494
			lock (_lockDictionary)
				(_dictionaryData, resultsDictionary) = (resultsDictionary, _dictionaryData);

			// Timing is logged only when at least one location was processed.
			if (0 < totalCountLocationIds)
			{
				timer.Counter = totalCountLocationIds;
				timer.Stop();
			}
		}

		private string GetMonitorResultsAll()
		{
			var hw = new HtmlWriter();
			hw.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.KeyValueRecords, MonitorName))
				.Table()
				.TableKeyValueHeader();

			lock (_lockDictionary)
			{
				// Read under the same lock as the rows, so the printed count matches the table
				// below.
				int count = Count;
				hw.TableKeyValueRecord("Count", count)
					.TableEnd();

				if (count > 0)
				{
					hw.Hr()
						.Table()
						.Tr()
						.Th("Synthetic-Location-Id")
						.Th("Name")
						.Th("Count-Executing")
						.TrEnd();

					foreach (EnterpriseNodeExecutingAgents executingAgents in _dictionaryData.Values)
					{
						short syntheticLocationId = executingAgents.SyntheticLocationId;
						// Uses an empty name when the location job or the entry is missing.
						string name = FeederSyntheticLocationJob.Instance?[syntheticLocationId]?.Name ?? string.Empty;
						// Each id links back to this monitor with the location parameter, which
						// renders the single-location view.
						hw.Tr()
							.Td()
							.Anchor($"./query?name={MonitorName}&parameters={MonitorParameterLocation},{syntheticLocationId}", syntheticLocationId)
							.TdEnd()
							.Td(name)
							.Td(executingAgents.Count);
					}

					hw.TableEnd();
				}
			}

			hw.BodyEndHtmlEnd();
			return hw.ToString();
		}
	}
}

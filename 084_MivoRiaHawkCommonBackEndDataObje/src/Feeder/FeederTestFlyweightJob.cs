/*
 * Keeps an in-memory cache of test flyweights keyed by test id and estimates how often each test
 * should run on each node. A feed reads either a delta of tests by change date or every active
 * test, and records its progress in shared configuration parameters. AddParameters binds those
 * parameters to static fields, and Initialize copies the fields onto the single instance that Init
 * creates. Static helpers walk the test, test-folder and product chain to resolve nodes, run
 * settings, advanced settings, schedules and time zone. GetExpectedTestCounts combines them to
 * count expected runs per node and monitor type inside a report window, and
 * DetermineExpectedTestCounts folds those counts into aggregate records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Validation;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Alerts;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	#region ========== FeederTestFlyweightJob ==========

	/// <summary>
	/// Singleton feeder job whose cache maps a test id to a FeederTestFlyweight; the base class
	/// drives the delta and full feed cycle and calls the overrides below.
	/// </summary>
	public class FeederTestFlyweightJob : DictionaryDeltaFullFeederJob<long, FeederTestFlyweight>
	{
		public const string ClassName = "FeederTestFlyweightJob";
		private const string FeederJobType = "TestFlyweight";
		private const string ParameterBGPTestDefaultRunFreq = "BGPTestDefaultRunFreq";
		private const string ParameterBGPTestDefaultRunFreqDescription = "This specifies the default run frequency for a BGP test";

		/// <summary>
		/// Every parameter name is built from FeederJobType, giving for example
		/// "LastDeltaFeedTestFlyweightUtc"; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc look
		/// up _parameters by these exact strings.
		/// </summary>
		private static readonly string ParameterLastDeltaFeedUtc = $"LastDeltaFeed{FeederJobType}Utc";
		private static readonly string ParameterLastDeltaFeedUtcDescription = $"Specifies the most recent time (utc) in which the delta feed ran for the '{FeederJobType}' job.";

		private static readonly string ParameterLastFullFeedUtc = $"LastFullFeed{FeederJobType}Utc";
		private static readonly string ParameterLastFullFeedUtcDescription = $"Specifies the most recent time (utc) in which the full feed ran for the '{FeederJobType}' job.";

		private static readonly string ParameterMaxCachedMetrics = $"MaxCachedFeederMetrics{FeederJobType}";
		private static readonly string ParameterMaxCachedMetricsDescription = $"Specifies the max-#-of-cached {FeederJobType} feeder-metric items.";

		private static readonly string ParameterMaxChangeDatePrevUtc = $"MaxChangeDatePrev{FeederJobType}Utc";
		private static readonly string ParameterMaxChangeDatePrevUtcDescription = $"Specifies the maximum previous change-date (utc) of the data held by the last '{FeederJobType}' job run, which is used for delta-feeds to resume from the last time processing occurred.";

		private static readonly string ParameterRunFreqSecDelta = $"RunFreqSecDelta{FeederJobType}";
		private static readonly string ParameterRunFreqSecDeltaDescription = $"Specifies the frequency for running the delta feed for the {FeederJobType}.";

		private static readonly string ParameterRunFreqSecFull = $"RunFreqSecFull{FeederJobType}";
		private static readonly string ParameterRunFreqSecFullDescription = $"Specifies the frequency for running the full feed for the {FeederJobType}.";

		/// <summary>
		/// Range for the BGP default run frequency; its Default is also the fallback the BGP
		/// parameter setter uses when a value is not a defined AvailableTestFrequency.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterBGPTestDefaultRunFreqLimits = new ConfigParameterIntegerLimits(defaultLong: 1152921504606846975L, minLong: 0, maxLong: 8070450532253521237L);

		private const string FeederFileName = "feeder_test_flyweight.dat.gz";

		/// <summary>
		/// These statics receive configuration values before any instance exists, and Initialize
		/// later copies them onto the instance.
		/// </summary>
		private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

		private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
		private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
		private static long _bgpTestDefaultRunFreq = ParameterBGPTestDefaultRunFreqLimits.Default;
		/// <summary>
		/// Guards only the creation of the singleton in Init.
		/// </summary>
		private static object _lockTest = new();
		/// <summary>
		/// Set by AddParameters; the timestamp and change-date keys used by the Update methods are
		/// added to it only when AddParameters runs with isHost false.
		/// </summary>
		private static ConfigParameterContainer _parameters;
		private static DateTime _lastDeltaFeedUtcStatic;
		private static DateTime _lastFullFeedUtcStatic;
		private static DateTime _maxChangeDatePrevUtcStatic;

		private static FeederTestFlyweightJob _instance;

		/// <summary>
		/// Query-string keys for the division, product and test-folder filters; they are registered
		/// in CreateAdditionalTableRecordsForSearchOnClick and read in GetCustomMonitorResults.
		/// </summary>
		private const string MonitorParameterDivisionId = "d";
		private const string MonitorParameterProductId = "p";
		private const string MonitorParameterTestFolderId = "f";

		public static FeederTestFlyweightJob Instance => _instance;

		/// <summary>
		/// Each {0} in the help text is replaced by FeederJobType, so the text reads "TestFlyweight
		/// totals" and so on.
		/// </summary>
		public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
			$" via the parameter 'id', provided that the process is not a feeder process.\n" +
			$"Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
			$"Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\n" +
			$"Furthermore, you can also search by division via the 'd' parameter,\n" +
			$"by product via the 'p' parameter,\n" +
			$"and/or by test-folder via the 'f' parameter.", FeederJobType);

		public override string MonitorName => "test-flyweight";

		/// <summary>
		/// Protected, so instances come only from Init; the feeder file name is handed to the base,
		/// and IsCompressed matches its .gz suffix.
		/// </summary>
		protected FeederTestFlyweightJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			IsCompressed = true;
		}

		/// <summary>
		/// Used by all monitor process to messages on how to control the feeder.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			// The container is kept so that a later feed can write its timestamps back through it.
			_parameters = parameters;

			ConfigParameter parameter;

			// Only a non-host process registers the run frequencies and feed timestamps. Each
			// OnSetValue handler copies the new value into its static field, which Initialize
			// reads. The max-cached-metrics parameter further down is registered in both cases.
			if (!isHost)
			{
				parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
				parameter.OnSetValue += (sender, _) =>
				{
					_runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
				};
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
				parameter.OnSetValue += (sender, _) =>
				{
					_runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
				};
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Utc);
				parameter.OnSetValue += (sender, _) =>
				{
					_lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				};
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Utc);
				parameter.OnSetValue += (sender, _) =>
				{
					_lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				};
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Utc);
				parameter.OnSetValue += (sender, _) =>
				{
					_maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				};
				parameters.Add(parameter);
			}

			parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
			parameter.OnSetValue += (sender, _) =>
			{
				_maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(parameter);
		}

		public static void AddParametersForBgp(ConfigParameterContainer parameters)
		{
			// The setter accepts a value only if it is a defined AvailableTestFrequency member and
			// otherwise stores the limit's default, so _bgpTestDefaultRunFreq always holds either
			// a defined frequency or that default. GetTargetedSyntheticLocations applies the value
			// to BGP-only tests.
			parameters.Add(new LongConfigParameter(
							   ParameterBGPTestDefaultRunFreq,
							   ParameterBGPTestDefaultRunFreqDescription,
							   ParameterBGPTestDefaultRunFreqLimits,
							   (x) =>
							   {
								   if(Enum.IsDefined(typeof(AvailableTestFrequency), x))
									   _bgpTestDefaultRunFreq = x;
								   else
									   _bgpTestDefaultRunFreq = ParameterBGPTestDefaultRunFreqLimits.Default;
							   }
							   ));
		}

		/// <summary>
		/// Creates the instance under _lockTest and registers it with the monitor query singleton.
		/// A second call throws SingletonAlreadyInitializedException, so this must run exactly once
		/// per process.
		/// </summary>
		public static FeederTestFlyweightJob Init()
		{
			lock(_lockTest)
			{
				if(_instance == null)
				{
					_instance = new FeederTestFlyweightJob(true, true);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

		/// <summary>
		/// Resolves the final node set for a test. It gathers node ids from the first
		/// non-inheriting level of the test chain, then either merges in the members of the node
		/// groups (all test types but node-to-node) or strips backbone nodes (node-to-node). It
		/// then validates the ids into FeederSyntheticLocation objects for the division.
		/// testRunSettings receives whichever level supplied the ids, and it is overridden for
		/// BGP-only tests.
		/// </summary>
		public static IDictionary<short, FeederSyntheticLocation> GetTargetedSyntheticLocations(int productId, int testFolderId, IFeederTest test, ref ITestRunSettings testRunSettings, Dictionary<int, bool> dictionaryTestFolderIds, FeederDivision feederDivision, bool checkForBgp = true)
		{
			// These flags are shared by ref across the chain walk. Starting useParent at true lets
			// the walk go on to the folder and product when the test does not decide.
			bool useParent = true;
			bool isMissingSomething = false;

			// The folder dictionary is handed to ValidateTestFolderId throughout the walk, so it
			// is reset here to keep state from a previous walk out of this one.
			dictionaryTestFolderIds.Clear();

			IDictionary<short, bool> dictionarySyntheticLocationIds = GetDictionarySyntheticLocationIds(productId: productId,
						testFolderId: testFolderId,
						test: test,
						testRunSettings: ref testRunSettings,
						isMissingSomething: ref isMissingSomething,
						useParent: ref useParent,
						dictionaryTestFolderIds: dictionaryTestFolderIds);

			IDictionary<short, FeederSyntheticLocation> result;

			// Only the node-to-node should prepare for a backbone
			if(test.TestType != AvailableTestType.NodeToNode)
			{
				// The group walk visits the same folders again, so the dictionary is cleared once
				// more. useParent and isMissingSomething are not reset and carry over from the id
				// walk.
				dictionaryTestFolderIds.Clear();

				IList<int> listSyntheticLocationGroupIds = GetListSyntheticLocationGroupIds(productId: productId,
					testFolderId: testFolderId,
					test: test,
					isMissingSomething: ref isMissingSomething,
					useParent: ref useParent,
					dictionaryTestFolderIds: dictionaryTestFolderIds);

				// When the group job is not running, the id dictionary from the chain walk is kept
				// unchanged.
				dictionarySyntheticLocationIds = FeederSyntheticLocationGroupJob.Instance?.MergeNodeGroupsToNodeDictionary(listSyntheticLocationGroupIds, dictionarySyntheticLocationIds) ?? dictionarySyntheticLocationIds;
			}
			else
			{
				dictionarySyntheticLocationIds = RemoveBackboneNodesForNodeToNode(feederDivision, dictionarySyntheticLocationIds);
			}

			// Yields null when the synthetic-location job is not running. In that case a BGP-only
			// test falls through to the BGP branch with no nodes found.
			result = FeederSyntheticLocationJob.Instance?.ValidateSyntheticLocationIds(dictionarySyntheticLocationIds: dictionarySyntheticLocationIds,
				monitorTypeBitFlags: test?.MonitorTypeBitFlags ?? 0,
				isAddingSyntheticLocation: true,
				feederDivision: feederDivision,
				testRunSettings: testRunSettings);

			// BGP requires a special node when that is the only type and if there are no other BGP nodes.
			// If we got any BGP nodes in the above result then we are good to go.
			if (checkForBgp && test.MonitorTypeBitFlags.HasMonitorTypeBgpOnly())
			{
				// ok, we force in a BGP node in a few conditions
				// override the runtime in case the test'ss runtime is too small.  We check here to make sure we pick a BGP node which has the right runtime
				bool gotTheRightBgpNode = false;

				// One BGP-network node in the validated set is enough to keep the set as it is.
				if (result != null)
				{
					foreach (FeederSyntheticLocation syntheticLocation in result.Values)
					{
						if (syntheticLocation.IsSyntheticNetworkTypeBgp)
						{
							gotTheRightBgpNode = true;
							break;
						}
					}
				}

				// With no BGP node present, the whole result is replaced by the BGP nodes for the
				// test's division, not merged with it.
				if (!gotTheRightBgpNode)
					result = FeederSyntheticLocationJob.Instance?.GetBgpNodes(testDivisionId: test.DivisionId);

				// The test itself becomes the settings source, with the configured BGP default
				// frequency and round robin turned off. Callers that read testRunSettings
				// afterwards therefore see these values, not the inherited ones.
				testRunSettings = test;
				testRunSettings.RunMinuteBitFlags = _bgpTestDefaultRunFreq;

				testRunSettings.RoundRobinType = AvailableRoundRobinType.None;
				testRunSettings.RoundRobinAmount = 0;
			}

			return result;
		}

		/// <summary>
		/// Walks the chain for group ids only, with fresh flags. Unlike
		/// GetTargetedSyntheticLocations it does not clear dictionaryTestFolderIds, so the caller
		/// must pass it empty.
		/// </summary>
		public static IList<int> GetTargetedSyntheticLocationGroupIds(int productId, int testFolderId, IFeederTest test, Dictionary<int, bool> dictionaryTestFolderIds)
		{
			bool isMissingSomething = false;
			bool useParent = true;

			return GetListSyntheticLocationGroupIds(productId: productId,
				testFolderId: testFolderId,
				test: test,
				isMissingSomething: ref isMissingSomething,
				useParent: ref useParent,
				dictionaryTestFolderIds: dictionaryTestFolderIds);
		}


		/// <summary>
		/// Go through the chain of test, test folder, product, and globals
		/// </summary>
		public static IDictionary<short, bool> GetDictionarySyntheticLocationIds(int productId, int testFolderId, IFeederTest test, ref ITestRunSettings testRunSettings, ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds)
		{
			// Each level is consulted only while useParent is still true, and the first level
			// whose UtilizeScheduleSettingParent is false supplies both the ids and
			// testRunSettings. Example: the test inherits, folder 5 inherits with parent 3, and
			// folder 3 does not inherit, so folder 3 supplies the ids and useParent comes back
			// false, which skips the product step. If every level inherits and productId is 0,
			// null is returned.
			IDictionary<short, bool> result = null;

			if (test != null)
			{
				useParent = test.UtilizeScheduleSettingParent;
				if (!useParent)
				{
					result = test.DictionarySyntheticLocationIds;
					testRunSettings = test;
				}
			}

			// A folder is looked up only while still inheriting, with nothing missing, and when
			// ValidateTestFolderId accepts the id given the shared dictionary.
			if (useParent && !isMissingSomething && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds) && FeederTestFolderJob.Instance != null)
			{
				FeederTestFolder feederTestFolder = FeederTestFolderJob.Instance[testFolderId];
				if (feederTestFolder != null)
				{
					useParent = feederTestFolder.UtilizeScheduleSettingParent;
					if (!useParent)
					{
						result = feederTestFolder.DictionarySyntheticLocationIds;
						testRunSettings = feederTestFolder;
					}
					else if (0 < feederTestFolder.ParentId)
					{
						// The recursion passes productId 0 and a null test, so it only climbs
						// folders. The product step below runs in the outer call, and only if
						// useParent is still true once the recursion returns.
						result = GetDictionarySyntheticLocationIds(productId: 0,
							testFolderId: feederTestFolder.ParentId,
							test: null,
							testRunSettings: ref testRunSettings,
							isMissingSomething: ref isMissingSomething,
							useParent: ref useParent,
							dictionaryTestFolderIds: dictionaryTestFolderIds);
					}
				}
				else
				{
					// An unknown folder marks the walk as incomplete, which also stops the product
					// step, so result keeps whatever it held before.
					isMissingSomething = true;
				}
			}

			// The product is the last level. It supplies its ids and settings without checking any
			// inherit flag of its own.
			if (useParent && !isMissingSomething && 0 < productId && FeederProductJob.Instance != null)
			{
				FeederProduct product = FeederProductJob.Instance[productId];
				if (product != null)
				{
					result = product.DictionarySyntheticLocationIds;
					testRunSettings = product;
				}
				else
				{
					isMissingSomething = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Go through the chain of test, test folder, product, and globals
		/// This only finds the TestRun settings (anything that implements ITestRunSettings)
		/// </summary>
		public static bool GetTestRunSettings(int productId, int testFolderId, IFeederTest test, ref ITestRunSettings testRunSettings, ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds)
		{
			// Follows the same walk as GetDictionarySyntheticLocationIds but only reports whether
			// some level supplied settings. When it returns false, testRunSettings is left as the
			// caller passed it.
			bool foundTestRunSettings = false;

			if (test != null)
			{
				useParent = test.UtilizeScheduleSettingParent;
				if (!useParent)
				{
					foundTestRunSettings = true;
					testRunSettings = test;
				}
			}

			if (useParent && !isMissingSomething && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds) && FeederTestFolderJob.Instance != null)
			{
				FeederTestFolder feederTestFolder = FeederTestFolderJob.Instance[testFolderId];
				if (feederTestFolder != null)
				{
					useParent = feederTestFolder.UtilizeScheduleSettingParent;
					if (!useParent)
					{
						foundTestRunSettings = true;
						testRunSettings = feederTestFolder;
					}
					else if (0 < feederTestFolder.ParentId)
					{
						foundTestRunSettings = GetTestRunSettings(productId: 0,
							testFolderId: feederTestFolder.ParentId,
							test: null,
							testRunSettings: ref testRunSettings,
							isMissingSomething: ref isMissingSomething,
							useParent: ref useParent,
							dictionaryTestFolderIds: dictionaryTestFolderIds);
					}
				}
				else
				{
					isMissingSomething = true;
				}
			}

			if (useParent && !isMissingSomething && 0 < productId && FeederProductJob.Instance != null)
			{
				FeederProduct product = FeederProductJob.Instance[productId];
				if (product != null)
				{
					foundTestRunSettings = true;
					testRunSettings = product;
				}
				else
				{
					isMissingSomething = true;
				}
			}

			return foundTestRunSettings;
		}

		public static IAssociatedAdvancedSettingsLight GetAssociatedAdvancedSettings(int productId, int testFolderId, IFeederTest test, ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds)
		{
			// Follows the same chain shape but uses the UtilizeAdvancedSettingParent flags. A
			// non-inheriting test is returned itself, while a folder or product returns its
			// AssociatedAdvancedSettings.
			IAssociatedAdvancedSettingsLight result = null;

			if (test != null)
			{
				useParent = test.UtilizeAdvancedSettingParent;
				if (!useParent)
					result = test;
			}

			if (useParent && !isMissingSomething && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds))
			{
				// Because of the null-conditional index, a folder job that is not running sets
				// isMissingSomething here, whereas the schedule walks simply skip the folder step
				// in that case.
				FeederTestFolder testFolder = FeederTestFolderJob.Instance?[testFolderId];
				if (testFolder != null)
				{
					useParent = testFolder.UtilizeAdvancedSettingParent;
					if (!useParent)
						result = testFolder.AssociatedAdvancedSettings;
					else if (0 < testFolder.ParentId)
						result = GetAssociatedAdvancedSettings(productId: 0, testFolderId: testFolder.ParentId, test: null, ref isMissingSomething, ref useParent, dictionaryTestFolderIds);
				}
				else
				{
					isMissingSomething = true;
				}
			}

			if (useParent && !isMissingSomething && 0 < productId)
			{
				FeederProduct product = FeederProductJob.Instance?[productId];
				if (product != null)
					result = product.AssociatedAdvancedSettings;
				else
					isMissingSomething = true;
			}

			return result;
		}

		public static void GetTimeZoneAndSchedules(int productId, int testFolderId, IFeederTest test, Dictionary<int, bool> dictionaryTestFolderIds, out FeederTimeZone timeZone, out FeederSchedule testSchedule, out FeederSchedule maintenanceSchedule)
		{
			// Each schedule lookup gets its own copy of the test's inherit flag, a reset
			// isMissingSomething and a cleared folder dictionary, so the maintenance lookup is not
			// affected by where the test-schedule walk stopped.
			bool isMissingSomething = false;
			bool useParent = test.UtilizeScheduleSettingParent;
			bool useParentAlt = useParent;

			// The report division job is preferred when present. With neither job running, the
			// default time zone is used.
			IFeederDivisionJob feederDivisionJob = (IFeederDivisionJob)ReportFeederDivisionJob.Instance ?? FeederDivisionJob.Instance;
			FeederScheduleJob feederScheduleJob = FeederScheduleJob.Instance;

			timeZone = feederDivisionJob != null ? feederDivisionJob.GetTimeZone(test.DivisionId) : FeederTimeZone.DefaultTimeZone;

			if(feederScheduleJob != null)
			{
				dictionaryTestFolderIds.Clear();
				testSchedule = feederScheduleJob.GetSchedule(productId: productId,
					testFolderId: testFolderId,
					test.TestScheduleId,
					true,
					isMissingSomething: ref isMissingSomething,
					useParent: ref useParent,
					dictionaryTestFolderIds: dictionaryTestFolderIds);

				isMissingSomething = false;
				dictionaryTestFolderIds.Clear();
				maintenanceSchedule = feederScheduleJob.GetSchedule(productId: productId,
					testFolderId: testFolderId,
					test.MaintenanceScheduleId,
					false,
					isMissingSomething: ref isMissingSomething,
					useParent: ref useParentAlt,
					dictionaryTestFolderIds: dictionaryTestFolderIds);
			}
			else
			{
				// Without the schedule job both schedules are null, which ValidateSchedules treats
				// as always runnable and never in maintenance.
				testSchedule = null;
				maintenanceSchedule = null;
			}
		}

		public static void GetAssociatedLabels<T>(ILogger log, IHawkDataContext context, List<T> tests, int maxItemsForFullScan) where T : FeederTestFlyweight
		{
			FeederUtilityEF.GetAssociatedLabels(log: log, objectType: AvailableObjectType.Test, tests: tests, context: context, maxItemsForFullScan: maxItemsForFullScan);
		}

		/// <summary>
		/// The start bound is inclusive and the end bound exclusive, and DateTime.MinValue on
		/// either side means that side is open. Example: start 10:00 and end 11:00 accept 10:00 and
		/// 10:59 but reject 11:00.
		/// </summary>
		public static bool IsValidRuntime(IFeederTest test, DateTime utcTimestamp)
		{
			DateTime startTime = test.StartTime;
			DateTime endTime = test.EndTime;
			return (startTime <= utcTimestamp || startTime.Equals(DateTime.MinValue)) && (endTime > utcTimestamp || endTime.Equals(DateTime.MinValue));
		}

		public static bool ValidateSchedules(IFeederTest test, DateTime utcReportWindowTime, FeederTimeZone timeZone, FeederSchedule testSchedule, FeederSchedule maintenanceSchedule)
		{
			// The runtime bounds are checked in UTC, and the schedules against the division's
			// local time. A slot is valid when the test schedule is absent or ready and the
			// maintenance schedule is absent or not ready.
			DateTime localReportWindowTime = timeZone.ToLocalTime(utcReportWindowTime);
			bool result = IsValidRuntime(test, utcReportWindowTime) && ((testSchedule == null || testSchedule.IsReadyForRunning(localReportWindowTime)) && (!(maintenanceSchedule?.IsReadyForRunning(localReportWindowTime) ?? false)));
			return result;
		}

		/// <summary>
		/// A test counts as active only if it is actually active, its product is active, its
		/// division is active, and, when the division's parent is a client, that client is active.
		/// The out values are filled as far as the chain got, so a found but inactive division is
		/// returned alongside false.
		/// </summary>
		public static bool IsActiveTest(IFeederTest feederTest, out FeederDivision feederDivision, out FeederClient feederClient)
		{
			feederDivision = null;
			feederClient = null;

			bool result = false;

			if (feederTest.IsActiveActual)
			{
				FeederProduct feederProduct = FeederProductJob.Instance?[feederTest.ProductId];
				if (feederProduct?.IsActive ?? false)
				{
					feederDivision = ((IFeederDivisionJob)ReportFeederDivisionJob.Instance ?? FeederDivisionJob.Instance)?.GetDivision(feederProduct.DivisionId);
					if (feederDivision?.IsActive ?? false)
					{
						if (feederDivision.IsParentClient)
						{
							FeederClientJob feederClientJob = FeederClientJob.Instance;
							if(feederClientJob != null)
							{
								// The division's ObjectId is used as the client id.
								feederClient = feederClientJob[(int)feederDivision.ObjectId];
								result = feederClient?.IsActive ?? false;
							}
						}
						else
						{
							result = true;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Consumes GetExpectedTestCounts. Every non-zero tuple adds one to
		/// CountUniqueTestsExpected on the aggregate for its node and monitor type. Aggregates
		/// missing from dictionaryAggData are created and added to both dictionaryAggData and
		/// listAggDataNew. When dictionaryAggData is null, nothing is aggregated and only the log
		/// totals are kept.
		/// </summary>
		public static void DetermineExpectedTestCounts(IDictionary<long, IFeederTest> dictionary, IDictionary<string, ReportSyntheticLocationMachineStatsAggData> dictionaryAggData, List<ReportSyntheticLocationMachineStatsAggData> listAggDataNew, DateTime minReportDateUtc, DateTime maxReportDateUtc, DateTime utcNow)
		{
			if (dictionary == null)
				return;

			ILogger log = LoggerSingleton.Log;
			var logTimer = new LoggerTimer(log);
			long sumTestCount = 0;
			string minKey;
			ReportSyntheticLocationMachineStatsAggData minAggData = null;

			foreach ((IFeederTest test, FeederSyntheticLocation syntheticLocation, AvailableMonitorType monitorType, short testCount) in GetExpectedTestCounts(dictionary, minReportDateUtc, maxReportDateUtc))
			{
				// Zero counts are skipped, so a node whose slots were all filtered out creates no
				// aggregate.
				if (testCount == 0)
					continue;

				logTimer.Counter++;
				sumTestCount += testCount;

				byte monitorTypeIdentifier = (byte)monitorType;
				short syntheticLocationId = syntheticLocation.Id;

				if (dictionaryAggData != null)
				{
					// The aggregate key combines node id and monitor type, so one test spread over
					// three nodes touches three aggregates.
					minKey = ReportSyntheticLocationMachineStatsAggDataFlyweight.GetKey(syntheticLocationId, monitorTypeIdentifier);
					if (!dictionaryAggData.TryGetValue(minKey, out minAggData))
					{
						minAggData = new AlertReportSyntheticLocationMachineStatsAggData(syntheticLocationId, monitorTypeIdentifier);
						listAggDataNew.Add(minAggData);
						dictionaryAggData.Add(minKey, minAggData);
					}

					minAggData.CountUniqueTestsExpected++;
				}

				// only need the pulse for the agg and per-test stats
				if (minAggData != null && monitorType != AvailableMonitorType.Pulse && monitorType != AvailableMonitorType.TpulseIdle)
					minAggData.CountTestsExpectedEstimate += testCount;
			}

			// Logs only when at least one tuple was counted.
			if (0 < logTimer.Counter)
			{
				if (0 < sumTestCount)
					logTimer.Suffix = $"expected_total={sumTestCount:n0}";

				logTimer.Stop();
			}
		}

		/// <summary>
		/// Each yields a basic bare-minimum test.  It is per test-monitor-node.
		/// This will determine the number of tests that are expected to run in no-order
		/// </summary>
		public static IEnumerable<(T, FeederSyntheticLocation, AvailableMonitorType, short)> GetExpectedTestCounts<T>(IDictionary<long, T> dictionary, DateTime minReportDateUtc, DateTime maxReportDateUtc) where T : IFeederTest
		{
			// A lazy iterator that yields one tuple per eligible test, targeted monitor type and
			// usable node, zero counts included. The count is the number of run slots inside the
			// test's validation window that pass the runtime and schedule checks, pass round-robin
			// selection and fall within that window, multiplied for node-to-node tests.
			if (dictionary == null)
				yield break;

			// Despite its name, this is the folder dictionary that the chain walks need. It is
			// reused across tests, and the helpers clear it before each walk.
			var nodeIdToCountDictionary = new Dictionary<int, bool>();

			AvailableMonitorType[] monitorTypes = SyntheticUtility.MonitorTypesForScheduling;
			int countMonitorTypes = monitorTypes.Length;

			foreach (var keyValuePair in dictionary)
			{
				T test = keyValuePair.Value;

				long testMonitorTypeBitFlags = test.MonitorTypeBitFlags;
				// Only tests that target at least one synthetic or BGP monitor type or one
				// web-page-test type are counted.
				if (!(SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp, testMonitorTypeBitFlags) ||
					SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnyWebPageTest, testMonitorTypeBitFlags)))
				{
					continue;
				}

				if (!IsActiveTest(test, out FeederDivision feederDivision, out FeederClient feederClient))
					continue;

				// key question is does this test report on this day?
				DateTime minDateValidation = minReportDateUtc;
				// The window is narrowed by the change date. An inactive test changed before the
				// window is skipped, and one changed inside it counts only up to the change. An
				// active test changed after the window is skipped, and one changed inside it
				// counts only from the change. Example: a window of 00:00–24:00 and a deactivation
				// at 09:00 give 00:00–09:00.
				DateTime maxDateValidation = maxReportDateUtc;

				if (!test.IsActive)
				{
					if (test.ChangeDate < minReportDateUtc)
						continue;

					if (test.ChangeDate < maxReportDateUtc)
						maxDateValidation = test.ChangeDate;
				}
				else
				{
					if (test.ChangeDate > maxReportDateUtc)
						continue;

					if (test.ChangeDate > minReportDateUtc)
						minDateValidation = test.ChangeDate;
				}

				int productId = test.ProductId;
				int testFolderId = test.TestFolderId;

				ITestRunSettings testRunSettings = null;
				// isTel switches the window and round-robin helpers to millisecond intervals.
				bool isTel = test.TestType == AvailableTestType.EnterpriseTransactionTest;
				bool isNodeToNode = test.TestType == AvailableTestType.NodeToNode;

				// now make sure that the product and division are active
				if (MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.ApplyClientSettingsForMonitorTypes && !ScheduleServerFeederTestJob.IsMonitorTypeEnabledOnDivisionAndClient(feederClient, feederDivision, test.MonitorTypeBitFlags))
					continue;

				IDictionary<short, FeederSyntheticLocation> dictionarySyntheticLocationIds = GetTargetedSyntheticLocations(productId: productId,
					testFolderId: testFolderId,
					test: test,
					testRunSettings: ref testRunSettings,
					dictionaryTestFolderIds: nodeIdToCountDictionary,
					feederDivision: feederDivision);

				// Uses the network type from the settings resolved just above, or 0 when no level
				// supplied settings.
				if (MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.ApplyClientSettingsForNetworkTypes && ScheduleServerFeederTestJob.IsNetworkTypeEnabledOnDivisionAndClient(feederClient, feederDivision, testRunSettings?.SyntheticNetworkTypeId ?? 0) == false)
					continue;

				// count == 0 means the dictionary is empty which means the test has zero nodes... and expects to return zero test results
				int countSyntheticLocations = dictionarySyntheticLocationIds?.Count ?? 0;
				// A test with no resolved nodes yields nothing.
				if (countSyntheticLocations == 0)
					continue;

				int publicCountSyntheticLocations = 0;

				// Node-to-node needs at least two nodes and at least one node that is not
				// public-outside-cloud. Example: three nodes that are all public are skipped.
				if (isNodeToNode)
				{
					dictionarySyntheticLocationIds = ScheduleServerFeederTest.GetNodeToNodeLocations(dictionarySyntheticLocationIds);
					if (dictionarySyntheticLocationIds.Count <= 1)
						continue;

					// need count of public
					publicCountSyntheticLocations = dictionarySyntheticLocationIds.Values.Where(n => n.IsPublicAndNotInCloud).Count();
					if (dictionarySyntheticLocationIds.Count <= publicCountSyntheticLocations)
						continue;
				}

				// we need to determine which frequency to use
				int roundRobinAmount = 0;
				int crossLevelTestBitFlags = 0;
				AvailableRoundRobinType roundRobinType = AvailableRoundRobinType.None;
				long runMSecs = 0;

				// When no level supplied settings, everything stays zero: no round robin, no
				// cross-level flags, and run flags of 0.
				if (testRunSettings != null)
				{
					roundRobinAmount = testRunSettings.RoundRobinAmount;
					crossLevelTestBitFlags = testRunSettings.CrossLevelTestBitFlags;
					roundRobinType = testRunSettings.RoundRobinType;
					runMSecs = testRunSettings.RunMinuteBitFlags;
				}

				// now we need to see what round-robin its using and thus use a much smaller frequency
				bool isRoundRobinTest = (0 < roundRobinAmount) && (roundRobinAmount < countSyntheticLocations);

				if (!isRoundRobinTest)
					roundRobinAmount = 0;

				// The run flags are turned into a RunMinutes value and then into milliseconds, and
				// FeederTest instances may adjust that for bulk URLs. The raw flags in runMSecs
				// are still passed to the window helpers separately.
				RunMinutes runMinutes = FeederTestFlyweight.GetRunMinutes(runMSecs);
				long runMSec = FeederTestFlyweightJob.ConvertToRunMSec(runMinutes);
				runMSec = test is FeederTest feederTest ? feederTest.GetRunFrequencyByBulkUrl(runMSec) : runMSec;
				long testId = test.Id;

				double interval = 0;

				bool isAdditionalMonitorTypeOnly = test.MonitorTypeBitFlags.HasMonitorTypeAdditionalMonitorTypeOnly();

				bool isCrossLevelTestFlagBackboneWithIsps = FeederTest.HasCrossLevelTestFlag(crossLevelTestBitFlags, AvailableCrossLevelTestFlag.BackboneWithIsps);

				IDictionary<short, int> syntheticLocationsWithCityRoundRobin = null;
				IDictionary<int, IDictionary<short, int>> dictionaryCityRoundRobin = null;
				IDictionary<short, int> syntheticLocationsWithCityRoundRobinWorkAround = null;

				// Without a round-robin type there is a per-node dictionary and a spread interval,
				// taken over the node count when there is no round robin or over the amount when
				// it exceeds 1. A city or ISP type instead groups the nodes by city or ISP id.
				if (roundRobinType == AvailableRoundRobinType.None)
				{
					syntheticLocationsWithCityRoundRobin = FeederSyntheticLocationJob.CreateSyntheticLocationDictionaryForRoundRobin(dictionarySyntheticLocationIds);

					syntheticLocationsWithCityRoundRobinWorkAround = syntheticLocationsWithCityRoundRobin;
					if (1 < countSyntheticLocations)    // new approach
					{
						if (!isRoundRobinTest)
						{
							interval = FeederTest.GetAdditionalSecondsSpreadFactor(runMSec, countSyntheticLocations);
						}
						else if (1 < roundRobinAmount)  // deprecated
						{
							interval = FeederTest.GetAdditionalSecondsSpreadFactor(runMSec, roundRobinAmount);
						}
					}
				}
				else
				{
					dictionaryCityRoundRobin = FeederSyntheticLocationJob.CreateSyntheticLocationDictionaryForRoundRobinCityOrIsp(dictionarySyntheticLocationIds, roundRobinType);
				}

				FeederTimeZone timeZone;
				FeederSchedule testSchedule;
				FeederSchedule maintenanceSchedule;

				// Time zone and schedules are resolved once per test and reused for every node and
				// slot.
				GetTimeZoneAndSchedules(productId: productId,
					testFolderId: testFolderId,
					test: test,
					dictionaryTestFolderIds: nodeIdToCountDictionary,
					out timeZone,
					out testSchedule,
					out maintenanceSchedule);

				// Monitor types are taken in scheduling order. Untargeted types are skipped, and
				// additional monitor types count only when the test targets nothing but additional
				// types.
				for (int monitorTypeIndex = 0; monitorTypeIndex < countMonitorTypes; monitorTypeIndex++)
				{
					AvailableMonitorType testMonitorType = monitorTypes[monitorTypeIndex];
					byte monitorTypeId = (byte)testMonitorType;

					if (!test.IsMonitorTypeTargeted(monitorTypeId))
						continue;

					if (SyntheticUtility.IsSyntheticAdditionalMonitorType(testMonitorType) && !isAdditionalMonitorTypeOnly)
						continue;

					//
					// need to filter by what's valid for each location before we go on.
					//

					foreach(KeyValuePair<short, FeederSyntheticLocation> pair in dictionarySyntheticLocationIds)
					{
						// Nodes that are null, fail the division check, disallow scheduling, are
						// paused or do not target this monitor type yield nothing for this monitor
						// type.
						short syntheticLocationId = pair.Key;
						FeederSyntheticLocation syntheticLocation = pair.Value;

						int cityIdToUse;

						// zero count means test is not runnable.  Also need to make sure this test really can reach these locations
						if (syntheticLocation == null ||
							!syntheticLocation.VerifyObjectIds(feederDivision) ||
							!syntheticLocation.IsAllowedSchedule ||
							syntheticLocation.IsPaused ||
							!syntheticLocation.IsTargetingMonitorType(monitorTypeId))
						{
							continue;
						}

						// For city or ISP round robin, the group for this node's city or ISP
						// becomes the round-robin dictionary. TryGetValue leaves it null when that
						// group is absent.
						if (isRoundRobinTest && roundRobinType != AvailableRoundRobinType.None)
						{
							cityIdToUse = roundRobinType == AvailableRoundRobinType.ISP
								? syntheticLocation.InternetServiceProviderId
								: syntheticLocation.GeographyCityId;

							if (dictionaryCityRoundRobin != null)
								dictionaryCityRoundRobin.TryGetValue(cityIdToUse, out syntheticLocationsWithCityRoundRobinWorkAround);
							else
								syntheticLocationsWithCityRoundRobinWorkAround = null;
						}

						// now compute the count for each minute
						short count = 0;
						// intervalSequenceId persists across the slots of one node and is set by
						// ref in IsTargetingSyntheticLocationByRoundRobin.
						int countRoundRobinIntervals = 0;
						int? intervalSequenceId = null;

						// Aligns the first report slot from the window start. The loop then steps
						// by runMSec up to the window end inclusive, so a 5-minute frequency
						// advances 300000 ms per slot.
						FeederTest.DetermineReportWindowAgainstRunMSecs(minDateValidation, runMSec, runMSecs, out DateTime utcReportWindowTime, isMsIntervals: isTel);

						// now determine the counts for each minute
						// count(s) are use to indicate how many nodes will run this test.
						// A value greater than 1 is used to cover when nodes/machines
						// execute more than one type of test.
						for (; utcReportWindowTime <= maxDateValidation; utcReportWindowTime = utcReportWindowTime.AddMilliseconds(runMSec))
						{
							// is valid to run based on test and schedules
							if (ValidateSchedules(test, utcReportWindowTime, timeZone, testSchedule, maintenanceSchedule))
							{
								// Setting this to MinValue marks the slot as not assigned to this
								// node, which skips the counting below.
								DateTime earliestRoundRobinTime = utcReportWindowTime;

								if (isRoundRobinTest)
								{
									countRoundRobinIntervals = FeederTest.GetRoundRobinIntervals(earliestRoundRobinTime, runMSec, runMSecs, isMsIntervals: isTel);
									if (!FeederTest.IsTargetingSyntheticLocationByRoundRobin(countRoundRobinIntervals, syntheticLocationId, testId, roundRobinAmount, syntheticLocationsWithCityRoundRobinWorkAround, ref intervalSequenceId))
										earliestRoundRobinTime = DateTime.MinValue;
									else if (roundRobinType != AvailableRoundRobinType.None)
									{
										// For city or ISP round robin the spread interval is
										// recomputed each slot over the smaller of the amount and
										// the group size. Example: an amount of 3 with a group of
										// 2 nodes spreads over 2.
										interval = 0;
										// now concerned about divisions and repeats

										if (1 < roundRobinAmount)
										{
											interval = FeederTest.GetAdditionalSecondsSpreadFactor(runMSec, Math.Min(roundRobinAmount, syntheticLocationsWithCityRoundRobinWorkAround.Count));
										}
									}
								}

								// takes care of the round-robin wrong combination that result from a divide-by-zero error
								if (!earliestRoundRobinTime.Equals(DateTime.MinValue))
								{
									// now determine the time within the interval when this location would theoretically run the test
									DateTime syntheticLocationTime = FeederTest.GetNextExpectedRunTime(earliestRoundRobinTime, runMSec, testId, isCrossLevelTestFlagBackboneWithIsps, roundRobinAmount, isTel);
									// With the backbone-with-ISPs flag and a positive interval,
									// the expected time is shifted by interval times the sequence
									// id, or by the node's city count. If the shift lands in a
									// later window, it is pulled back one run period. Example: an
									// interval of 30 s and a sequence of 2 shift the time by 60 s.
									int countCitiesInSyntheticLocations = 0;

									// for missing cities
									if (isCrossLevelTestFlagBackboneWithIsps && 0 < interval &&
										(intervalSequenceId.HasValue || ((syntheticLocationsWithCityRoundRobinWorkAround != null) && (syntheticLocationsWithCityRoundRobinWorkAround.TryGetValue(syntheticLocationId, out countCitiesInSyntheticLocations)) && (0 < countCitiesInSyntheticLocations))))
									{
										double totalInterval = interval * (intervalSequenceId ?? countCitiesInSyntheticLocations);
										syntheticLocationTime = syntheticLocationTime.AddSeconds(totalInterval);

										DateTime nextEarliestRoundRobinTime;
										FeederTest.DetermineReportWindowAgainstRunMSecs(syntheticLocationTime, runMSec, runMSecs, out nextEarliestRoundRobinTime, isMsIntervals: isTel);
										if (nextEarliestRoundRobinTime > earliestRoundRobinTime)
											syntheticLocationTime = syntheticLocationTime.AddMinutes(-(int)runMinutes);
									}

									// A run is counted only if its expected time falls inside the
									// validation window.
									if (syntheticLocationTime >= minDateValidation && syntheticLocationTime <= maxDateValidation)
										count++;
								}
							}

							// SyntheticLocationTime can evaluate to MinValue, when testing an invalid round-robin combination, but
							// it will ultimately evaluate false and bypass the setting of the corresponding test data.
						}

						// For node-to-node, a non-public node runs against every other node, and a
						// public node runs only against the non-public ones. Example: with 5 nodes
						// of which 2 are public, a private node's count is multiplied by 4 and a
						// public node's by 3.
						if (isNodeToNode && 0 < count)
						{
							if (!syntheticLocation.IsPublicAndNotInCloud)
								count *= (short)(dictionarySyntheticLocationIds.Count - 1);
							else
								count *= (short)(dictionarySyntheticLocationIds.Count - publicCountSyntheticLocations);
						}

						// Yielded even when the count is 0; DetermineExpectedTestCounts drops
						// those tuples.
						yield return (test, syntheticLocation, testMonitorType, count);
					}
				}
			}
		}

		/// <summary>
		/// Integer division truncates, so 90000 ms gives 1 minute. The result is cast to the enum
		/// without checking that it is a defined member.
		/// </summary>
		public static RunMinutes ConvertToRunMinutes(long runMSecs)
		{
			return (RunMinutes)(int)(runMSecs / 60000L);
		}

		public static long ConvertToRunMSec(RunMinutes runMinutes)
		{
			// The inverse at whole-minute precision, so 5 gives 300000 ms.
			return (int)runMinutes * 60000L;
		}

		protected static IList<int> GetListSyntheticLocationGroupIds(int productId, int testFolderId, IFeederTest test, ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds)
		{
			// Follows the same chain walk as GetDictionarySyntheticLocationIds but returns group
			// ids only and sets no run settings.
			IList<int> result = null;

			if (test != null)
			{
				useParent = test.UtilizeScheduleSettingParent;
				if(!useParent)
					result = test.ListSyntheticLocationGroupIds;
			}

			if (useParent && !isMissingSomething && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds) && FeederTestFolderJob.Instance != null)
			{
				FeederTestFolder feederTestFolder = FeederTestFolderJob.Instance[testFolderId];
				if (feederTestFolder != null)
				{
					useParent = feederTestFolder.UtilizeScheduleSettingParent;
					if (!useParent)
					{
						result = feederTestFolder.ListSyntheticLocationGroupIds;
					}
					else if (0 < feederTestFolder.ParentId)
					{
						result = GetListSyntheticLocationGroupIds(productId: 0,
							testFolderId: feederTestFolder.ParentId,
							test: null,
							isMissingSomething: ref isMissingSomething,
							useParent: ref useParent,
							dictionaryTestFolderIds: dictionaryTestFolderIds);
					}
				}
				else
				{
					isMissingSomething = true;
				}
			}

			if (useParent && !isMissingSomething && 0 < productId && FeederProductJob.Instance != null)
			{
				FeederProduct product = FeederProductJob.Instance[productId];
				if (product != null)
					result = product.ListSyntheticLocationGroupIds;
				else
					isMissingSomething = true;
			}

			return result;
		}

		/// <summary>
		/// Given some node ids in a dictionary, if it is NOT a co-located node, then remove the public nodes gathered by a client when the client is not set to use those nodes
		/// This is so the node-to-node tests which are public will only use the backbone node if it is "enabled" to do so
		/// </summary>
		private static IDictionary<short, bool> RemoveBackboneNodesForNodeToNode(FeederDivision feederDivision, IDictionary<short, bool> dictionarySyntheticLocationIds)
		{
			// A null or empty set is returned as it is.
			if ((dictionarySyntheticLocationIds?.Count ?? 0) == 0)
				return dictionarySyntheticLocationIds;

			bool result = false;

			// A client division keeps every node when the client has public node-to-node enabled,
			// and a co-location keeps every node. A null division or any other object type goes on
			// to the filtering.
			if (feederDivision != null)
			{
				switch (feederDivision.ObjectTypeId)
				{
					case (byte)AvailableObjectType.Client:
						FeederClient feederClient = FeederClientJob.Instance?[(int)feederDivision.ObjectId];
						result = feederClient?.IsNodeToNodePublicEnabled ?? false;
						break;
					case (byte)AvailableObjectType.CoLocation: // a co-los can use their own nodes and ignore the backbone
						result = true;
						break;
				}
			}

			if(result)
				return dictionarySyntheticLocationIds;

			// The copy leaves the caller's dictionary untouched. Nodes with SyntheticNetworkTypeId
			// 0 are removed, and ids that cannot be found are kept.
			var candidates = new Dictionary<short, bool>(dictionarySyntheticLocationIds);
			foreach (KeyValuePair<short, bool> tuple in dictionarySyntheticLocationIds)
			{
				FeederSyntheticLocation node = FeederSyntheticLocationJob.Find(tuple.Key);
				if (node != null)
				{
					if (node.SyntheticNetworkTypeId == 0)
						candidates.Remove(tuple.Key);
				}
			}

			return candidates;
		}

		protected override void Initialize()
		{
			// Validate clamps each stored date to the change-date limits, and the clamped value is
			// written back to the static field before it is copied to the instance. The base
			// Initialize runs last, so it sees the configured values.
			MaxCachedMetrics = _maxCachedMetricsStatic;
			_lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
			_lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
			_maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
			LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
			LastFullFeedUtc = _lastFullFeedUtcStatic;
			MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
			RunFreqSecDelta = _runFreqSecDeltaStatic;
			RunFreqSecFull = _runFreqSecFullStatic;

			base.Initialize();
		}

		protected override IBinaryReaderWriter CreateHeader()
		{
			// Files written and read by this job are framed by this header with a fixed byte
			// argument.
			return new DeltaFullFeederFileHeader((byte)7);
		}

		protected override bool DoWorkReading()
		{
			// Once the base has read the file, every cached item is scanned and the
			// previous-change marker is raised to the latest ChangeDate found; it is never
			// lowered. Example: a marker of 08:00 and items up to 09:15 give 09:15.
			DateTime lastKnownState = MaxChangeDatePrevUtc;
			var result = base.DoWorkReading();

			lock (_lockDictionary)
			{
				if (0 < CountDictionary)
				{
					foreach (KeyValuePair<long, FeederTestFlyweight> pair in _dictionary)
					{
						FeederTestFlyweight value = pair.Value;
						DateTime dateValue = value.ChangeDate;
						if (dateValue > lastKnownState)
							lastKnownState = dateValue;
					}
				}
			}

			MaxChangeDatePrevUtc = lastKnownState;
			return result;
		}

		protected override bool DoWorkWriting()
		{
			// Writing goes ahead only when MachineJobUtility accepts this feeder; otherwise the
			// base writer is never called.
			if(!MachineJobUtility.ValidateFeederJob(feeder: this))
				return false;

			return base.DoWorkWriting();
		}

		/// <summary>
		/// This is only ran when the responsible process executing is doing the writing, which is the host
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			// A delta feed selects tests whose change date lies in the range from the previous
			// marker minus a backwards buffer up to the start time plus a future buffer, and then
			// adds id-only items for tests deleted in that range. A full feed selects every active
			// test. The marker and the last-feed time are then advanced.
			bool isDelta = CurrentIsDelta;

			ILogger log = Log;
			var logTimer = new LoggerTimer(log, suffix: $"({(isDelta ? "delta" : "full")})");

			FeederTestFlyweight item = null;

			IDbConnection connection = Connection;
			// Queries may run for up to 300 seconds.
			IHawkDataContext context = connection.GetHawkDataContextEF(timeoutSec: 300);

			IQueryable<Test> query = context.Test;
			IQueryable<Test> aggregate = null;

			DateTime utcQueryEnd = logTimer.UtcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
			var maxChangeDate = DateTime.MinValue;
			var currentChangeDate = MaxChangeDatePrevUtc;
			var maxChangeDateDeleted = DateTime.MinValue;
			List<long> listDeletedIds = null;
			bool hasDelete = false;

			// The backwards buffer makes consecutive delta ranges overlap, so rows stamped just
			// before the previous marker are read again. Example: a marker of 10:00 with a
			// 60-second buffer starts the query at 09:59.
			var maxChangeDatePrevUtcPlusBuffer = currentChangeDate.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

			if (isDelta)
			{
				aggregate = query.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
			}
			else
			{
				aggregate = query.Where(c => c.StatusTypeId == MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableInterfaceStatusType.Active);
			}

			// The query is executed as this loop enumerates it. Each row becomes a flyweight added
			// to the pending list, and the newest ChangeDate seen is tracked.
			foreach (Test source in aggregate)
			{
				if(isDelta)
				{
					hasDelete = true;
				}

				item = new FeederTestFlyweight(source);
				Add(item);

				if (source.ChangeDate > maxChangeDate)
					maxChangeDate = source.ChangeDate;
			}

			if (isDelta)
			{
				// there was a weird edge case, where if the test was deleted, we would never get it via a full feed
				// that is difficult to sort out in a sub-query so generate it separately
				listDeletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(minUtcDate: maxChangeDatePrevUtcPlusBuffer,
					maxUtcDate: utcQueryEnd,
					objectType: AvailableObjectType.Test,
					connection: connection,
					log: log,
					outChangeMajorUtcDate: ref maxChangeDateDeleted,
					accountForBuffer: true);

				if (listDeletedIds != null)
				{
					foreach (long id in listDeletedIds)
					{
						// Deleted tests are added through the id-only constructor.
						item = new FeederTestFlyweight(id: id);
						Add(item);
					}
				}
			}

			// Nothing advances when the list is empty. On a delta feed it also needs at least one
			// queried row, because deleted ids alone do not set hasDelete.
			if (0 < CountList && ((!isDelta) | hasDelete))
			{
				// The marker is capped at the start time, so rows stamped inside the future buffer
				// cannot push it past when the feed began. Example: a start of 12:00 and a newest
				// row at 12:00:30 store 12:00.
				if(!maxChangeDate.Equals(DateTime.MinValue))
					UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(logTimer.UtcStartTime, maxChangeDate));

				UpdateLastFeedUtc(isDelta);
				logTimer.Counter = CountList;
			}

			logTimer.Stop();
		}

		protected override DateTime GetChangeDate(FeederTestFlyweight value)
		{
			return value.ChangeDate;
		}

		protected override object GetMonitorItem(long id)
		{
			return this[id];
		}

		#region ========== Monitor Item ==========

		protected override string CreateAdditionalTableRecordsForSearchOnClick()
		{
			// The division, folder and product filters are registered as integer identifier
			// parameters. Returning null adds no extra table records.
			ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Integer, id: 0, isIdentifier: true));
			ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterTestFolderId, "Folder-ID", MonitorParameter.DataType.Integer, id: 0, isIdentifier: true));
			ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterProductId, "Product-ID", MonitorParameter.DataType.Integer, id: 0, isIdentifier: true));

			return null;
		}

		protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederTestFlyweight> listItems, ref string extraTitleInfo)
		{
			int divisionId = 0;
			int productId = 0;
			int testFolderId = 0;

			// A missing or unparseable value leaves the id at 0, and 0 means no filter on that
			// field.
			if (parameters.TryGetValue(MonitorParameterDivisionId, out string value))
				int.TryParse(value, out divisionId);

			if (parameters.TryGetValue(MonitorParameterProductId, out value))
				int.TryParse(value, out productId);

			if (parameters.TryGetValue(MonitorParameterTestFolderId, out value))
				int.TryParse(value, out testFolderId);

			if (divisionId > 0 || productId > 0 || testFolderId > 0)
			{
				var sb = new StringBuilder();
				// The first separator is ":" only when the title is empty, and "|" otherwise.
				// Example: no title, division 4 and product 7 give ":division=4|product=7".
				sb.AppendFormat(extraTitleInfo ?? string.Empty);

				if (0 < divisionId)
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0}division={1}", 0 < sb.Length ? "|" : ":", divisionId);

				if (0 < productId)
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0}product={1}", 0 < sb.Length ? "|" : ":", productId);

				if (0 < testFolderId)
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0}folder={1}", 0 < sb.Length ? "|" : ":", testFolderId);

				extraTitleInfo = sb.ToString();

				if (listItems == null)
					listItems = new List<FeederTestFlyweight>();

				int countList = listItems.Count;
				// An empty incoming list is filled by scanning the whole cache under its lock,
				// while a non-empty list is narrowed in place.
				if (countList == 0)
				{
					lock (_lockDictionary)
					{
						foreach (KeyValuePair<long, FeederTestFlyweight> pair in _dictionary)
						{
							FeederTestFlyweight item = pair.Value;

							if ((divisionId == 0 || divisionId == item.DivisionId) &&
								(productId == 0 || productId == item.ProductId) &&
								(testFolderId == 0 || testFolderId == item.TestFolderId))
							{
								listItems.Add(item);
							}
						}
					}
				}
				else
				{
					for (int x = 0; x < countList; x++)
					{
						FeederTestFlyweight item = listItems[x];

						if ((divisionId == 0 || divisionId == item.DivisionId) &&
							(productId == 0 || productId == item.ProductId) &&
							!(testFolderId != 0 && testFolderId != item.TestFolderId))
						{
							//nothing.
						}
						else
						{
							// Stepping x back after RemoveAt keeps the index on the element that
							// moved into the removed slot.
							listItems.RemoveAt(x--); countList--;
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Stores the current feed time under the delta or full timestamp key, depending on which
		/// feed ran.
		/// </summary>
		private void UpdateLastFeedUtc(bool isDelta)
		{
			if(isDelta)
				_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			else
				_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
		}

		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			// Updates both the instance property and the configuration parameter, so the next
			// Initialize or delta feed resumes from this value.
			MaxChangeDatePrevUtc = value;
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}

	}

	#endregion
}

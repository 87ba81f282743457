/*
 * Specializes the feeder synthetic-location job for schedule servers, scoping synthetic location
 * id lists to the population of the current feeder machine job. The scope includes populations
 * linked to it through backup relations. Both list methods return null in connection-only mode,
 * meaning UseConnection without UseConnectionWithDictionary. Initialize requires the feeder
 * machine job to exist once base initialization has run.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
	public class ScheduleServerFeederSyntheticLocationJob : FeederSyntheticLocationJob
	{
		/// <summary>The class name of the job</summary>
		new public const string ClassName = "ScheduleServerFeederSyntheticLocationJob";
		protected ScheduleServerFeederSyntheticLocationJob()
			: base(false, false, true, true)
		{
		}

		/// <summary>
		/// Initializes the Singleton.
		/// </summary>
		public static FeederSyntheticLocationJob Init()
		{
			// locking the creation and assignment
			lock (_lockSynthetic)
			{
				// if the instance is null, we do not have an instance yet.  So go ahead and create that instance
				if (_instance == null)
				{
					_instance = new ScheduleServerFeederSyntheticLocationJob();
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else // else its not null, throw an already initialized exception)
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}
			// return the instance
			return _instance;
		}

		public static void ClearInstanceForUnitTest()
		{
			lock (_lockSynthetic)
			{
				_instance = null;
			}
		}

		/// <summary>
		/// Includes every location in this machine's population, plus locations whose population
		/// lists this one as its BackupId.
		/// </summary>
		public override IList<short> GetListSyntheticLocationIds()
		{
			if (UseConnection && !UseConnectionWithDictionary)
				return null;

			// When the population id is 0 or the dictionary is null, this empty list is returned
			// rather than null.
			var listSyntheticLocationIds = new List<short>(1 + CountDictionary);
			var syntheticPopulationJob = FeederSyntheticPopulationJob.Instance;
			short syntheticPopulationId = _feederMachineJob?.SyntheticPopulationId ?? 0;
			FeederSyntheticPopulation syntheticPopulation;
			FeederSyntheticLocation syntheticLocation;
			if (0 < syntheticPopulationId)
			{
				lock (_lockDictionary)
				{
					if (_dictionary is not null)
					{
						short syntheticPopulationIdInMap;
						bool shouldAdd;
						foreach (KeyValuePair<short, FeederSyntheticLocation> kvp in _dictionary)
						{
							syntheticLocation = kvp.Value;
							syntheticPopulationIdInMap = syntheticLocation.SyntheticPopulationId;
							shouldAdd = false;
							if (syntheticPopulationIdInMap == syntheticPopulationId)
								shouldAdd = true;
							else
							{
								syntheticPopulation = syntheticPopulationJob?[syntheticPopulationIdInMap];
								// If the scheduler machine is in a population that's been backed-up to a secondary population, include the primary population locations.
								if (syntheticPopulation?.BackupId == syntheticPopulationId)
									shouldAdd = true;
							}

							if (shouldAdd)
								listSyntheticLocationIds.Add(kvp.Key);
						}
					}
				}
			}

			return listSyntheticLocationIds;
		}

		public List<short> GetListEnterpriseAndPrivateSyntheticLocationIds()
		{
			if (UseConnection && !UseConnectionWithDictionary)
				return null;

			List<short> listSyntheticLocationIds = null;

			var feederMachineJob = _feederMachineJob;
			short syntheticPopulationId = feederMachineJob?.SyntheticPopulationId ?? 0;

			// The population's backed-up populations plus itself form the match set. Without a
			// machine job the id is 0, so only locations with population 0 can match.
			var syntheticPopulationIds = FeederSyntheticPopulationJob.Instance?.GetBackedUpPopulations(syntheticPopulationId) ?? new HashSet<short>();
			syntheticPopulationIds.Add(syntheticPopulationId);

			FeederSyntheticLocation syntheticLocation;
			lock (_lockDictionary)
			{
				// A null dictionary returns null here, unlike GetListSyntheticLocationIds, which
				// returns an empty list.
				if (_dictionary is not null)
				{
					listSyntheticLocationIds = new List<short>(_dictionary.Count);
					foreach (var kvp in _dictionary)
					{
						syntheticLocation = kvp.Value;
						var sp = syntheticLocation.SyntheticPopulationId;
						// A location must be in the population set and be an enterprise or private
						// network type.
						if (syntheticPopulationIds.Contains(sp) &&
							(syntheticLocation.IsSyntheticNetworkTypeEnterpriseAny || syntheticLocation.IsSyntheticNetworkTypePrivate))
						{
							listSyntheticLocationIds.Add(kvp.Key);
						}
					}
				}
			}

			return listSyntheticLocationIds;
		}

		protected override void Initialize()
		{
			base.Initialize();

			// Checked after base initialization, because the list methods depend on
			// _feederMachineJob for the population id.
			if (_feederMachineJob == null)
				throw new SingletonNotInitializedException($"{nameof(FeederMachineJob)}");
		}
	}
}

/*
 * Narrows the synthetic-location feeder job to the locations a schedule server should handle:
 * those in its own synthetic population and in populations tied to it as backups. The population
 * id comes from the machine feeder job in _feederMachineJob, which Initialize requires to exist.
 * Both list methods read the location dictionary under _lockDictionary, and Init creates the
 * singleton once and registers it with the monitor.
 */
#define CODE_ANALYSIS

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    public class ScheduleServerFeederSyntheticLocationJob : FeederSyntheticLocationJob
    { // ScheduleServerFeederSyntheticLocationJob
        public new const string ClassName = "ScheduleServerFeederSyntheticLocationJob";

        protected ScheduleServerFeederSyntheticLocationJob() 
            : base(false, false, true, true)
        {
        }

        /// <summary>
        /// Throws on a second call; uses the base instance slot and _lockSynthetic.
        /// </summary>
        public static new FeederSyntheticLocationJob Init()
        {
            lock (_lockSynthetic)
            {
                if (_instance is null)
                {
                    _instance = new ScheduleServerFeederSyntheticLocationJob();
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }//------------

        /// <summary>
        /// Clears the slot so tests can call Init again.
        /// </summary>
        public static new void ClearInstanceForUnitTest()
        {
            lock (_lockSynthetic)
            {
                _instance = null;
            }
        }//------------

        /// <summary>
        /// The CODE_ANALYSIS symbol defined at the top keeps this attribute in the build, since
        /// SuppressMessageAttribute is conditional on it; CA1024 is the rule that suggests turning
        /// such a method into a property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public override IList<short> GetListSyntheticLocationIds()
        {
            // When the job uses a connection without keeping a dictionary, there are no entries to
            // filter, so null is returned.
            if (UseConnection && !UseConnectionWithDictionary)
            {
                return null;
            }

            // An empty list comes back when this machine has no positive population or the
            // dictionary is null.
            List<short> listIds = new List<short>(1 + CountDictionary);

            FeederSyntheticPopulationJob populationJob = FeederSyntheticPopulationJob.Instance;
            short populationId = _feederMachineJob?.SyntheticPopulationId ?? 0;
            FeederSyntheticPopulation population;
            FeederSyntheticLocation location;

            if (0 < populationId)
            {
                lock (_lockDictionary)
                {
                    if (_dictionary is not null)
                    {
                        short id;
                        bool isMatch;

                        foreach (var pair in _dictionary)
                        {
                            location = pair.Value;
                            id = location.SyntheticPopulationId;

                            isMatch = false;
                            // A location matches when its population is this machine's, or when
                            // its population's BackupId is this machine's, so this server also
                            // covers the populations it backs up.
                            if (id == populationId)
                            {
                                isMatch = true;
                            }
                            else
                            {
                                population = populationJob?[id];
                                if (population?.BackupId == populationId)
                                {
                                    isMatch = true;
                                }
                            }

                            if (isMatch)
                            {
                                listIds.Add(pair.Key);
                            }
                        }
                    }
                }
            }

            return listIds;
        }//------------

        /// <summary>
        /// Unlike GetListSyntheticLocationIds, this returns null when the dictionary is null. It
        /// also takes the related populations from GetBackedUpPopulations instead of checking
        /// BackupId per location.
        /// </summary>
        public List<short> GetListEnterpriseAndPrivateSyntheticLocationIds()
        {
            if (UseConnection && !UseConnectionWithDictionary)
            {
                return null;
            }

            List<short> list = null;

            short populationId = _feederMachineJob?.SyntheticPopulationId ?? 0;
            FeederSyntheticLocation location;
            var backupPopulations = FeederSyntheticPopulationJob.Instance?.GetBackedUpPopulations(populationId)
                ?? new HashSet<short>();
            // The own population is always added; with no machine job it is 0, so locations whose
            // population is 0 match too.
            backupPopulations.Add(populationId);

            lock (_lockDictionary)
            {
                if (_dictionary is not null)
                {
                    list = new List<short>(_dictionary.Count);

                    foreach (var pair in _dictionary)
                    {
                        location = pair.Value;
                        short id = location.SyntheticPopulationId;

                        if (backupPopulations.Contains(id))
                        {
                            // Keeps only enterprise-type or private network locations.
                            if (location.IsSyntheticNetworkTypeEnterpriseAny || location.IsSyntheticNetworkTypePrivate)
                            {
                                list.Add(pair.Key);
                            }
                        }
                    }
                }
            }

            return list;
        }//------------

        /// <summary>
        /// Fails fast when the machine feeder job is unavailable after base initialization, since
        /// both list methods take their population id from it.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            if (_feederMachineJob is null)
            {
                throw new SingletonNotInitializedException("FeederMachineJob");
            }
        }

    } // ScheduleServerFeederSyntheticLocationJob
} // Scheduler

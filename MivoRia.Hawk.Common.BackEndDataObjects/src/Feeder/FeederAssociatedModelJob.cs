using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Class for managing the feeder job of the hawk feed application.
    /// </summary>
    public class FeederAssociatedModelJob : DictionaryDeltaFullFeederJob<int, FeederAssociatedModel>
    {
        #region Public Constants and Structures

        /// <summary>
        /// Name of this class.
        /// </summary>
        public const string ClassName = "FeederAssociatedModelJob";

        #endregion

        #region Public Members

        /// <summary>
        /// Provides public access to this singleton. If this method is used, FeederAssociatedModelJob.Init must be called first.
        /// </summary>
        public static FeederAssociatedModelJob Instance { get { return _instance; } }

        /// <summary>
        /// Description of this monitor.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information "
                    + " via the parameter 'id', provided that the process is not a feeder process.\n"
                    + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n"
                    + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
            }
        }

        /// <summary>
        /// Returns the name of this monitor.
        /// </summary>
        public override string MonitorName { get { return "associated-model"; } }

        #endregion
        #region Private Constants

        /// <summary>
        /// Type of feeder job.
        /// </summary>
        private const string FeederJobType = "AssociatedModel";
        /// <summary>
        /// Filename of the feeder file.
        /// </summary>
        private const string FeederFileName = "feeder_associated_model.dat.gz";

        /// <summary>
        /// Last delta-feed time parameter.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        /// <summary>
        /// Last delta-feed time parameter description.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// Last full-feed time parameter.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        /// <summary>
        /// Last full-feed time parameter description.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// Parameter for maximum cached metrics.
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        /// <summary>
        /// Description of parameter for maximum cached metrics.
        /// </summary>
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// Parameter for maximum previous change date of the data held by this job.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        /// <summary>
        /// Parameter description for maximum previous change date of the data held by this job.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        /// <summary>
        /// Delta frequency parameter name.
        /// </summary>
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        /// <summary>
        /// Delta frequency parameter description.
        /// </summary>
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        /// <summary>
        /// Full frequency parameter name.
        /// </summary>
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        /// <summary>
        /// Full frequency parameter description.
        /// </summary>
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
        /// <summary>
        /// Static value of the maximum number of cached metrics.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        /// <summary>
        /// Static value of the last time the static delta feed was run.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        /// <summary>
        /// Static value of the last time the static full feed was run.
        /// </summary>
        private static DateTime _lastFullFeedUtcStatic;
        /// <summary>
        /// Static value of the maximum previous change date of this job.
        /// </summary>
        private static DateTime _maxChangeDatePrevUtcStatic;
        /// <summary>
        /// Static value, which states the delta frequency value, used to instantiate a job for processing deltas.
        /// </summary>
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        /// <summary>
        /// Static value, which states the full frequency value, used to instantiate a job for processing fulls.
        /// </summary>
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        #endregion
        #region Private Static Members

        /// <summary>
        /// Lock object. Used to initialize the singleton.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Container to store the parameters associated with this job.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        #endregion
        #region Private Members

        /// <summary>
        /// Singleton for this job. Use the Init function to initialize and the instance function to retrieve the reference.
        /// </summary>
        private static FeederAssociatedModelJob _instance;

        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// dictionary of associated models with lists of model ids
        /// </summary>
        private IDictionary<string, List<short>> _dictionaryAssociations;

        /// <summary>
        /// retain model IDs if this is a glimpse host
        /// </summary>
        private short[] _arrayModelIds;
        private object _lockAssociatedModelUpdate = new object();

        #endregion Private Members
        #region Protected Constructors

        /// <summary>
        /// Protected constructor for the AssociatedModel job.
        /// </summary>
        /// <param name="useConnection">Indicates whether to use a database connection.</param>
        /// <param name="useConnectionWithDictionary">Indicates whether to use a database connection with dictionary.</param>
        protected FeederAssociatedModelJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Matches the .gz file name, so the feeder file is written and read compressed.
            IsCompressed = true;
        }

        #endregion Constructors
        #region Public Static Functions


        /// <summary>
        /// Initializes the parameters for the feeder.
        /// </summary>
        /// <param name="parameters"></param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // Kept for UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc, which index it by name.
            // Those parameters exist only when isHost is false.
            _parameters = parameters;

            ConfigParameter configParameter;
            // Feed schedule and feed-time parameters are registered only when isHost is false. On
            // hosts those static fields keep their defaults.
            if (!isHost)
            {
                configParameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    DeltaFullFeederJob.RunFreqSecDeltaLimits);
                // Each handler copies the value into a static field. Initialize later moves these
                // statics onto the instance, so values set after Initialize do not reach the
                // running job.
                configParameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    DeltaFullFeederJob.RunFreqSecFullLimits);
                configParameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(configParameter);

                #region read only params

                // The feed-time parameters are read-only and start at DateTime.MinValue. This job
                // writes them itself after each successful run.
                configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.ReadOnly);
                configParameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.ReadOnly);
                configParameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.ReadOnly);
                configParameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
                #endregion
            }

            // Registered in both modes, because MaxCachedMetrics is set in Initialize regardless
            // of connection.
            configParameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
        }

        /// <summary>
        /// Initializes the AssociatedModel singleton.
        /// </summary>
        /// <param name="useConnection">Indicates whether to use a database connection.</param>
        /// <returns>AssociatedModel singleton.</returns>
        public static FeederAssociatedModelJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Initializes the AssociatedModel singleton.
        /// </summary>
        /// <param name="useConnection">Indicates whether to use a database connection.</param>
        /// <param name="useConnectionWithDictionary">Indicates whether to use a database connection with dictionary.</param>
        /// <returns>AssociatedModel singleton.</returns>
        public static FeederAssociatedModelJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // A second Init throws instead of returning the existing instance, so only one caller
            // may create the singleton.
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new FeederAssociatedModelJob(useConnection, useConnectionWithDictionary);
                    // Registered with the monitor query so it can be looked up by MonitorName.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        #endregion
        #region Public Functions

        /// <summary>
        /// Runs in the main loop of the feeder applications to populate dictionaries/tables needed for the cache and feeder files.
        /// </summary>
        /// <returns></returns>
        public override bool DoWork()
        {
            // Does nothing and always reports success. The actual work happens in the writing and
            // reading overrides.
            return true;
        }

        /// <summary>
        /// Persist a set of model IDs if this is a glimpse host, which will be implicitly associated with every site in the server
        /// </summary>
        /// <param name="arrayModelIds"></param>
        public void SetDefaultModels(short[] arrayModelIds)
        {
            // Default models only apply to processes without a database connection.
            if (!UseConnection)
            {
                // This lock is re-entrant on the same thread, so the nested lock in
                // UpdateAssociatedModels does not deadlock.
                lock (_lockAssociatedModelUpdate)
                {
                    _arrayModelIds = arrayModelIds;
                    UpdateAssociatedModels();
                }
            }
        }

        public void UpdateAssociatedModels()
        {
            Dictionary<int, FeederAssociatedModel> dictionary = new Dictionary<int, FeederAssociatedModel>(CountDictionary);
            int numberOfDefaultModels;
            int counter = 0;

            FeederGlimpseSiteJob feederGlimpseSiteJob = FeederGlimpseSiteJob.Instance;

            // Only processes without a database connection build associations from the site job.
            // With a connection, this method does nothing, and the data comes from
            // DoWorkWritingQuery.
            if (!UseConnection && feederGlimpseSiteJob != null)
            {
                lock (_lockAssociatedModelUpdate)
                {
                    // A null array counts as zero default models. The empty dictionary is still
                    // installed below, which clears any earlier associations.
                    numberOfDefaultModels = _arrayModelIds == null ? 0 : _arrayModelIds.Length;

                    if (numberOfDefaultModels > 0)
                    {
                        FeederGlimpseSite feederGlimpseSite;
                        FeederGlimpseSitePackage feederGlimpseSitePackage;
                        FeederAssociatedModel feederAssociatedModel;

                        int[] feederGlimpseSiteKeys = feederGlimpseSiteJob.GetDictionaryKeys();

                        if (feederGlimpseSiteKeys != null)
                        {
                            for (int i = 0; i < feederGlimpseSiteKeys.Length; i++)
                            {
                                //get the site from the feeder
                                feederGlimpseSite = feederGlimpseSiteJob[feederGlimpseSiteKeys[i]];

                                if (feederGlimpseSite != null)
                                {
                                    feederGlimpseSitePackage = feederGlimpseSite.Package;
                                    // Default models apply only to sites whose package has an
                                    // outage analyzer. Sites with no package are skipped.
                                    if (feederGlimpseSitePackage != null && feederGlimpseSitePackage.HasOutageAnalyzer)
                                    {
                                        //create a new associated model object for each default model id, so everything looks like a normal feeder object
                                        for (int j = 0; j < numberOfDefaultModels; j++)
                                        {
                                            // Here the keys are a running counter starting at 1,
                                            // not database IDs. For example, 2 sites with outage
                                            // analyzers and 3 default models produce keys 1
                                            // through 6.
                                            feederAssociatedModel = new FeederAssociatedModel(++counter);
                                            feederAssociatedModel.ObjectTypeId = AvailableObjectType.OutageAnalyzer;
                                            feederAssociatedModel.ObjectId = feederGlimpseSiteKeys[i];
                                            feederAssociatedModel.ModelId = _arrayModelIds[j];
                                            // Each generated record takes the package's change
                                            // date, so change-date tracking treats these rows like
                                            // database rows.
                                            feederAssociatedModel.ChangeDate = feederGlimpseSitePackage.ChangeDate;
                                            feederAssociatedModel.IsActive = true;
                                            dictionary[counter] = feederAssociatedModel;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                lock (_lockDictionary)
                {
                    // The whole dictionary is replaced, not merged. Default-model associations
                    // computed earlier are dropped, and an empty set of default models clears
                    // everything.
                    _dictionary = dictionary;
                    RefreshObjectTypeLookup();
                    // Set after the swap under the same lock, so anything waiting on the first
                    // feed sees a populated lookup.
                    IsFirstFeedComplete = true;
                }
            }
        }

        /// <summary>
        /// Given an object type (site, test, etc.) and an ID for that object, give me the associated model IDs.
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="objectId"></param>
        /// <param name="modelIds"></param>
        /// <returns></returns>
        public bool TryGetAssociatedModelIds(AvailableObjectType objectType, long objectId, out List<short> modelIds)
        {
            string objectTypeAndIdKey = GetObjectTypeAndIdKey(objectType, objectId);
            // Reads _dictionaryAssociations without taking _lockDictionary. It depends on
            // RefreshObjectTypeLookup swapping in a fully built dictionary. The field is null
            // until the first refresh, which happens after a read or a default-model update.
            return _dictionaryAssociations.TryGetValue(objectTypeAndIdKey, out modelIds);
        }

        public IList<FeederAssociatedModel> GetListValues()
        {
            IList<FeederAssociatedModel> list;

            lock (_lockDictionary)
            {
                // A snapshot copy taken under the lock, so callers can enumerate it while the
                // dictionary is being replaced.
                list = new List<FeederAssociatedModel>(_dictionary.Count);

                foreach (FeederAssociatedModel value in _dictionary.Values)
                {
                    list.Add(value);
                }
            }

            return list;

        }

        #endregion
        #region Protected Member Functions

        /// <summary>
        /// Initializes the job.
        /// </summary>
        protected override void Initialize()
        {
            // This is applied in every mode. The feed-time and frequency settings below only apply
            // when a database connection is used.
            MaxCachedMetrics = _maxCachedMetricsStatic;

            // Data services do not require the use of the following parameters, since there are no jobs associated with this mode,
            // and there is no need to see what the last feeder job (date) processed.
            if (UseConnection)
            {
                //ensure the times are valid, otherwise initialize them to the minimum times, since month-low queries will not execute successfully
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            // Captured before base.Initialize, because DoWorkWriting validates against and sends
            // through this job.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        /// <summary>
        /// Creates the binary header for the feeder file.
        /// </summary>
        /// <returns>File header for the feeder file.</returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        #endregion
        #region Protected Dictionary Functions

        protected override bool DoWorkWriting()
        {
            // Writing stops here when the machine job rejects this feeder, and no query or file
            // send takes place.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                //only continue if feeder is near top of feeder list
                return false;
            }

            bool doWorkWriting = base.DoWorkWriting();

            if (doWorkWriting && _feederMachineJob != null)
            {
                // Send File to other Hosts(Machines)
                // this should only send to the partition updated-services which get file updates in the same directory.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            }

            return doWorkWriting;
        }

        /// <summary>
        /// Performs the actual query on the database and adds the items to the dictionary.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {               
            bool isDelta = CurrentIsDelta;
            ILogger log = Log;
            LoggerTimer timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");

            IDbConnection connection = Connection;
            MivoRia.Hawk.Common.DataObjectsEF.IHawkDataContext hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            IQueryable<MivoRia.Hawk.Common.DataObjectsEF.AssociatedModel> associatedModelQuery = hawkDataContext.AssociatedModel;
            
            FeederAssociatedModel feederAssociatedModel;
            IQueryable<MivoRia.Hawk.Common.DataObjectsEF.AssociatedModel> associatedModelResults;


            // A feederjob's runtime (start/stop time) should be defined as the UTC-time semi-inclusive set of items [m,n),
            // where m represents the most recent feederfile's max-change-date, and n represents the query end time.
            // This ensures overlapping delta-feeds do overlap and we obtain no lost data due to rounding errors and queries always terminating in the past.
            DateTime utcQueryStart = timer.UtcStartTime;
            // The query end sits DeltaFeedFutureBufferSec past the timer start. Rows stamped
            // slightly in the future by clock differences are still picked up.
            DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);

            DateTime utcMaxChangeDate = DateTime.MinValue;
            DateTime maxChangeDatePrev = MaxChangeDatePrevUtc;

            //Related to do-work query delta-feed deletion detection.
            DateTime lowPlusBufferDates = DateTime.MinValue;
            List<long> deletedObjectIds = null;
            bool hasAddedRecord = false;

            // NOTE: DeltaFeedChangeDates must be moved back by 'DeltaFeedBackwardsBufferSec' before attempting to process deltas, otherwise we may lose data.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);

            if (isDelta)
            {
                // The range is half-open, [prev − buffer, end). Consecutive deltas overlap by the
                // backwards buffer, so rows near a boundary may be added twice but are not lost.
                associatedModelResults = associatedModelQuery.Where(associatedModel => associatedModel.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && associatedModel.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full run reads every row with no change-date filter.
                associatedModelResults = associatedModelQuery.Select(associatedModel => associatedModel);
            }

            foreach (MivoRia.Hawk.Common.DataObjectsEF.AssociatedModel ef in associatedModelResults)
            {
                if (isDelta)
                {
                    // Set only when a delta returned at least one row. Delete markers alone do not
                    // count.
                    hasAddedRecord = true;
                }
                feederAssociatedModel = new FeederAssociatedModel(ef);
                Add(feederAssociatedModel);

                // Track the max change date
                if (feederAssociatedModel.ChangeDate > utcMaxChangeDate)
                {
                    utcMaxChangeDate = feederAssociatedModel.ChangeDate;
                }
            }

            // Detect deletes
            if (isDelta)
            {
                // Get any more recent deleted associated model object ids and add a feeder associated model object with
                //  the id into the feeder, so apps can detect it has been "deleted".
                //  Use high feed buffer as we are retrieving delete information that occurred in the past where we may be off due to rounding errors.
                deletedObjectIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, 
                    utcQueryEnd, 
                    AvailableObjectType.AssociatedModel,
                    connection, 
                    log, ref lowPlusBufferDates, true);

                if (deletedObjectIds != null)
                {
                    foreach (long deletedObjectId in deletedObjectIds)
                    {
                        // Create an empty associated model with just an ID
                        feederAssociatedModel = new FeederAssociatedModel((int)deletedObjectId);

                        // Add the feeder associated model object to the feeder (by default, the entry will be marked as deleted).
                        Add(feederAssociatedModel);
                    }
                }
            }

            // NOTE: If it is a delta feed (i.e. 'isDelta' == true), we add an extra hasAddedRecord test as
            //       we only want to add records that have been added or altered.

            if (CountList > 0 && (!isDelta || hasAddedRecord))
            {
                // MinValue means no row carried a change date. In that case the previous resume
                // point is kept.
                if (!utcMaxChangeDate.Equals(DateTime.MinValue))
                {
                    // The resume point is capped at the query start time. A future-dated row
                    // cannot push later deltas past the present and skip rows written in between.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, utcMaxChangeDate));
                }

                UpdateLastFeedUtc(isDelta);

                // The timer reports the list count only on runs that updated the feed times.
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        protected override bool DoWorkReading()
        {
            bool doWorkReading = base.DoWorkReading();

            if (doWorkReading && !UseConnection)
            {
                // Processes without a database connection answer lookups from the file they read.
                // The lookup must be rebuilt each time new data is loaded.
                RefreshObjectTypeLookup();
            }

            return doWorkReading;
        }

        /// <summary>
        /// Returns the change date of the given feeder record.
        /// </summary>
        /// <returns>Change date of the record.</returns>
        protected override DateTime GetChangeDate(FeederAssociatedModel value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Returns the feeder record for monitoring.
        /// </summary>
        /// <param name="id">ID of the monitoring record.</param>
        /// <returns>Feeder associated model record.</returns>
        protected override object GetMonitorItem(long id)
        {
            // IDs outside the int range are truncated by the cast.
            return this[(int)id];
        }

        #endregion

        #region Private Functions

        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                // Throws if AddParameters was called with isHost true, because then this parameter
                // was never added.
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Both the instance value and the persisted parameter are updated, so a restart
            // resumes from the same point.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        private void RefreshObjectTypeLookup()
        {
            lock (_lockDictionary)
            {
                // A new dictionary is built on every refresh rather than clearing the old one.
                // It is published only once complete, so readers are never handed a half-filled
                // map.
                Dictionary<string, List<short>> dictionaryAssociations = new Dictionary<string, List<short>>();
                FeederAssociatedModel feederAssociatedModel;
                List<short> modelIds;
                string objectTypeAndIdKey;
                foreach (KeyValuePair<int, FeederAssociatedModel> keyValuePair in _dictionary)
                {
                    feederAssociatedModel = keyValuePair.Value;
                    objectTypeAndIdKey = GetObjectTypeAndIdKey(feederAssociatedModel.ObjectTypeId, feederAssociatedModel.ObjectId);
                    if (!dictionaryAssociations.TryGetValue(objectTypeAndIdKey, out modelIds))
                    {
                        modelIds = new List<short>();
                        dictionaryAssociations[objectTypeAndIdKey] = modelIds;
                    }
                    modelIds.Add(feederAssociatedModel.ModelId);
                }

                //sort to ensure priority of operations
                foreach (KeyValuePair<string, List<short>> keyValuePair in dictionaryAssociations)
                {
                    // Sorts each object's model IDs in descending order, so callers of
                    // TryGetAssociatedModelIds get the highest model ID first. Anything that walks
                    // these lists in order depends on this ordering.
                    keyValuePair.Value.Sort((left, right) => { return -left.CompareTo(right); });
                }

                _dictionaryAssociations = dictionaryAssociations;
            }
        }

        private static string GetObjectTypeAndIdKey(AvailableObjectType objectType, long objectId)
        {
            // The key is the object type's byte value, a dot, then the object ID. For example,
            // type 3 with object 42 gives "3.42". Building and reading keys must both go through
            // this method, or lookups will miss.
            return string.Format("{0}.{1}", (byte)objectType, objectId);
        }

        #endregion
    }
}

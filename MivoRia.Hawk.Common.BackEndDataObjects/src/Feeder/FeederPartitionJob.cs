using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Linq;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// The FeederPartitionJob class loads all the partitions from the database tables Partition and PartitionReplicaSet.
    /// Uses a version number for its OBJ file.
    /// </summary>
    public class FeederPartitionJob : DictionaryFeederJob<int, FeederPartition>
    {
        #region Static Members

        public const string ClassName = "FeederPartitionJob";

        /// <summary> The monitor instance. </summary>
        private static FeederPartitionJob _instance;

        /// <summary> The file name. </summary>
        private const string FeederFileName = "feeder_partition.dat.gz";

        private static readonly MonitorParameter MonitorParameterAllObject =
            new MonitorParameter(MonitorParameterAll, "ALL", MonitorParameter.DataType.Byte);

        private const string MonitorParameterAll = "all";

        /// <summary>
        /// Gets the singleton instance. </summary>
        ///
        /// <value> The instance. </value>
        public static FeederPartitionJob Instance
        {
            get { return _instance; }
        }

        /// <summary> Object used for locking this singleton, specifically for Init and Dispose. </summary>
        private static object _lockInstance = new object();

        #endregion Static Members

        /// <summary> The feeder machine job object to be used during verification at the end of feeder processes. </summary>
        private FeederMachineJob _feederMachineJob;

        /// <summary> Constructor. </summary>
        /// <param name="useConnection"></param>
        /// <param name="useConnectionWithDictionary"></param>
        protected FeederPartitionJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Extensions.
            IsCompressed = true; // Standard practice is to compress all feeder files.

            // Obsolete files become eligible for deletion after one hour instead of the base
            // default.
            MinHoursOldToDelete = 1; // Earlier then default of 2 hours as obsolete issues less common.
        }

        /// <summary>
        /// The initialization method. The call to this method must be before calling the getter
        /// for the Instance static variable for this singleton. This object's Initialize() method
        /// shouldn't be called after this method is called.
        /// </summary>
        /// <param name="useConnection"> True to use a DB connection, else false.
        /// For Mono Unit Tests, set this to false. </param>
        /// <returns> The newly created instance or the previously created instance. An
        /// exception is thrown if this method is called after a singleton already exists. </returns>
        public static FeederPartitionJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// The initialization method. The call to this method must be before calling the getter
        /// for the Instance static variable for this singleton. This object's Initialize() method
        /// shouldn't be called after this method is called.
        /// </summary>
        /// <param name="useConnection"> True to use a DB connection, else false.
        /// For Mono Unit Tests, set this to false. </param>
        /// <param name="useConnectionWithDictionary"> True to open a DB connection in the
        /// Initialize override. Only uncommon circumstances should require this. </param>
        /// <returns> The newly created instance or the previously created instance. An
        /// exception is thrown if this method is called after a singleton already exists. </returns>
        public static FeederPartitionJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The lock makes creation and registration with monitoring happen once even if Init
            // races across threads.
            lock (_lockInstance)
            {
                if (_instance == null)
                {
                    _instance = new FeederPartitionJob(useConnection, useConnectionWithDictionary);

                    // Monitoring.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    // A second Init always throws, even from the same caller, rather than
                    // returning the existing instance.
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <summary>
        /// Lookup the partition with the given id.  If not found, then find the first one on the
        /// current machine.  Lastly, if useDefaultPartitionIfNotFound is true, return Partition.DefaultPartition.
        /// </summary>
        /// <returns> Returns null or Partition.DefaultPartition. Result might be invalid partition
        /// if there are no defined partitions. </returns>
        public static FeederPartition LookupPartitionOnCurrentMachine(int partitionId, bool useDefaultPartitionIfNotFound)
        {
            FeederPartition partitionResult = null;
            // Non-positive Ids skip the lookup entirely; Instance may be null before Init,
            // yielding null as well.
            FeederPartition partition = (0 < partitionId) ? Instance?[partitionId] : null;

            // ReSharper disable once InvertIf
            if ((partition == null || !partition.TryLookupByMachineId(MachineJobUtility.MachineId, out partitionResult))
                && useDefaultPartitionIfNotFound)
            {
                // Without the default flag, the result stays null or whatever TryLookupByMachineId
                // produced on failure.
                partitionResult = FeederPartition.DefaultPartition; // Default partition standard practice.
            }
            return partitionResult;
        }

        #region Property Accessors

        /// <summary>
        /// Count the number of Partition IDs identified for this machine during the query or verification process.
        /// </summary>
        public int CountPartitionIdsForThisMachine
        {
            get
            {
                var countResult = 0;
                // Zero slots mean no partition of that type, so only positive Ids are counted;
                // e.g. {5, 0, 9, 0} gives 2.
                foreach (var partitionId in _partitionIdsForThisMachine)
                {
                    if (0 < partitionId)
                    {
                        countResult++;
                    }
                }
                return countResult;
            }
        }

        public override string MonitorName
        {
            get { return "partition"; }
        }

        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "{0}\r\nUse the parameter 'all=1' to view all the partitions.",
                    string.Format(CultureInfo.InvariantCulture,
                        "Displays either the {0} totals or a specific {0}'s detailed information "
                        + " via the parameter 'id', provided that the process is not a feeder process.\n"
                        + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter "
                        + "'name', provided the class type possesses an 'IName' interface.\n"
                        + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, "
                        + "such as: json, csv, binary, binarygzip", "Partition")
                    );
            }
        }

        #endregion Property Accessors

        #region Methods

        /// <summary>
        /// This method determines if the lists have changed.
        /// </summary>
        ///
        /// <param name="listPartitionsPrevious"> The list of previous partitions. </param>
        ///
        /// <returns> True if the lists have changed (list contents, count, or sort order), else false. </returns>
        public bool HaveListsChanged(List<FeederPartition> listPartitionsPrevious)
        {
            var listPartitionsNew   = GetDictionaryValuesList();
            var countListPrevious   = listPartitionsPrevious?.Count ?? 0;
            var countListNew        = listPartitionsNew?.Count ?? 0;
            // Differing counts, including one list null and the other empty-vs-filled, report a
            // change without comparing elements.
            var resultListsChanged  = countListPrevious != countListNew;

            // Count the same, check each element, so far they seem zipped sorted in Id order.
            if (!resultListsChanged && 0 < countListPrevious)
            {
                // Should have method to check sorted via non-mutable access.
                listPartitionsPrevious.Sort();
                // ReSharper disable once PossibleNullReferenceException : Can't get null object here.
                listPartitionsNew.Sort();

                // Do the full check
                for (var index = 0; index < countListPrevious; index++)
                {
                    // Both lists are sorted first so elements are compared pairwise by position;
                    // any mismatch ends the scan early.
                    if (!listPartitionsPrevious[index].EqualsLight(listPartitionsNew[index], true))
                    {
                        resultListsChanged = true;
                        break;
                    }
                }
            }
            return resultListsChanged;
        }

        /// <summary>
        /// Lookup the matching partition with the given partition type.  If not found, then return null or
        ///  if requested by parameter, return Partition.DefaultPartition.  
        /// </summary>
        /// <returns> Returns null or Partition.DefaultPartition. </returns>
        public FeederPartition LookupFirstMatchingPartitionOnCurrentMachine(AvailablePartitionType? partitionType = null,
            bool useDefaultPartitionIfNotFound = false)
        {
            // Really should be no expectation this method is called before at least one Verify event occurs, but
            // at this point plan for possibility.  Ask public interface without lock this method will have
            // lock contention with the DoWorkVerifying() thread.
            FeederPartition resultPartition = null;

            // Reads of the shared dictionary are done under the same lock the writers use.
            lock (_lockDictionary)
            {
                if (0 < CountDictionary)
                {
                    foreach (var partition in _dictionary.Values)
                    {
                        // Unlike LookupPartitionOnCurrentMachine, this matches on the partition's
                        // own MachineId rather than its replica-set members.
                        if (partition.MachineId == MachineJobUtility.MachineId)
                        {
                            // A null partitionType accepts the first partition on this machine of
                            // any type.
                            if (!partitionType.HasValue || partitionType.Value == partition.PartitionType)
                            {
                                resultPartition = partition;
                                break;
                            }
                        }
                    }
                }
            }

            // ReSharper disable once InvertIf
            // Conditionally retrieve default one executed in developer mode and ingestion servers
            if (resultPartition == null && useDefaultPartitionIfNotFound)
            {
                resultPartition = FeederPartition.DefaultPartition;
            }
            return resultPartition;
        }

        /// <summary>
        /// The initialization method. This is called automatically during construction, but can be
        /// called at a later time if needed within the main thread. E.g. The
        /// InitializeDirectoriesAndFiles(...) method in the context of Unit Tests, may call this method.
        /// </summary>
        protected override void Initialize()
        {
            // The machine job must be captured before the base initialization runs, since writing
            // later validates and sends through it.
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }

        #endregion Methods

        #region Virtual Implementation

        /// <summary>
        /// Gets the header used to make up the file contents.
        /// </summary>
        ///
        /// <returns> The new header. </returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            // The header version is written into the file; readers compare it, so a format change
            // needs a new number here.
            return new BaseFileHeader(11); // Feeder Version 11: os journey.
        }

        /// <summary>
        /// Inherited to send file to servers.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            // Nothing is written or sent if the machine job fails validation.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            // From base class, actually write the file to the temporary output directory.
            var resultDoWorkWriting = base.DoWorkWriting(); // True if saved data successfully.

            // Need the machine list before send
            // ReSharper disable once InvertIf : Clearer code.
            if (resultDoWorkWriting && _feederMachineJob != null)
            {
                // No version chain, send-to-machine send to absolutely all machines.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName,
                    FeederMachineJob.SendToMachineFlags.LogAccumulatorServices |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }
            return resultDoWorkWriting;
        }

        /// <summary>
        /// Performs the whole work of the call which queries data. For a real job class, this
        /// method should do something.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var timerQuery = new LoggerTimer(Log);

            // Loop through the collection.
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 120);
            // Only partitions with status type zero are loaded; others never enter the list, the
            // data file or the lookups.
            var ePartitions = dataContext.Partition
                .Where(p => p.StatusTypeId == 0); // Only status type zero.

            FeederPartition partition;
            foreach (var data in ePartitions)
            {
                partition = new FeederPartition(data);
                Add(partition);
            }
            // The timer counter records how many partitions were loaded before replica sets are
            // attached.
            timerQuery.Counter = CountList;

            // Task #64666: Hawk - Many partitions are missing in sandbox.
            if (0 < timerQuery.Counter)
            {
                // Replica sets are loaded only when at least one partition was found; with zero
                // partitions no second query is issued.
                DoPartitionReplicaSetQuery();
            }
            timerQuery.Stop();
        }

        /// <summary>
        /// Inherited to unpack the _listVerifying into the _dictionaryVerifying.
        /// </summary>
        protected override bool DoWorkReading()
        {
            // From base class, which calls several virtual methods.
            //  Successful only if no exceptions occurred, but could just be an empty list on input.
            var resultDoWorkReading = base.DoWorkReading();

            // Only partition updater services compute their per-machine partition Ids; other
            // processes leave the array as zeros.
            if (resultDoWorkReading && FeederMachineJob.Instance?.ServerApplicationType
                                    == Interfaces.DataObjects.AvailableApplicationType.PartitionUpdaterService)
            {
                // Assign the port and private url for partition updater machines, ignored in all other cases.
                UpdatePartitionsForThisMachine();
            }
            return resultDoWorkReading;
        }

        public override void SetDictionaryForUnitTest(Dictionary<int, FeederPartition> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            // Requirement for the unit test to call supporting methods above.
            UpdatePartitionsForThisMachine();
        }

        #endregion Virtual Implementation

        #region Action Monitoring

        protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            // Additional important headers.
            var writer = new HtmlWriter();
            writer
                .Th("Machine</br>IP-Address")
                .Th("Partition<br/>Flags")
                .Th("Replica-Set<br/>Flags");
            return writer.ToString();
        }

        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            // On any service other than the partition updater the base key-value table is used
            // unchanged.
            if (FeederMachineJob.Instance?.ServerApplicationType !=
                Interfaces.DataObjects.AvailableApplicationType.PartitionUpdaterService)
            {
                return base.GetMonitorContentKeyValueRecords(format);
            }

            // Key-value table only on partition updater services.
            var writer = new HtmlWriter();

            // Table is only visible if it's a partition updater service.
            writer
                .Tr()
                .Td("Partition-IDs-on-This-Machine")
                .Td();

            var ids = _partitionIdsForThisMachine;
            var index = 0;
            // The loop index is the partition type, cast to the enum for display; e.g. ids[2] = 7
            // prints as type 2 followed by an anchor to partition 7.
            for (var partitionType = 0; partitionType < ids.Length; partitionType++)
            {
                var id = ids[partitionType];
                if (0 < id)
                {
                    // A line break goes before every entry except the first; index also tells
                    // whether anything was written.
                    if (index++ > 0)
                    {
                        writer.Br();
                    }
                    writer.Append(string.Format("{0}: {1}", (AvailablePartitionType)partitionType,
                        MonitorQuerySingleton.GetMonitorAnchor(this, id)));
                }
            }

            if (index == 0)
            {
                writer.Append("None");
            }

            writer.TdEnd().TrEnd();
            return writer.ToString();
        }

        protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederPartition item)
        {
            var writer = new HtmlWriter();
            if (_feederMachineJob != null)
            {
                // Machine monitors on the specific machine connecting to the partition only.
                var machine = _feederMachineJob[item.MachineId];
                // ReSharper disable once InvertIf : Clearer code this way.
                if (machine != null)
                {
                    var ipAddress = machine.IPAddress;
                    writer.Td(HtmlUtility.Anchor(MachineJobUtility.GetApplicationMonitoringLinkUrlFromIP(
                        ApplicationPorts.PartitionUpdaterService, true, ipAddress), ipAddress));
                }
                else
                {
                    // A partition whose machine Id is unknown to the machine job still gets a
                    // cell, keeping the columns aligned.
                    writer.Td("NA"); // Shouldn't happen.
                }
            }

            // Flag enumerations.
            writer
                .Td(EnumerationUtility.GetBitFlagsString<AvailablePartitionFlags>((long)item.PartitionFlags, false, true))
                .Td(EnumerationUtility.GetBitFlagsString<AvailablePartitionReplicaSetFlags>((long)item.ReplicaSetFlags, false, true));

            return writer.ToString();
        }

        protected override object GetMonitorItem(long id)
        {
            // The monitor Id is narrowed to int; values beyond the int range wrap rather than
            // fail.
            return this[(int)id];
        }

        #endregion Action Monitoring

        #region Monitoring

        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameterAllObject.CreateTableRecordForSearchOnClick();
        }

        public override string GetMonitorResults(IDictionary<string, string> parameters,
            IMonitorQueryResponseContext responseContext)
        {
            var writer = new HtmlWriter();
            const MonitorFormat format = MonitorFormat.Html;

            // Display all other-than default partition id=0
            string parameterAll;
            byte parameterAllByte;
            // Only the exact value 1 activates the all view; a missing, non-numeric or other byte
            // value falls through to the base results.
            if (parameters != null
                && parameters.TryGetValue(MonitorParameterAll, out parameterAll)
                && byte.TryParse(parameterAll, out parameterAllByte) && 1 == parameterAllByte)
            {
                var count = CountDictionary;
                if (0 < count)
                {
                    // Deal with the multithreaded dictionary in a copy; does add to sorted list.
                    var list = new List<FeederPartition>(count);
                    // The dictionary is copied under the lock so sorting and HTML rendering run
                    // without holding it.
                    lock (_lockDictionary)
                    {
                        if (_dictionary != null)
                        {
                            foreach (var data in _dictionary)
                            {
                                list.Add(data.Value);
                            }
                        }
                    }

                    writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
                        MonitorQuerySingleton.GetMonitorAnchor(this) + ":" + MonitorParameterAll + "=1"));

                    list.Sort(); // Sort via Id.
                    writer.Append(GetMonitorContent(format, list)); // Use the default routines.
                    writer.BodyEndHtmlEnd();
                }
            }

            // Default routine for all of the other combinations.
            return writer.Length == 0 ? base.GetMonitorResults(parameters, responseContext) : writer.ToString();
        }


        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters,
            ref List<FeederPartition> listItems, ref string extraTitleInfo)
        {
            // Display table java-scripting, but must do searches in dev-mode and not on the ingestion servers.
            // Display all other-than default partition id=0
            string parameterAll;
            byte parameterAllByte;
            if (parameters != null
                && parameters.TryGetValue(MonitorParameterAll, out parameterAll)
                && byte.TryParse(parameterAll, out parameterAllByte) && 1 == parameterAllByte)
            {
                var count = CountDictionary;
                if (0 < count)
                {
                    // The caller's list is reused when given, and emptied first so no earlier
                    // items remain mixed with the full set.
                    if (listItems == null)
                    {
                        listItems = new List<FeederPartition>();
                    }
                    else
                    {
                        listItems.Clear();
                    }
                    lock (_lockDictionary)
                    {
                        if (_dictionary != null)
                        {
                            foreach (var data in _dictionary)
                            {
                                listItems.Add(data.Value);
                            }
                        }
                    }

                    extraTitleInfo = MonitorParameterAll + "=1";
                    listItems.Sort(); // Sort via Id.
                }
            }
        }

        #endregion Monitoring

        #region Partition Replica Set Method

        private void DoPartitionReplicaSetQuery()
        {
            var timerQuery = new LoggerTimer(Log);
            var partitionId = 0;
            // The count is read once, so partitions added to _list during this loop would not get
            // replica sets.
            var partitionMax = _list.Count;
            var partitionIndex = 0;
            FeederPartition partition;

            // Loop through each partition individually to access just that ones replica set members.
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            // The query is built once and captures the local partitionId; each foreach below
            // re-executes it, so it picks up the value assigned inside the loop at that moment,
            // not the zero it starts with.
            var replicaSets = dataContext.PartitionReplicaSet
                .Where(r => r.PartitionId == partitionId && r.StatusTypeId == 0); // Only status type zero.

            while (partitionIndex < partitionMax)
            {
                // List must be sorted in Id order at this point.
                partition = _list[partitionIndex++];
                partitionId = partition.Id;

                // Enumerating replicaSets runs a fresh database query per partition, filtered by
                // the current partitionId and status type zero, so each partition only receives
                // its own replica-set rows.
                foreach (var data in replicaSets)
                {
                    // Will normally create the proper replica set list.
                    // ReSharper disable once InvertIf
                    if (partition.Add(data))
                    {
                        timerQuery.Counter++;
                    }
                }
            }
            timerQuery.Stop();
        }

        #endregion Partition Replica Set Method

        #region Partition Ids for Current Machine Methods

        /// <summary>
        /// Gets partition Id on current machine for the given partition type.
        /// </summary>
        ///
        /// <param name="partitionType"> Type of the partition. </param>
        ///
        /// <returns>
        /// The partition identifier for this machine for the given partition type, or 0 if unavailable.
        /// </returns>
        public int GetPartitionIdForThisMachine(AvailablePartitionType partitionType)
        {
            // A type outside the array range returns 0 rather than throwing, matching the
            // "unavailable" result.
            var index = (byte)partitionType;
            return index < _partitionIdsForThisMachine.Length ? _partitionIdsForThisMachine[index] : 0;
        }

        /// <summary>
        /// The partition Ids on current machine stored by partition type with the partition type being the index.
        /// There is some expectation in the partition updater services that each machine only has one valid
        /// partition of each partition type. The default is to assign the first valid one found and to place
        /// it in the compressed list.
        /// </summary>
        private int[] _partitionIdsForThisMachine = new int[4];

        /// <summary>
        /// Finds at most one valid partition Id for each partition type for the machine running this
        /// process and partition updater services, sorted by partition type in the compressed array.
        ///
        /// Design intent is if no valid partition can be found, the value zero is assigned. No exceptions
        /// should be thrown not found. Assumes list of internal dictionary has already been sorted.
        /// No requirement that the given PartitionFlags value must be valid. The design intent is
        /// to allow the ability to configure the current machine to more than limited number of
        /// partition types. Also no device is available to specify the default partition for a machine.
        /// </summary>
        internal void UpdatePartitionsForThisMachine()
        {
            // Index is the partition type, value is a partition Id; zero means none found for that
            // type. Types at or beyond index 4 are ignored.
            var ids = new int[4];
            var machineId = MachineJobUtility.MachineId;
            // Check our ping-pong lists before first reverification is complete.
            lock (_lockDictionary)
            {
                // A machine Id of zero or less matches nothing, leaving every slot zero.
                if (_dictionary != null && 0 < machineId)
                {
                    foreach (var partition in _dictionary.Values)
                    {
                        if (partition.TryLookupByMachineId(machineId, out _))
                        {
                            var partitionType = (byte)partition.PartitionType;
                            // The first matching partition per type wins; later ones of the same
                            // type are skipped. Order follows the dictionary's enumeration.
                            if (partitionType < ids.Length && ids[partitionType] == 0)
                            {
                                ids[partitionType] = partition.Id;
                            }
                        }
                    }
                }
            }

            // Avoid transition states, take the array is as is.
            _partitionIdsForThisMachine = ids;
        }

        #endregion Partition Ids for Current Machine Methods
    }
}

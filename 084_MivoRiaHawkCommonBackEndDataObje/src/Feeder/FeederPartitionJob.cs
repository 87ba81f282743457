/*
 * Loads the enabled partitions from the database, attaches each one's enabled replica sets, and
 * keeps them in a dictionary keyed by partition id. That dictionary is written to a compressed
 * feeder file, which is then sent to other servers. One shared instance is created through Init
 * and registered with the monitor before base initialization runs. After reading the file, a
 * Monitor-type process records which partition id this machine holds for each partition type.
 * Lookups for the current machine can fall back to DefaultPartition. The monitor overrides show
 * partitions as HTML with the machine IP and flag columns, and accept an all=1 parameter that
 * lists every partition sorted by id.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data.DataObject;
using MivoRia.Common.Data.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederPartitionJob:DictionaryFeederJob<int,FeederPartition>
    {
        public const string ClassName = "FeederPartitionJob";
        private const string FeederFileName = "feeder_partition.dat.gz";

        private const string MonitorParameterAll = "all";
        /// <summary>
        /// Describes the all parameter to the monitor search UI; it is used only when building the
        /// search-on-click table records.
        /// </summary>
        private static readonly MonitorParameter MonitorParameterAllObject = new MonitorParameter(MonitorParameterAll, "ALL", MonitorParameter.DataType.IsInteger);
        private static FeederPartitionJob _instance;
        private static object _lockInstance = new object();

        private FeederMachineJob _feederMachineJob;
        /// <summary>
        /// Indexed by the byte value of AvailablePartitionType, and a slot holding 0 means no
        /// partition of that type. UpdatePartitionsForThisMachine replaces the whole array rather
        /// than editing it, so readers copy the reference once and then work on that copy.
        /// </summary>
        private int[] _partitionIdsForThisMachine = new int[4];

        //============================
        protected FeederPartitionJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Turns on compression for the file, which carries a .gz name.
            IsCompressed = true;
            MinHoursOldToDelete = 1;
        }
        //============================
        public static FeederPartitionJob Instance { get { return _instance; } }
        public static FeederPartitionJob Init(bool useConnection) { return Init(useConnection, false); }
        /// <summary>
        /// The singleton can be initialized only once: a second call throws
        /// SingletonAlreadyInitializedException. Until the first call, Instance returns null.
        /// </summary>
        public static FeederPartitionJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockInstance)
            {
                if (_instance == null)
                {
                    _instance = new FeederPartitionJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance); //add this before initialization, to avoid potential overlaps
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }
        //============================
        #region Public Methods

        #region Public Static Methods

        public static FeederPartition LookupPartitionOnCurrentMachine(int partitionId, bool useDefaultPartitionIfNotFound)
        {
            FeederPartition partition = null;
            // Ids of zero or less skip the dictionary lookup entirely, and a null singleton also
            // gives null. Either way the code goes to the fallback branch.
            FeederPartition feederPartition = (0 < partitionId ? _instance?[partitionId] : null);
            // The partition found by id must also have an entry for this machine. If it has none
            // and no default is requested, the method returns null.
            if (feederPartition==null || !feederPartition.TryLookupByMachineId(MachineJobUtility.MachineId, out partition))
            {
                if(useDefaultPartitionIfNotFound) partition = FeederPartition.DefaultPartition;
            }
            return partition;
        }
        #endregion //Public Static Methods

        //=================================
        public int CountPartitionIdsForThisMachine
        {
            // Counts only the slots with a positive id, so the result is between 0 and the array
            // length (4).
            get{
                var array = _partitionIdsForThisMachine;
                int count = 0;
                foreach (var id in array)
                {
                    if (0 < id) count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Compares the current partitions with a previous snapshot. A null list and an empty list
        /// both count as zero, so two such lists report no change. Both lists are sorted in place,
        /// so the caller's list is reordered as a side effect.
        /// </summary>
        public bool HaveListsChanged(List<FeederPartition> listPartitionsPrevious)
        {
            var listPartitions = GetDictionaryValuesList();
            //quick check
            int lenPrev = listPartitionsPrevious?.Count ?? 0;
            int len = listPartitions?.Count ?? 0;
            bool isChanged = (lenPrev != len);
            // An element-wise comparison is needed only when the counts match and are non-zero. A
            // count mismatch already means the lists changed.
            if (!isChanged && 0 < lenPrev)
            {
                //both lists must be sorted
                listPartitionsPrevious.Sort();
                listPartitions.Sort();
                for (int i = 0; i < lenPrev; i++)
                {
                    //if they are not equal, list has changed!
                    if (!listPartitionsPrevious[i].EqualsLight(listPartitions[i], true))
                    {
                        isChanged = true;
                        break;
                    }
                }
            }
            return isChanged;
        }
        //======================================
        public FeederPartition LookupFirstMatchingPartitionOnCurrentMachine(AvailablePartitionType? partitionType, bool useDefaultPartitionIfNotFound)
        {
            FeederPartition partition=null;

            // Scans under the dictionary lock and returns the first match in dictionary
            // enumeration order. A null partitionType matches any type. Unlike
            // LookupPartitionOnCurrentMachine, this compares the partition's own MachineId instead
            // of calling TryLookupByMachineId.
            lock(_lockDictionary)
            {
                if(0<CountDictionary)
                {
                    foreach(var part in _dictionary.Values)
                    {
                        if(part.MachineId==MachineJobUtility.MachineId)
                        {
                            if(partitionType==null || partitionType.Value==part.PartitionType)
                            {
                                partition=part;
                                break;
                            }
                        }
                    }
                }
            }

            if(partition==null && useDefaultPartitionIfNotFound) partition=FeederPartition.DefaultPartition; //always return something!
            return partition;
        }
        #endregion // Public Methods

        #region Protected Methods

        protected override void Initialize()
        {
            // Stores the machine job before base initialization runs. If FeederMachineJob has not
            // been initialized, the field stays null; writing then skips the file send and the
            // monitor omits the IP column.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }
        //==================
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(11);
        }

        //============================
        protected override bool DoWorkWriting()
        {
            // If validation fails, nothing is written and the method reports failure.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) return false;

            bool success = base.DoWorkWriting();
            if (success && _feederMachineJob != null)
            {
                // The file is sent only after a successful write, to the log-accumulator services
                // and to both the synthetic and real-user partition-updater services.
                _feederMachineJob.SendFileToServers(this.DirectoryOutputFileName, FileName,
                    FeederMachineJob.SendToMachineFlags.LogAccumulatorServices | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }

            return success;
        }
        //============================
        //feeder must override this always, to query for itself
        protected override void DoWorkWritingQuery()
        {
            var logTimer = new LoggerTimer(Log);
            var dbContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 120);
            // Only partitions whose status is Enabled are loaded.
            var partitionEnabled = dbContext.Partition.Where(c => c.StatusTypeId == (short)PartitionStatusType.Enabled);
            foreach (var partition in partitionEnabled)
            {
                var itemData = new FeederPartition(partition);
                Add(itemData);
            }
            logTimer.Counter = CountList;
            // The replica-set pass runs only when at least one partition was loaded, because it
            // walks the list that was just filled.
            if(0<logTimer.Counter) DoPartitionReplicaSetQuery();
            logTimer.Stop();
        }
        //============================
        protected override bool DoWorkReading()
        {
            bool success = base.DoWorkReading();

            //check machine
            var feederMachineJob = FeederMachineJob.Instance;
            // Only a process running as the Monitor application type computes the per-machine
            // partition ids. In other processes the array keeps its previous contents.
            if (success && feederMachineJob != null && feederMachineJob.ServerApplicationType == AvailableApplicationType.Monitor)
            {
                UpdatePartitionsForThisMachine();
            }

            return success;
        }
        //============
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederPartition> dictionary)
        {
            // A dictionary injected for a unit test always refreshes the per-machine ids, whatever
            // the application type.
            base.SetDictionaryForUnitTest(dictionary);
            UpdatePartitionsForThisMachine();
        }
        #endregion // Protected Methods

        #region Monitor
        public override string MonitorName => "partition";
        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "{0}\r\nUse the parameter 'all=1' to view all the partitions.", string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process."
            + "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", "Partition"));

        protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            // Adds three header cells to line up with the cells that
            // GetMonitorContentAdditionalContent emits for each item.
            htmlWriter.Th("Machine</br>IP-Address").Th("Partition<br/>Flags").Th("Replica-Set<br/>Flags");
            return htmlWriter.ToString();
        }
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            // Processes other than Monitor fall back to the base key/value records.
            if (FeederMachineJob.Instance?.ServerApplicationType != AvailableApplicationType.Monitor)
            {
                return base.GetMonitorContentKeyValueRecords(format);
            }

            var htmlWriter = new HtmlWriter();
            htmlWriter.Tr().Td("Partition-IDs-on-This-Machine").Td();
            var array = _partitionIdsForThisMachine;
            int count = 0;
            // The slot index is cast back to AvailablePartitionType to label each entry, and a
            // line break separates entries after the first. Example: ids {0, 12, 0, 7} render as
            // entries for types 1 and 3 with monitor links to 12 and 7.
            for (int t = 0; t < array.Length; t++)
            {
                int id = array[t];
                if (0 < id)
                {
                    if (count++ > 0) htmlWriter.Br();
                    htmlWriter.Append($"{(AvailablePartitionType)t}: {MonitorQuerySingleton.GetMonitorAnchor(this, id)}");
                }
            }
            if (count == 0) htmlWriter.Append("None");
            htmlWriter.TdEnd().TrEnd();
            return htmlWriter.ToString();
        }
        protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederPartition item)
        {
            var htmlWriter = new HtmlWriter();
            if (_feederMachineJob != null)
            {
                // Resolves the machine by the partition's MachineId. If the machine is unknown, NA
                // is shown instead of an IP link to its partition-updater monitoring page.
                var feederMachine = _feederMachineJob[item.MachineId];
                if (feederMachine != null)
                {
                    string ip = feederMachine.IPAddress;
                    htmlWriter.Td(HtmlUtility.Anchor(MachineJobUtility.GetApplicationMonitoringLinkUrlFromIP(ApplicationPorts.PartitionUpdaterService, true, ip, null), ip));
                }
                else
                {
                    htmlWriter.Td("NA");
                }
            }
            // Shows both flag fields as readable flag-name strings rather than raw integers.
            htmlWriter.Td(EnumerationUtility.GetBitFlagsString<AvailablePartitionFlags>((int)item.PartitionFlags, false, true))
                .Td(EnumerationUtility.GetBitFlagsString<AvailablePartitionReplicaSetFlags>((int)item.ReplicaSetFlags, false, true));
            return htmlWriter.ToString();
        }
        protected override object GetMonitorItem(long id)
        {
            // The monitor passes a long id, but the dictionary key is an int.
            return this[(int)id];
        }
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameterAllObject.CreateTableRecordForSearchOnClick(false);
        }

        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var htmlWriter = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Html;

            // Only the value 1 triggers the full listing. A missing value, an unparsable value, or
            // any other number leaves the writer empty, which falls through to the base results.
            if (parameters != null && parameters.TryGetValue(MonitorParameterAll, out string value) && byte.TryParse(value, out var bvalue) && 1 == bvalue)
            {
                var count = CountDictionary;
                if (0 < count)
                {
                    var listItems = new List<FeederPartition>(count);
                    // Copies the values under the lock and sorts outside it, so the lock is held
                    // only for the copy.
                    lock (_lockDictionary)
                    {
                        if (_dictionary != null)
                        {
                            foreach (var kvp in _dictionary)
                            {
                                listItems.Add(kvp.Value);
                            }
                        }
                    }
                    htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorQuerySingleton.GetMonitorAnchor(this) + $":{MonitorParameterAll}=1"));
                    listItems.Sort(); //sort by ID
                    htmlWriter.Append(GetMonitorContent(format, listItems));
                    htmlWriter.BodyEndHtmlEnd();
                }
            }
            // An empty dictionary also leaves the writer empty, so it gets the base results too.
            return htmlWriter.Length == 0 ? base.GetMonitorResults(parameters, responseContext) : htmlWriter.ToString();
        }

        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederPartition> listItems, ref string extraTitleInfo)
        {
            // Same all=1 check as GetMonitorResults. Here the caller's list is reused and cleared,
            // and the title suffix is set for the base renderer.
            if (parameters != null && parameters.TryGetValue(MonitorParameterAll, out string value) && byte.TryParse(value, out var bvalue) && 1 == bvalue)
            {
                var count = CountDictionary;
                if (0 < count)
                {
                    if (listItems == null) listItems = new List<FeederPartition>();
                    else listItems.Clear();

                    lock (_lockDictionary)
                    {
                        if (_dictionary != null)
                        {
                            foreach (var kvp in _dictionary)
                            {
                                listItems.Add(kvp.Value);
                            }
                        }
                    }
                    extraTitleInfo = $"{MonitorParameterAll}=1";
                    listItems.Sort(); //sort by ID
                }
            }
        }

        #endregion // Monitor

        #region Private functions
        /// <summary>
        /// Attaches the enabled replica sets to every partition in the list, counting those the
        /// partition accepted.
        /// </summary>
        private void DoPartitionReplicaSetQuery()
        {
            var log = Log;
            var logTimer = new LoggerTimer(log);
            Int32 partitionId = 0;
            int len = _list.Count, i = 0;
            FeederPartition partition;
            var dbContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);

            // The query captures the local partitionId, and the query is not run when it is built.
            // Each foreach below therefore runs the query again with the current value. Example:
            // for partitions 3 and 7, the first pass fetches replica sets for id 3 and the second
            // for id 7, all from one query object.
            var partitionReplicaSetEnabled = dbContext.PartitionReplicaSet.Where(c => c.PartitionId == partitionId && c.StatusTypeId == (short)GenericStatus.Enabled);
            while (i < len)
            {
                partition = _list[i++];
                partitionId = partition.Id;

                //get all partition replica-set for this partitionID and convert to our own data structure
                foreach (var dataObject in partitionReplicaSetEnabled)
                {
                    //for each type, get the correct array and add this replica-set to the array
                    if (partition.Add(dataObject)) logTimer.Counter++;
                }
            }
            logTimer.Stop();
        }
        //=======================
        public int GetPartitionIdForThisMachine(AvailablePartitionType partitionType)
        {
            var array = _partitionIdsForThisMachine;
            byte type = (byte)partitionType;
            // A partition type whose byte value is past the end of the array returns 0, meaning
            // none.
            return type < array.Length ? array[type] : 0;
        }
        //=======================
        //internal only function
        internal void UpdatePartitionsForThisMachine()
        {
            // Builds a fresh array and publishes it with a single reference assignment at the end.
            // Readers therefore see either the old set of ids or the new one, never a partly
            // filled array.
            int[] array = new int[4];
            int machineId = MachineJobUtility.MachineId;
            lock (_lockDictionary)
            {
                // If this machine's id is 0 or less, no partitions match and every slot stays 0.
                if (_dictionary!=null && 0<machineId)
                {
                    foreach (var feederPartition in _dictionary.Values)
                    {
                        if (feederPartition.TryLookupByMachineId(machineId, out _))
                        {
                            int type =(byte)feederPartition.PartitionType;
                            // Partition types outside the four slots are ignored.
                            if (type < array.Length)
                            {
                                // When several partitions of the same type are on this machine,
                                // the first in dictionary enumeration order wins. Example: if
                                // partitions 5 and 9 are both type 1, slot 1 keeps whichever is
                                // enumerated first.
                                if(array[type]==0) //assign only the first id
                                {
                                    array[type] = feederPartition.Id;
                                }
                            }
                        }
                    }
                }
            }
            _partitionIdsForThisMachine = array;
        }
        #endregion
    }

}

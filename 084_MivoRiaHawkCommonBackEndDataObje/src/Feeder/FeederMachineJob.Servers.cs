using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>Status-type values of the Machine/ApplicationMachine tables.</summary>
    public enum IsEnabledBit : byte
    {
        No = 0,
        Yes = 1
    }

    /// <summary>
    /// The machine feed's own part: the server roles a feed file is pushed to, the push itself
    /// (a copy to each role's directory on each machine of that role), and the query that loads
    /// the machines.
    /// </summary>
    public partial class FeederMachineJob
    {
        /// <summary>Server roles that receive a feed file.</summary>
        [Flags]
        public enum SendToMachineFlags : long
        {
            None = 0,
            ScheduleServers = 1L << 0,
            ScheduleServersSyntheticOnly = 1L << 1,
            ScheduleServersWpt = 1L << 2,
            LogServers = 1L << 3,
            LogServersSyntheticOnly = 1L << 4,
            LogServersRealUser = 1L << 5,
            LogServersBgp = 1L << 6,
            LogServersWpt = 1L << 7,
            LogServersGlimpse = 1L << 8,
            CaptureServers = 1L << 9,
            /// <summary>
            /// This is the same bit as CaptureServers, so either name selects the same role.
            /// </summary>
            CaptureServer = CaptureServers,
            CaptureServersSynthetic = 1L << 10,
            CaptureServersBgp = 1L << 11,
            PartitionUpdaterServices = 1L << 12,
            PartitionUpdaterServicesSynthetic = 1L << 13,
            PartitionUpdaterServicesRealUser = 1L << 14,
            PartitionUpdaterServicesGlimpse = 1L << 15,
            LogAccumulatorServices = 1L << 16,
            AutoInstallPublishingServers = 1L << 17,
            SyntheticPreload = 1L << 18,
            SyntheticAgent = 1L << 19,
            PromethuesExporter = 1L << 20,
            HawkGui = 1L << 21,
            HawkAgentService = 1L << 22,
            BackHaul = 1L << 23
        }

        /// <summary>Sub-directory of each role's directory that receives feed files.</summary>
        public const string RemoteFeederSubdirectory = "feeder";

        protected static readonly object _lockFeederObject = new object();
        private static readonly ConfigParameterIntegerLimits RunFrequencySecLimits = new ConfigParameterIntegerLimits(60, 5, 3600);
        private static readonly ConfigParameterIntegerLimits ParameterProxyGenerationFrequencyMinutesLimits = new ConfigParameterIntegerLimits(60, 1, 1440);
        private static int _runFreqSec = RunFrequencySecLimits.DefaultInt;
        private static char _remoteServerDriveLetter = 'd';
        private static char _remoteServerDriveLetterAutoInstallPublishing = 'd';
        private static char _remoteServerDriveLetterCapture = 'd';
        private static char _remoteServerDriveLetterFileSystem = 'c';
        private static char _remoteServerDriveLetterLogAccumulator = 'c';
        private static char _remoteServerDriveLetterPartition = 'c';

        public static string ProxyDirectory { get; private set; }
        public static bool EnableProxy { get; private set; }
        public static int ProxyFrequencyMinutes { get; private set; } = ParameterProxyGenerationFrequencyMinutesLimits.DefaultInt;

        /// <summary>Keeps the first character of value when it is a letter.</summary>
        private static void ValidateDriveLetter(ref char driveLetter, string value)
        {
            // Only the first character counts, lowercased, so "E:\" gives 'e'. An empty value or
            // one starting with a non-letter leaves the current letter.
            if (!string.IsNullOrEmpty(value) && char.IsLetter(value[0]))
            {
                driveLetter = char.ToLowerInvariant(value[0]);
            }
        }

        /// <summary>
        /// Creates the single instance and registers it with the monitor; a second call throws
        /// instead of replacing the instance.
        /// </summary>
        public static FeederMachineJob Init(bool useConnection, bool useConnectionWithDictionary, AvailableApplicationType applicationType)
        {
            lock (_lockFeederObject)
            {
                // The check and the assignment share the lock, so two concurrent callers cannot
                // both create an instance.
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);
                _instance = new FeederMachineJob(useConnection, useConnectionWithDictionary, applicationType);
                // The instance is registered with the monitor only once it is set.
                MonitorQuerySingleton.Instance.Add(_instance);
                return _instance;
            }
        }

        /// <summary>Initializes the job now, on the caller's thread (test setup, without starting the job).</summary>
        public void InitializePublic()
        {
            Initialize();
        }

        /// <summary>
        /// This returns null for an unknown id or an item that is not a FeederMachine.
        /// </summary>
        public FeederMachine GetMachine(int machineId) => GetMonitorItem(machineId) as FeederMachine;

        /// <summary>
        /// The machine of that name (any case). A name found only on machines that also carry a
        /// MAC address gives the first of those when includeMACAddressMachines is set.
        /// </summary>
        public FeederMachine FindByMachineName(string machineName, bool includeMACAddressMachines = true)
        {
            if (string.IsNullOrEmpty(machineName))
                return null;
            lock (_lockFeederObject)
            {
                // BuildLookups writes shared fields, so it must run under this lock.
                BuildLookups();
                if (_dictionaryNamesWithoutMACAddress.TryGetValue(machineName, out FeederMachine machine))
                    return machine;
                // Several machines can share a name with different MACs. Which one is returned
                // then depends on dictionary order.
                return includeMACAddressMachines ? _dictionaryNamesWithMACAddress.Values.FirstOrDefault(m => string.Equals(m.Name, machineName, StringComparison.OrdinalIgnoreCase)) : null;
            }
        }

        /// <summary>
        /// The machine of a "name:MAC" key (FeederMachine.NameMACAddressKey, any case). With
        /// fallBackToName, a key whose MAC is not known finds the machine by its name part.
        /// </summary>
        public FeederMachine FindByMachineNameFull(string machineNameMACAddressKey, bool fallBackToName)
        {
            if (string.IsNullOrEmpty(machineNameMACAddressKey))
                return null;
            lock (_lockFeederObject)
            {
                BuildLookups();
                // The lock is released before the fallback, which takes it again itself.
                if (_dictionaryNamesWithMACAddress.TryGetValue(machineNameMACAddressKey, out FeederMachine machine))
                    return machine;
            }
            // A key without a colon is used whole as the name. "pc1:aa-bb" falls back to "pc1",
            // since the first colon ends the name part.
            int colon = machineNameMACAddressKey.IndexOf(':');
            return fallBackToName ? FindByMachineName(colon < 0 ? machineNameMACAddressKey : machineNameMACAddressKey.Substring(0, colon)) : null;
        }

        /// <summary>The external address of an agent machine of the synthetic location.</summary>
        public bool TryGetAgentMachineIpAddressExternal(int syntheticLocationId, out string ipAddress)
        {
            lock (_lockFeederObject)
            {
                BuildLookups();
                return _dictionarySyntheticLocationToAgentMachineIpAddressExternal.TryGetValue(syntheticLocationId, out ipAddress);
            }
        }

        private Dictionary<int, FeederMachine> _lookupsSource;

        /// <summary>Rebuilds the name and location lookups when the dictionary was replaced (call under the lock).</summary>
        private void BuildLookups()
        {
            // The check is by reference, so only a new dictionary object from DoWorkWritingQuery
            // triggers a rebuild; changes made inside the same dictionary object are not picked
            // up. A null _lookupsSource forces the first build.
            if (_lookupsSource != null && ReferenceEquals(_lookupsSource, _dictionary))
                return;
            _dictionaryNamesWithMACAddress = new Dictionary<string, FeederMachine>(StringComparer.OrdinalIgnoreCase);
            _dictionaryNamesWithoutMACAddress = new Dictionary<string, FeederMachine>(StringComparer.OrdinalIgnoreCase);
            _dictionarySyntheticLocationToAgentMachineIpAddressExternal = new Dictionary<int, string>();
            foreach (FeederMachine machine in (IEnumerable<FeederMachine>)_dictionary?.Values ?? Array.Empty<FeederMachine>())
            {
                // Unnamed machines go into no lookup, including the location map.
                if (string.IsNullOrEmpty(machine.Name))
                    continue;
                if (machine.HasMACAddress)
                    _dictionaryNamesWithMACAddress[machine.NameMACAddressKey] = machine;
                else
                    _dictionaryNamesWithoutMACAddress[machine.Name] = machine;
                // The node's external address takes precedence over the machine's own.
                string external = machine.NodeIPAddressExternal ?? machine.IPAddressExternal;
                if (machine.SyntheticLocationId != 0 && !string.IsNullOrEmpty(external))
                    _dictionarySyntheticLocationToAgentMachineIpAddressExternal.TryAdd(machine.SyntheticLocationId, external);
            }
            // With no dictionary yet, a fresh empty one is stored; it never equals a null
            // _dictionary, so each call rebuilds the empty lookups until a dictionary arrives.
            _lookupsSource = _dictionary ?? new Dictionary<int, FeederMachine>();
        }

        /// <summary>Pushes DirectoryOutputFileName-style full paths: the file name is taken from the path.</summary>
        public int SendFileToServers(string filePathName, SendToMachineFlags flags)
        {
            return SendFileToServers(filePathName, Path.GetFileName(filePathName), flags);
        }

        /// <summary>
        /// Copies a feed file to the feeder directory of every machine of the roles in flags.
        /// Returns the number of copies made; failures are logged and do not stop the others.
        /// </summary>
        public int SendFileToServers(string filePathName, string fileName, SendToMachineFlags flags)
        {
            // A missing source file sends nothing and logs nothing; 0 is returned.
            if (string.IsNullOrEmpty(filePathName) || !File.Exists(filePathName))
                return 0;

            int copies = 0;
            // GetTargets is lazy, so each role list is read only when the loop reaches it.
            foreach (var (machine, appType, drive) in GetTargets(flags))
            {
                string target = GetTargetFilePathName(machine, appType, drive, fileName);
                if (target == null)
                    continue;
                try
                {
                    // This creates the remote feeder directory on the first push and does nothing
                    // when it already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // An earlier copy of the same file name is overwritten.
                    File.Copy(filePathName, target, true);
                    copies++;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException)
                {
                    Log?.Warn($"{ClassName}.SendFileToServers: '{fileName}' to '{target}': {ex.Message}");
                }
            }
            return copies;
        }

        private IEnumerable<(ApplicationMachine machine, AvailableApplicationType appType, char drive)> GetTargets(SendToMachineFlags flags)
        {
            // Duplicates are keyed by machine Id and role. A machine in two lists of the same role
            // (for example LogServers and LogServersRealUser) gets one copy. The same machine
            // under two roles gets one copy per role directory.
            var seen = new HashSet<(int, AvailableApplicationType)>();
            IEnumerable<(List<ApplicationMachine>, AvailableApplicationType, char)> Roles()
            {
                // SyntheticPreload shares the schedule server list. LogServersGlimpse and
                // PartitionUpdaterServicesGlimpse likewise share the "Any" lists below.
                if ((flags & (SendToMachineFlags.ScheduleServers | SendToMachineFlags.SyntheticPreload)) != 0)
                    yield return (_listScheduleServers, AvailableApplicationType.ScheduleServer, _remoteServerDriveLetter);
                if ((flags & SendToMachineFlags.ScheduleServersSyntheticOnly) != 0)
                    yield return (_listScheduleServersAny, AvailableApplicationType.ScheduleServer, _remoteServerDriveLetter);
                if ((flags & SendToMachineFlags.ScheduleServersWpt) != 0)
                    yield return (_listScheduleServersWptOnly, AvailableApplicationType.ScheduleServer, _remoteServerDriveLetter);
                if ((flags & (SendToMachineFlags.LogServers | SendToMachineFlags.LogServersGlimpse)) != 0)
                    yield return (_listLogServersAny, AvailableApplicationType.LogServer, _remoteServerDriveLetter);
                if ((flags & SendToMachineFlags.LogServersSyntheticOnly) != 0)
                    yield return (_listLogServersSyntheticOnly, AvailableApplicationType.LogServer, _remoteServerDriveLetter);
                if ((flags & SendToMachineFlags.LogServersRealUser) != 0)
                    yield return (_listLogServersRealUserOnly, AvailableApplicationType.LogServer, _remoteServerDriveLetter);
                if ((flags & SendToMachineFlags.LogServersBgp) != 0)
                    yield return (_listLogServersBgpOnly, AvailableApplicationType.LogServer, _remoteServerDriveLetter);
                if ((flags & SendToMachineFlags.LogServersWpt) != 0)
                    yield return (_listLogServersWptOnly, AvailableApplicationType.LogServer, _remoteServerDriveLetter);
                if ((flags & SendToMachineFlags.CaptureServers) != 0)
                    yield return (_listCaptureServersAll ?? _listCaptureServersAny, AvailableApplicationType.CaptureServer, _remoteServerDriveLetterCapture);
                if ((flags & SendToMachineFlags.CaptureServersSynthetic) != 0)
                    yield return (_listCaptureServersSyntheticOnly ?? _listCaptureServersAny, AvailableApplicationType.CaptureServer, _remoteServerDriveLetterCapture);
                if ((flags & SendToMachineFlags.CaptureServersBgp) != 0)
                    yield return (_listCaptureServersBgpOnly ?? _listCaptureServersAny, AvailableApplicationType.CaptureServer, _remoteServerDriveLetterCapture);
                if ((flags & (SendToMachineFlags.PartitionUpdaterServices | SendToMachineFlags.PartitionUpdaterServicesGlimpse)) != 0)
                    yield return (_listPartitionUpdaterServicesAny, AvailableApplicationType.PartitionUpdaterService, _remoteServerDriveLetterPartition);
                if ((flags & SendToMachineFlags.PartitionUpdaterServicesSynthetic) != 0)
                    yield return (_listPartitionUpdaterServicesSyntheticOnly, AvailableApplicationType.PartitionUpdaterService, _remoteServerDriveLetterPartition);
                if ((flags & SendToMachineFlags.PartitionUpdaterServicesRealUser) != 0)
                    yield return (_listPartitionUpdaterServicesRealUserOnly, AvailableApplicationType.PartitionUpdaterService, _remoteServerDriveLetterPartition);
                if ((flags & SendToMachineFlags.LogAccumulatorServices) != 0)
                    yield return (_listLogAccumulatorServices, AvailableApplicationType.LogAccumulatorService, _remoteServerDriveLetterLogAccumulator);
                if ((flags & SendToMachineFlags.AutoInstallPublishingServers) != 0)
                    yield return (_listAutoInstallPublishingServers, AvailableApplicationType.AutoInstallPublishingServer, _remoteServerDriveLetterAutoInstallPublishing);
            }

            foreach (var (list, appType, drive) in Roles())
            {
                List<ApplicationMachine> copy;
                lock (_lockFeederObject)
                {
                    // The list is snapshotted under the lock, and the copies run outside it. Slow
                    // network copies then do not hold the lock, and a list changed meanwhile
                    // cannot break the enumeration.
                    copy = list?.ToList();
                }
                if (copy == null)
                    continue;
                foreach (ApplicationMachine machine in copy)
                {
                    if (machine != null && seen.Add((machine.Id, appType)))
                        yield return (machine, appType, machine.RootDirectoryDriveLetter ?? drive);
                }
            }
        }

        /// <summary>
        /// The machine's feeder directory of the role: "\\name\d$\meldalor\hawk\logserver\feeder\file"
        /// (the administrative share of the drive letter), or null when the machine is unknown.
        /// </summary>
        private string GetTargetFilePathName(ApplicationMachine machine, AvailableApplicationType appType, char drive, string fileName)
        {
            FeederMachine feederMachine;
            lock (_lockFeederObject)
            {
                // ApplicationMachine.MachineId, not its Id, keys the machine dictionary. A machine
                // that is not enabled or not yet loaded is skipped.
                if (_dictionary == null || !_dictionary.TryGetValue(machine.MachineId, out feederMachine))
                    return null;
            }
            // The name is preferred; the IP address is used only for unnamed machines.
            string host = string.IsNullOrEmpty(feederMachine.Name) ? feederMachine.IPAddress : feederMachine.Name;
            if (string.IsNullOrEmpty(host))
                return null;
            string localPathName = MachineJobUtility.GetRemoteFilePathName(drive, fileName, appType, RemoteFeederSubdirectory);
            // Each colon becomes '$' to form the administrative share. For example, host "srv1"
            // with "d:\x\feeder\f.dat" gives "\\srv1\d$\x\feeder\f.dat".
            return @"\\" + host + @"\" + localPathName.Replace(':', '$');
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(1);
        }

        protected override object GetMonitorItem(long id)
        {
            lock (_lockFeederObject)
            {
                // Ids are int keys, so the long id is narrowed by the cast.
                return _dictionary != null && _dictionary.TryGetValue((int)id, out FeederMachine item) ? item : null;
            }
        }

        /// <summary>Loads the enabled machines into the dictionary.</summary>
        protected override void DoWorkWritingQuery()
        {
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection);
            var dictionary = new Dictionary<int, FeederMachine>(1001);
            // Only rows whose StatusTypeId is IsEnabledBit.Yes are loaded; any other status leaves
            // the machine out.
            foreach (Machine row in context.Machine.Where(c => c.StatusTypeId == (byte)IsEnabledBit.Yes))
            {
                dictionary[row.Id] = new FeederMachine(row);
            }
            lock (_lockFeederObject)
            {
                // The dictionary is built outside the lock and swapped in whole, so readers see
                // either the old or the new set. Replacing the reference is also what makes
                // BuildLookups rebuild.
                _dictionary = dictionary;
                _hasNewData = true;
            }
        }
    }
}

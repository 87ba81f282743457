/*
 * Holds one feeder machine's settings and its node-reported status as a versioned data object that
 * can be copied, compared, validated, serialized and filled with random test data. Instances come
 * from a Machine entity row, a deep copy, random generation, a JSON key map, or a binary stream
 * whose layout depends on Version; versions above 8 go through BSON and return early.
 * Partition-type bit flags decide which workloads the machine accepts, and a zero value counts as
 * "any type" in most checks. Each instance owns a dictionary of application entries keyed by
 * application type id and a list of restricted IP entries. The Equals overload taking node
 * configuration data can compare and update the node fields in one pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Besides its own fields, the class implements cloning, ordering by id, validation, equality,
    /// an active flag, a key, a name and randomization. Version and the Read/Write overrides come
    /// from BaseVersionedData, and the binary overrides call the base version first.
    /// </summary>
    [DataContract]
    public class FeederMachine : BaseVersionedData, ICloneable, IComparable<FeederMachine>, IDataValidator,
        IEquatable<FeederMachine>, IIsActive, IKey, IName, IRandomize
    {
        #region Local Members

        /// <summary>
        /// Randomize picks this value through RandomizeVersion, and its nested gates run up to "14
        /// &lt; version", so version 15 is the first that fills every field. Raising this number
        /// without adding a matching branch in Randomize and in the binary Read/Write leaves the
        /// new version on the BSON path only.
        /// </summary>
        public const byte CurrentVersionValue = 15;
        public const string ClassName = "FeederMachine";
        /// <summary>
        /// Each Randomize key below names one static RandomizeParameter in the Randomizer region,
        /// and both the key and that default are handed to RandomizeUtility together with the
        /// caller's parameter dictionary.
        /// </summary>
        public const string RandomizeApplicationTypeIdsKey = "FeederMachine.ApplicationTypeIds";
        public const string RandomizeChangeDateKey = "FeederMachine.ChangeDate";
        public const string RandomizeCountRestrictedIPDataKey = "FeederMachine.CountRestrictedIPData";
        public const string RandomizeHasHostnameKey = "FeederMachine.HasHostname";
        public const string RandomizeHasMACAddressKey = "FeederMachine.HasMACAddress";
        public const string RandomizeHasMachineFlagsKey = "FeederMachine.HasMachineFlags";
        public const string RandomizeHasNodeFeedbackKey = "FeederMachine.HasNodeFeedback";
        public const string RandomizeHasRootDirectoryDriveLetterKey = "FeederMachine.HasRootDirectoryDriveLetter";
        public const string RandomizeHasSyntheticLocationIdKey = "FeederMachine.HasSyntheticLocationId";
        public const string RandomizeHasSyntheticPopulationIdKey = "FeederMachine.HasSyntheticPopulationId";
        public const string RandomizeHostnameKey = "FeederMachine.Hostname";
        public const string RandomizeIdKey = "FeederMachine.Id";
        public const string RandomizeIPAddressKey = "FeederMachine.IPAddress";
        public const string RandomizeIPAddressExternalKey = "FeederMachine.IPAddressExternal";
        public const string RandomizeIsActiveKey = "FeederMachine.IsActive";
        public const string RandomizeMACAddressKey = "FeederMachine.MACAddress";
        public const string RandomizeMachineFlagsKey = "FeederMachine.MachineFlags";
        public const string RandomizeMemoryCapacityGBKey = "FeederMachine.MemoryCapacityGB";
        public const string RandomizeMonitorTypeBitFlagsKey = "FeederMachine.MonitorTypeBitFlags";
        public const string RandomizeNameKey = "FeederMachine.Name";
        public const string RandomizeNodeBrowserVersionChromeKey = "FeederMachine.NodeBrowserVersionChrome";
        public const string RandomizeNodeBrowserVersionIEKey = "FeederMachine.NodeBrowserVersionIE";
        public const string RandomizeNodeIPAddressDnsKey = "FeederMachine.NodeIPAddressDns";
        public const string RandomizeNodeIPAddressExternalKey = "FeederMachine.NodeIPAddressExternal";
        public const string RandomizeNodeIPAddressInternalKey = "FeederMachine.NodeIPAddressInternal";
        public const string RandomizeNodeIPAddressProxyKey = "FeederMachine.NodeIPAddressProxy";
        public const string RandomizeNodeLastFeedbackChangeTimeKey = "FeederMachine.NodeLastFeedbackChangeTime";
        public const string RandomizeNodeLastTroubleshootTimeKey = "FeederMachine.NodeLastTroubleshootTime";
        public const string RandomizeNodeVersionDigitKey = "FeederMachine.NodeVersionDigit";
        public const string RandomizeNumberOfCoresKey = "FeederMachine.NumberofCores";
        public const string RandomizePartitionTypeBitFlagsKey = "FeederMachine.PartitionTypeBitFlags";
        public const string RandomizeRootDirectoryDriveLetterKey = "FeederMachine.RootDirectoryDriveLetter";
        public const string RandomizeSyntheticPopulationIdKey = "FeederMachine.SyntheticPopulationId";
        public const string RandomizeSyntheticLocationEditionKey = "FeederMachine.SyntheticLocationEdition";
        public const string RandomizeSyntheticLocationIdKey = "FeederMachine.SyntheticLocationId";
        public const string RandomizeVersionKey = "FeederMachine.Version";

        /// <summary>
        /// Passed to ConfigParameter.SetMember as the length limit for the name and for every IP
        /// address field except the MAC address, which uses 12, and the browser and node version
        /// fields, which use 255 or 32.
        /// </summary>
        public const int MaxMachineNameLength = 64;

        /// <summary>
        /// These short keys name the entries in the JSON map that Write fills and Read consumes.
        /// Both methods must use the same key for a field, and renaming a key stops existing
        /// serialized data from reading back into that field.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyDictionaryApplicationMachines = "DA";
        private const string JsonKeyHostname = "HN";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIpAddress = "IA";
        private const string JsonKeyIpAddressExternal = "IE";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyListRestrictedIpData = "LR";
        private const string JsonKeyMACAddress = "M";
        private const string JsonKeyMachineFlags = "MF";
        private const string JsonKeyMemoryCapacityGB = "MC";
        private const string JsonKeyMonitorTypeBitFlags = "MT";
        private const string JsonKeyName = "N";
        private const string JsonKeyNodeBrowserVersionChrome = "BC";
        private const string JsonKeyNodeBrowserVersionIE = "BI";
        private const string JsonKeyNodeIPAddressDns = "AD";
        private const string JsonKeyNodeIPAddressExternal = "AE";
        private const string JsonKeyNodeIPAddressInternal = "AI";
        private const string JsonKeyNodeIPAddressProxy = "AP";
        private const string JsonKeyNodeLastFeedbackChangeTime = "FD";
        private const string JsonKeyNodeLastTroubleshootTime = "TD";
        private const string JsonKeyNodeVersion = "NV";
        private const string JsonKeyNumberOfCores = "NC";
        private const string JsonKeyPartitionTypeBitFlags = "PT";
        private const string JsonKeyRootDirectoryDriveLetter = "RD";
        private const string JsonKeySyntheticLocationEdition = "SLE";
        private const string JsonKeySyntheticLocationId = "SL";
        private const string JsonKeySyntheticPopulationId = "SP";

        private bool _isActive;
        private char? _rootDirectoryDriveLetter;
        private DateTime _changeDate;
        private DateTime? _nodeLastFeedbackChangeTime;
        private DateTime? _nodeLastTroubleshootTime;
        private int _id;
        private int _memoryCapacityGB;
        private long? _monitorTypeBitFlags;
        private short _numberOfCores;
        private short _partitionTypeBitFlags;
        private short _syntheticPopulationId;
        private short _syntheticLocationId;
        private string _ipAddress;
        private string _ipAddressExternal;
        private string _macAddress;
        private int? _machineFlags;
        private string _name;
        private string _nodeBrowserVersionChrome;
        private string _nodeBrowserVersionIE;
        private string _nodeIPAddressDns;
        private string _nodeIPAddressExternal;
        private string _nodeIPAddressInternal;
        private string _nodeIPAddressProxy;
        private string _nodeVersion;
        private AvailableSyntheticLocationEdition? _syntheticLocationEdition;
        /// <summary>
        /// Keyed by application type id. Values may be null, because the binary Read for version 1
        /// and Randomize for version 1 store keys without entries. The field stays null until the
        /// first entry is added or read.
        /// </summary>
        private Dictionary<short, FeederApplicationMachine> _dictionaryApplicationMachines;
        /// <summary>
        /// Kept in insertion order. Equals compares it position by position, so two machines
        /// holding the same entries in a different order are not equal.
        /// </summary>
        private List<RestrictedIPData> _listRestrictedIpData;

        #endregion

        #region Public Properties

        [DataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        /// <summary>
        /// The cast to byte matches the single count byte in the binary format.
        /// AddApplicationTypeId stops adding at 255 entries, which keeps the count within byte
        /// range for data added through it.
        /// </summary>
        public byte CountApplicationMachines
        {
            get { return (byte) (_dictionaryApplicationMachines != null ? _dictionaryApplicationMachines.Count : 0); }
        }

        /// <summary>
        /// The same byte cast as CountApplicationMachines. AddRestrictedIPData keeps the list at
        /// 255 entries or fewer.
        /// </summary>
        public byte CountRestrictedIPData
        {
            get { return (byte) (_listRestrictedIpData != null ? _listRestrictedIpData.Count : 0); }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it alter this instance.
        /// It returns null while no entry has been added or read.
        /// </summary>
        public IDictionary<short, FeederApplicationMachine> DictionaryApplicationTypeIds
        {
            get { return _dictionaryApplicationMachines; }
        }

        /// <summary>
        /// An empty string counts as "no MAC address", which matters because the MACAddress setter
        /// is called with a ConvertNullToEmpty option.
        /// </summary>
        public bool HasMACAddress
        {
            get { return !string.IsNullOrEmpty(_macAddress); }
        }

        [DataMember]
        public string Hostname { get; set; }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                // Every write goes through ConfigParameter.SetMember with the 64-character limit
                // and the randomize key. Read, the copy constructor and the Randomize resets
                // assign _ipAddress directly and bypass that call.
                ConfigParameter.SetMember(ref _ipAddress, value, MaxMachineNameLength, RandomizeIPAddressKey,
                    ConfigParameter.SetMemberOptions.AssumeNoSpaces);
            }
        }

        /// <summary>
        /// Returns null for an empty address and for the localhost name, compared without regard to
        /// case, so callers get either a usable remote address or null.
        /// </summary>
        public string IPAddressExcludingLocalHost
        {
            get
            {
                string effectiveIPAddress = null;
                if (!string.IsNullOrEmpty(_ipAddress) &&
                    !string.Equals(_ipAddress, FileSystemCompatibility.Localhost, StringComparison.OrdinalIgnoreCase))
                {
                    effectiveIPAddress = _ipAddress;
                }
                return effectiveIPAddress;
            }
        }

        /// <summary>
        /// Uses null-coalescing, so an empty, non-null IP address is returned as is. Compare
        /// RemoteName, which skips empty strings: with _ipAddress "" and _name "node1", this
        /// returns "" while RemoteName falls through to Hostname or "node1".
        /// </summary>
        public string IPAddressOrName
        {
            get { return _ipAddress ?? _name; }
        }

        [DataMember]
        public string IPAddressExternal
        {
            get { return _ipAddressExternal; }
            set
            {
                ConfigParameter.SetMember(ref _ipAddressExternal, value, MaxMachineNameLength,
                    RandomizeIPAddressExternalKey, ConfigParameter.SetMemberOptions.AssumeNoSpaces);
            }
        }

        /// <summary>
        /// With flags 0 this returns true, because zero is treated as "any". The Explicitly variant
        /// below returns false for 0, and the Only variant returns true only when the BGP bit is
        /// the single bit set.
        /// </summary>
        public bool IsEnabledForBgp
        {
            get { return IsEnabledForPartitionType(AvailablePartitionType.BgpNode, _partitionTypeBitFlags); }
        }

        /// <summary>
        /// Passes false for the zero-as-any switch, so a machine with no partition flags at all is
        /// not counted as BGP-enabled here.
        /// </summary>
        public bool IsEnabledForBgpExplicitly
        {
            get
            {
                return IsEnabledForPartitionType(AvailablePartitionType.BgpNode, _partitionTypeBitFlags, false);
            }
        }

        /// <summary>
        /// Exact equality with the single BGP bit. Flags 0, or the BGP bit combined with any other
        /// bit, give false.
        /// </summary>
        public bool IsEnabledForBgpOnly
        {
            get
            {
                return IsEnabledForSpecificPartitionType(AvailablePartitionType.BgpNode, _partitionTypeBitFlags);
            }
        }

        public bool IsEnabledForRealUser
        {
            get { return IsEnabledForPartitionType(AvailablePartitionType.RealUser, _partitionTypeBitFlags); }
        }

        public bool IsEnabledForSynthetic
        {
            get { return IsEnabledForPartitionType(AvailablePartitionType.Synthetic, _partitionTypeBitFlags); }
        }

        public bool IsEnabledForWpt
        {
            get { return IsEnabledForPartitionType(AvailablePartitionType.Wpt, _partitionTypeBitFlags); }
        }

        /// <summary>
        /// The setter stores the caller's list reference without copying. Only the copy constructor
        /// makes per-element copies.
        /// </summary>
        [DataMember]
        public List<RestrictedIPData> ListRestrictedIPData
        {
            get { return _listRestrictedIpData; }
            set { _listRestrictedIpData = value; }
        }

        [DataMember]
        public string MACAddress
        {
            get { return _macAddress; }
            set
            {
                // The limit of 12 matches a MAC address written as six two-digit hex bytes with no
                // separators, which is the form Randomize builds.
                ConfigParameter.SetMember(ref _macAddress, value, 12, RandomizeMACAddressKey,
                    ConfigParameter.SetMemberOptions.TrimSpaces | ConfigParameter.SetMemberOptions.ConvertNullToEmpty |
                    ConfigParameter.SetMemberOptions.AssumeUninitialized);
            }
        }

        [DataMember]
        public int? MachineFlags
        {
            get { return _machineFlags; }
            set { _machineFlags = value; }
        }

        [DataMember]
        public int MemoryCapacityGB
        {
            get { return _memoryCapacityGB; }
            set { _memoryCapacityGB = value; }
        }

        [DataMember]
        public long? MonitorTypeBitFlags
        {
            get { return _monitorTypeBitFlags; }
            set { _monitorTypeBitFlags = value; }
        }


        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // The 64-character limit and lower-casing options apply to every write through
                // this property. The Machine constructor also lower-cases the value before it
                // reaches this setter.
                ConfigParameter.SetMember(ref _name, value, MaxMachineNameLength,
                    RandomizeNameKey, 
                    ConfigParameter.SetMemberOptions.ConvertToLowerInvariant |
                    ConfigParameter.SetMemberOptions.AssumeNoSpaces);
            }
        }

        /// <summary>
        /// Builds the key from the name and MAC address through RestrictedIPData, so it changes
        /// whenever either field changes.
        /// </summary>
        public string NameMACAddressKey
        {
            get { return RestrictedIPData.GetMachineNameMACAddressKey(_name, _macAddress, true); }
        }
        
        [DataMember]
        public string NodeBrowserVersionChrome
        {
            get { return _nodeBrowserVersionChrome; }
            set
            {
                ConfigParameter.SetMember(ref _nodeBrowserVersionChrome, value, 255, RandomizeNodeBrowserVersionChromeKey);
            }
        }

        [DataMember]
        public string NodeBrowserVersionIE
        {
            get { return _nodeBrowserVersionIE; }
            set
            {
                ConfigParameter.SetMember(ref _nodeBrowserVersionIE, value, 32, RandomizeNodeBrowserVersionIEKey);
            }
        }

        [DataMember]
        public string NodeIPAddressDns
        {
            get { return _nodeIPAddressDns; }
            set
            {
                ConfigParameter.SetMember(ref _nodeIPAddressDns, value, MaxMachineNameLength, RandomizeNodeIPAddressDnsKey);
            }
        }

        [DataMember]
        public string NodeIPAddressExternal
        {
            get { return _nodeIPAddressExternal; }
            set
            {
                ConfigParameter.SetMember(ref _nodeIPAddressExternal, value, MaxMachineNameLength,
                    RandomizeNodeIPAddressExternalKey);
            }
        }

        [DataMember]
        public string NodeIPAddressInternal
        {
            get { return _nodeIPAddressInternal; }
            set
            {
                ConfigParameter.SetMember(ref _nodeIPAddressInternal, value, MaxMachineNameLength,
                    RandomizeNodeIPAddressInternalKey);
            }
        }

        [DataMember]
        public string NodeIPAddressProxy
        {
            get { return _nodeIPAddressProxy; }
            set
            {
                ConfigParameter.SetMember(ref _nodeIPAddressProxy, value, MaxMachineNameLength,
                    RandomizeNodeIPAddressProxyKey);
            }
        }

        [DataMember]
        public DateTime? NodeLastFeedbackChangeTime
        {
            get { return _nodeLastFeedbackChangeTime; }
            set { _nodeLastFeedbackChangeTime = value; }
        }

        [DataMember]
        public DateTime? NodeLastTroubleshootTime
        {
            get { return _nodeLastTroubleshootTime; }
            set { _nodeLastTroubleshootTime = value; }
        }

        [DataMember]
        public string NodeVersion
        {
            get { return _nodeVersion; }
            // Uses a literal key string instead of a Randomize constant. The randomization
            // parameter for this field is keyed by RandomizeNodeVersionDigitKey instead.
            set { ConfigParameter.SetMember(ref _nodeVersion, value, 32, "FeederMachine.NodeVersion"); }
        }
        
        [DataMember]
        public short NumberOfCores
        {
            get { return _numberOfCores; }
            set { _numberOfCores = value; }
        }        
        
        [DataMember]
        public short PartitionTypeBitFlags
        {
            get { return _partitionTypeBitFlags; }
            set { _partitionTypeBitFlags = value; }
        }

        /// <summary>
        /// Chooses the first non-empty value among the IP address, the hostname and the name. For
        /// example, _ipAddress null, Hostname "" and _name "node1" give "node1". The name itself is
        /// returned even when it is empty.
        /// </summary>
        public string RemoteName
        {
            get
            {
                return !string.IsNullOrEmpty(_ipAddress) ? _ipAddress :
                            !string.IsNullOrEmpty(Hostname) ? Hostname :
                                _name;
            }
        }

        /// <summary>
        /// Null-coalescing, so only a null external address falls back to RemoteName. An empty
        /// external address is returned as is.
        /// </summary>
        public string RemoteNameExternal
        {
            get { return _ipAddressExternal ?? RemoteName; }
        }

        [DataMember]
        public char? RootDirectoryDriveLetter
        {
            get { return _rootDirectoryDriveLetter; }
            set { _rootDirectoryDriveLetter = value; }
        }

        [DataMember]
        public AvailableSyntheticLocationEdition? SyntheticLocationEdition
        {
            get { return _syntheticLocationEdition; }
            set { _syntheticLocationEdition = value; }
        }

        [DataMember]
        public short SyntheticLocationId
        {
            get { return _syntheticLocationId; }
            set { _syntheticLocationId = value; }
        }

        [DataMember]
        public short SyntheticPopulationId
        {
            get { return _syntheticPopulationId; }
            set { _syntheticPopulationId = value; }
        }

        /// <summary>
        /// Reports the version constant to BaseVersionedData. The binary Read and Write branch on
        /// the Version property, which may hold an older value.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 43; }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Boxes the id. Two Key values are therefore equal by value through object.Equals, but not
        /// by reference.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }

        #endregion Public Properties

        #region Constructors

        public FeederMachine()
        {
        }

        /// <summary>
        /// Maps a database Machine row into this object. data.Name must not be null because
        /// ToLowerInvariant is called on it. Nullable numeric columns fall back to 0 through
        /// GetValueOrDefault, while string columns pass through their property setters.
        /// </summary>
        public FeederMachine(Machine data)
        {
            _id = data.Id;
            // A machine counts as active only when its status id equals the Active member. Any
            // other status makes it inactive.
            _isActive = data.StatusTypeId == (byte) AvailableStatusType.Active;
            MACAddress = data.MACAddress;
            MachineFlags = data.MachineBitFlags;
            Name = data.Name.ToLowerInvariant();
            Hostname = data.Hostname;
            IPAddress = data.IPAddress;
            IPAddressExternal = data.IPAddressExternal;
            // A null partition column becomes 0, which the partition checks read as "any type"
            // unless explicit support is asked for.
            _partitionTypeBitFlags = data.PartitionTypeBitFlags.GetValueOrDefault();
            _syntheticPopulationId = data.SyntheticPopulationId.GetValueOrDefault();
            // Keeps the edition null when the column is null. Casting only after the null check
            // avoids GetValueOrDefault turning a null into the edition with value 0.
            _syntheticLocationEdition = data.SyntheticLocationEditionId == null ? null : 
                (AvailableSyntheticLocationEdition?) data.SyntheticLocationEditionId.GetValueOrDefault();
            _syntheticLocationId = data.SyntheticLocationId.GetValueOrDefault();
            _changeDate = data.ChangeDate;
            _rootDirectoryDriveLetter = data.RootDirectoryDriveLetter;
            _memoryCapacityGB = data.MemoryCapacity;
            _monitorTypeBitFlags = data.MonitorTypeBitFlags;
            // A stored zero for the monitor type flags is turned into null, so the object holds a
            // single form for "no restriction". GetMonitorContent shows that form as "0x0 (ALL)",
            // and the JSON and binary writers write it as null.
            if (_monitorTypeBitFlags != null && _monitorTypeBitFlags.Value == 0)
            {
                _monitorTypeBitFlags = null;
            }
            NodeBrowserVersionChrome = data.NodeBrowserVersionChrome;
            NodeBrowserVersionIE = data.NodeBrowserVersionIE;
            NodeIPAddressDns = data.NodeIPAddressDns;
            NodeIPAddressExternal = data.NodeIPAddressExternal;
            NodeIPAddressInternal = data.NodeIPAddressInternal;
            NodeIPAddressProxy = data.NodeIPAddressProxy;
            NodeLastFeedbackChangeTime = data.NodeLastFeedbackChangeTime;
            NodeLastTroubleshootTime = data.NodeLastTroubleshootTime;
            NodeVersion = data.NodeVersion;
            _numberOfCores = (short) data.NumberOfCores;
        }

        /// <summary>
        /// Deep copy. Each application entry and each restricted IP entry is rebuilt through its
        /// own copy constructor, so changing the copy's collections or their items leaves the
        /// source untouched. Empty source collections leave this instance's fields null instead of
        /// creating empty ones.
        /// </summary>
        public FeederMachine(FeederMachine copyFrom)
            : base(copyFrom)
        {
            _changeDate = copyFrom._changeDate;
            int count = copyFrom._dictionaryApplicationMachines != null ? copyFrom._dictionaryApplicationMachines.Count : 0;
            if (0 < count)
            {
                // The capacity is sized at 1 + 2 * count. For example, 3 source entries give an
                // initial capacity of 7.
                _dictionaryApplicationMachines = new Dictionary<short, FeederApplicationMachine>(1 + 2 * count);
                foreach (KeyValuePair<short, FeederApplicationMachine> kvp in copyFrom._dictionaryApplicationMachines)
                {
                    _dictionaryApplicationMachines[kvp.Key] = new FeederApplicationMachine(kvp.Value);
                }
            }
            _id = copyFrom._id;
            Hostname = copyFrom.Hostname;
            _ipAddress = copyFrom._ipAddress;
            _ipAddressExternal = copyFrom._ipAddressExternal;
            _isActive = copyFrom._isActive;
            // Reuses the count variable for the restricted IP list. The list is copied by index so
            // the copy keeps the source order, which Equals depends on.
            count = copyFrom._listRestrictedIpData != null ? copyFrom._listRestrictedIpData.Count : 0;
            if (0 < count)
            {
                _listRestrictedIpData = new List<RestrictedIPData>(count);
                for (int i = 0; i < count; ++i)
                {
                    _listRestrictedIpData.Add(new RestrictedIPData(copyFrom._listRestrictedIpData[i]));
                }
            }
            _macAddress = copyFrom._macAddress;
            _machineFlags = copyFrom._machineFlags;
            _memoryCapacityGB = copyFrom._memoryCapacityGB;
            _monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
            _name = copyFrom._name;
            _nodeBrowserVersionChrome = copyFrom._nodeBrowserVersionChrome;
            _nodeBrowserVersionIE = copyFrom._nodeBrowserVersionIE;
            _nodeIPAddressDns = copyFrom._nodeIPAddressDns;
            _nodeIPAddressExternal = copyFrom._nodeIPAddressExternal;
            _nodeIPAddressInternal = copyFrom._nodeIPAddressInternal;
            _nodeIPAddressProxy = copyFrom._nodeIPAddressProxy;
            _nodeLastFeedbackChangeTime = copyFrom._nodeLastFeedbackChangeTime;
            _nodeLastTroubleshootTime = copyFrom._nodeLastTroubleshootTime;
            _nodeVersion = copyFrom._nodeVersion;
            _numberOfCores = copyFrom._numberOfCores;
            _partitionTypeBitFlags = copyFrom._partitionTypeBitFlags;
            _rootDirectoryDriveLetter = copyFrom._rootDirectoryDriveLetter;
            _syntheticLocationEdition = copyFrom._syntheticLocationEdition;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _syntheticPopulationId = copyFrom._syntheticPopulationId;
        }

        /// <summary>
        /// Thin wrapper that passes this class's current version and version key to
        /// RandomizeUtility, so callers can request parameters for a given version of this type.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
        }

        /// <summary>
        /// Tests one bit. For an enum member with value 2, the mask is 1 &lt;&lt; 2 = 4, so flags 5
        /// (binary 101) give 5 &amp; 4 = 4 &gt; 0, which is true, and flags 3 (binary 011) give 0,
        /// which is false. Flags 0 skip the bit test and return the switch value.
        /// </summary>
        public static bool IsEnabledForPartitionType(AvailablePartitionType partitionType, short partitionTypeBitFlags,
            bool treatPartitionTypeBitFlagsZeroAsAny = true)
        {
            // NULL can be interpreted as AvailablePartitionFlags.None, BGP only, or any.
            // Old convention interpreted as AvailablePartitionFlags.None which became BGP only.
            // Although that's incorrect since it could also result in Synthetic being disabled due to old setting.
            // Current convention should be to treat it as AvailablePartitionFlags.Any.
            return 0 == partitionTypeBitFlags
                ? treatPartitionTypeBitFlagsZeroAsAny
                : 0 < (partitionTypeBitFlags & (1 << (byte) partitionType));
        }

        /// <summary>
        /// Only a value equal to the single bit qualifies. For a member with value 2, flags 4 give
        /// true, while flags 5 and flags 0 give false.
        /// </summary>
        public static bool IsEnabledForSpecificPartitionType(AvailablePartitionType partitionType, short partitionTypeBitFlags)
        {
            // Returns true if partition type exists in flags but no other types exist.
            // Ignores the special case of 0 bit flag value being interpreted as AvailablePartitionFlags.Any.
            return partitionTypeBitFlags == (1 << (byte) partitionType);
        }

        /// <summary>
        /// The machine's own flags are checked first with zero treated as any. If that fails, the
        /// application entry's flags are checked with zero not counted, so only an explicit bit on
        /// the application can enable it. For example, machine flags 1 and a member with value 2:
        /// the machine check gives false, application flags null (read as 0) give false, and
        /// application flags 4 give true.
        /// </summary>
        public bool IsEnabledForPartitionType(AvailablePartitionType partitionType, ApplicationMachine appMachine)
        {
            return // First, check that machine supports the partition type.
                IsEnabledForPartitionType(partitionType, _partitionTypeBitFlags)
                   || // At this point, machine support is not affirmed. Thus if the application asks for explicit
                      // support, return the partition type bit flags for the application.
                   IsEnabledForPartitionType(partitionType, appMachine.PartitionTypeBitFlags.GetValueOrDefault(), false);
        }

        /// <summary>
        /// Returns true, and with doUpdateIfNotEqual writes newData into the caller's field, when
        /// the values differ. An empty or null newData never counts as different unless
        /// allowNewDataEmpty is set, so a missing report does not erase a stored value. The
        /// comparison ignores case, so "ABC" against a stored "abc" is not different and the stored
        /// casing is kept.
        /// </summary>
        public static bool AreStringsDifferentAndNotEmpty(string newData, ref string oldData,
            bool doUpdateIfNotEqual, bool allowNewDataEmpty = false)
        {
            bool isDifferent = 
                (allowNewDataEmpty || !string.IsNullOrEmpty(newData)) &&
                !string.Equals(newData, oldData, StringComparison.OrdinalIgnoreCase);
            if (isDifferent && doUpdateIfNotEqual)
            {
                oldData = newData;
            }
            return isDifferent;
        }

        /// <summary>
        /// Zero means "nothing reported", so newData 0 never counts as different and never
        /// overwrites. For example, newData 8 with oldData 4 returns true and, when updating, sets
        /// oldData to 8.
        /// </summary>
        public static bool AreNumbersDifferentAndNotZero(short newData, ref short oldData, bool doUpdateIfNotEqual)
        {
            bool isDifferent = 
                0 != newData && 
                newData != oldData;
            if (isDifferent && doUpdateIfNotEqual)
            {
                oldData = newData;
            }
            return isDifferent;
        }

        /// <summary>
        /// A null newData is first replaced by Free, so a stored null compared with a reported null
        /// counts as different. With updating on, the stored value then becomes Free, and later
        /// calls with null find no difference.
        /// </summary>
        public static bool IsSyntheticLocationEditionDifferent(AvailableSyntheticLocationEdition? newData,
            ref AvailableSyntheticLocationEdition? oldData, bool doUpdateIfNotEqual)
        {
            if (newData == null)
            {
                newData = AvailableSyntheticLocationEdition.Free;
            }
            bool isDifferent = newData != oldData;
            if (isDifferent && doUpdateIfNotEqual)
            {
                oldData = newData;
            }
            return isDifferent;
        }

        /// <summary>
        /// The int overload with the same rule as the short one. Equals uses it for the memory
        /// capacity in gigabytes.
        /// </summary>
        public static bool AreNumbersDifferentAndNotZero(int newData, ref int oldData, bool doUpdateIfNotEqual)
        {
            bool isDifferent =
                0 != newData &&
                newData != oldData;
            if (isDifferent && doUpdateIfNotEqual)
            {
                oldData = newData;
            }
            return isDifferent;
        }

        #endregion Constructors

        #region Validation Methods

        /// <summary>
        /// The id must be positive. Inactive machines need nothing else, while active ones also
        /// need a non-empty name and a change date other than DateTime.MinValue, the default for a
        /// date that was never set.
        /// </summary>
        public bool IsDataValid()
        {
            return 0 < _id &&
                   (!_isActive || 
                    (!string.IsNullOrEmpty(_name) &&
                     !_changeDate.Equals(DateTime.MinValue)));
        }

        #endregion

        #region Conversion Methods

        /// <summary>
        /// Returns a deep copy through the copy constructor, including the application entries and
        /// the restricted IP entries.
        /// </summary>
        public virtual object Clone()
        {
            return new FeederMachine(this);
        }

        #region Serialization Methods

        /// <summary>
        /// Writes every field under its short key through a fluent builder. The dictionary goes
        /// through AddEntryAsList. The drive letter is written as its ushort character code and the
        /// edition as its byte value, with null kept as null, and Read converts both back.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntryAsList(JsonKeyDictionaryApplicationMachines, _dictionaryApplicationMachines)
                .AddEntry(JsonKeyHostname, Hostname)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIpAddress, _ipAddress)
                .AddEntry(JsonKeyIpAddressExternal, _ipAddressExternal)
                .AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyListRestrictedIpData, _listRestrictedIpData)
                .AddEntry(JsonKeyMACAddress, _macAddress)
                .AddEntry(JsonKeyMachineFlags, _machineFlags)
                .AddEntry(JsonKeyMemoryCapacityGB, _memoryCapacityGB)
                .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
                .AddEntry(JsonKeyName, _name)
                .AddEntry(JsonKeyNodeBrowserVersionChrome, _nodeBrowserVersionChrome)
                .AddEntry(JsonKeyNodeBrowserVersionIE, _nodeBrowserVersionIE)
                .AddEntry(JsonKeyNodeIPAddressDns, _nodeIPAddressDns)
                .AddEntry(JsonKeyNodeIPAddressExternal, _nodeIPAddressExternal)
                .AddEntry(JsonKeyNodeIPAddressInternal, _nodeIPAddressInternal)
                .AddEntry(JsonKeyNodeIPAddressProxy, _nodeIPAddressProxy)
                .AddEntry(JsonKeyNodeLastFeedbackChangeTime, _nodeLastFeedbackChangeTime)
                .AddEntry(JsonKeyNodeLastTroubleshootTime, _nodeLastTroubleshootTime)
                .AddEntry(JsonKeyNodeVersion, _nodeVersion)
                .AddEntry(JsonKeyNumberOfCores, _numberOfCores)
                .AddEntry(JsonKeyPartitionTypeBitFlags, _partitionTypeBitFlags)
                .AddEntry(JsonKeyRootDirectoryDriveLetter, 
                    _rootDirectoryDriveLetter != null ? (ushort?)_rootDirectoryDriveLetter.GetValueOrDefault() : null)
                .AddEntry(JsonKeySyntheticLocationEdition, 
                    _syntheticLocationEdition != null ? (byte?)_syntheticLocationEdition.GetValueOrDefault() : null)
                .AddEntry(JsonKeySyntheticLocationId, _syntheticLocationId)
                .AddEntry(JsonKeySyntheticPopulationId, _syntheticPopulationId)
                ;
        }

        /// <summary>
        /// Fills every field from the key map, assigning private fields directly instead of going
        /// through the property setters. The drive letter and the edition are read as nullable
        /// ushort and byte values and cast back only when present.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer json = new JsonDeserializer(reader);
            _changeDate = json.GetDateTime(JsonKeyChangeDate);
            // The dictionary and list readers write straight into the fields through out
            // parameters, replacing whatever collection the instance held before.
            json.GetDictionaryWithObjects(JsonKeyDictionaryApplicationMachines, out _dictionaryApplicationMachines, true);
            _id = json.GetInt(JsonKeyId);
            Hostname = json.GetString(JsonKeyHostname);
            _ipAddress = json.GetString(JsonKeyIpAddress);
            _ipAddressExternal = json.GetString(JsonKeyIpAddressExternal);
            _isActive = json.GetBool(JsonKeyIsActive);
            json.GetListWithObjects(JsonKeyListRestrictedIpData, out _listRestrictedIpData, null, null, true);
            _macAddress = json.GetString(JsonKeyMACAddress);
            _machineFlags = json.GetIntNullable(JsonKeyMachineFlags);
            _memoryCapacityGB = json.GetInt(JsonKeyMemoryCapacityGB);
            _monitorTypeBitFlags = json.GetLongNullable(JsonKeyMonitorTypeBitFlags);
            _name = json.GetString(JsonKeyName);
            _nodeBrowserVersionChrome = json.GetString(JsonKeyNodeBrowserVersionChrome);
            _nodeBrowserVersionIE = json.GetString(JsonKeyNodeBrowserVersionIE);
            _nodeIPAddressDns = json.GetString(JsonKeyNodeIPAddressDns);
            _nodeIPAddressExternal = json.GetString(JsonKeyNodeIPAddressExternal);
            _nodeIPAddressInternal = json.GetString(JsonKeyNodeIPAddressInternal);
            _nodeIPAddressProxy = json.GetString(JsonKeyNodeIPAddressProxy);
            _nodeLastFeedbackChangeTime = json.GetDateTimeNullable(JsonKeyNodeLastFeedbackChangeTime);
            _nodeLastTroubleshootTime = json.GetDateTimeNullable(JsonKeyNodeLastTroubleshootTime);
            _nodeVersion = json.GetString(JsonKeyNodeVersion);
            _numberOfCores = json.GetShort(JsonKeyNumberOfCores);
            _partitionTypeBitFlags = json.GetShort(JsonKeyPartitionTypeBitFlags);
            // The nullable lookup runs twice: once to test for null and once to take the value.
            // The char cast happens only when an entry is present, so an absent key leaves the
            // drive letter null.
            _rootDirectoryDriveLetter =
                (ushort?) json.GetUShortNullable(JsonKeyRootDirectoryDriveLetter) != null
                    ? (char?) json.GetUShortNullable(JsonKeyRootDirectoryDriveLetter).GetValueOrDefault()
                    : null;
            _syntheticLocationEdition =
                (byte?) json.GetByteNullable(JsonKeySyntheticLocationEdition) != null
                    ? (AvailableSyntheticLocationEdition?) json.GetByteNullable(JsonKeySyntheticLocationEdition).GetValueOrDefault()
                    : null;
            _syntheticLocationId = json.GetShort(JsonKeySyntheticLocationId);
            _syntheticPopulationId = json.GetShort(JsonKeySyntheticPopulationId);
        }

        /// <summary>
        /// Orders machines by id alone. other must not be null because its field is read directly.
        /// </summary>
        public int CompareTo(FeederMachine other)
        {
            return _id.CompareTo(other._id);
        }

        /// <summary>
        /// The base class writes its header first, and Version is read after that call. From
        /// version 9 on, the whole body is written as BSON and the method returns, so the nested
        /// layout below only describes versions 1 to 8.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            byte version = Version;
            if (8 < version)
            {
                JsonObject.WriteBson(this, writer, true, 4);
                return;
            }
            // The field order here must match Read exactly. Each newer version only appends fields
            // inside the next nested check, so an older reader still finds its fields at the same
            // positions.
            writer.Write(_id);
            writer.WriteVarString1(_name);
            writer.WriteVarString1(_ipAddress);
            writer.Write(_syntheticLocationId);
            writer.Write(_syntheticPopulationId);
            writer.WriteDateTime(_changeDate);
            // The count byte is written even when it is 0, and Read always reads it.
            byte count = CountApplicationMachines;
            writer.Write(count);
            if (0 < count)
            {
                foreach (KeyValuePair<short, FeederApplicationMachine> kvp in _dictionaryApplicationMachines)
                {
                    writer.Write(kvp.Key);
                    // Version 1 streams hold only the application type ids, and the entry objects
                    // are written from version 2 on.
                    if (1 < version)
                    {
                        writer.WriteObject(kvp.Value);
                    }
                }
            }
            // Each nested level adds one group: the restricted IP list from version 3, the
            // partition flags from 4, the drive letter as a nullable ushort from 5, the monitor
            // flags from 6, the external IP from 7 and the active flag from 8.
            if (2 < version)
            {
                writer.WriteCollection1<RestrictedIPData>(_listRestrictedIpData);
                if (3 < version)
                {
                    writer.Write(_partitionTypeBitFlags);
                    if (4 < version)
                    {
                        writer.WriteNullable(_rootDirectoryDriveLetter == null ? 
                            (ushort?)null : (ushort?)_rootDirectoryDriveLetter.GetValueOrDefault());
                        if (5 < version)
                        {
                            writer.WriteNullable(_monitorTypeBitFlags);
                            if (6 < version)
                            {
                                writer.WriteVarString1(_ipAddressExternal);
                                if (7 < version)
                                {
                                    writer.Write(_isActive);
                                }
                            }
                        }
                    }
                }
            }
            // Closes the record for versions up to 8. The BSON branch above returns before
            // reaching this line.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Mirrors the binary Write. The base header is read first so that Version holds the
        /// stream's version before any branching. From version 9 on, BSON fills the object and the
        /// method returns.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            byte version = Version;
            if (8 < version)
            {
                JsonObject.ReadBson(this, reader, true);
                return;
            }
            // The id and name come first, followed by a reset of every field that an older version
            // may not contain. Without the reset, values from a reused instance would survive into
            // fields the stream does not supply.
            _id = reader.ReadInt32();
            reader.ReadVarString1(ref _name);
            // Streams older than version 8 carry no active flag, so they read back as active.
            _isActive = true;
            _ipAddress = null;
            _ipAddressExternal = null;
            _syntheticLocationId = 0;
            _listRestrictedIpData = null;
            _macAddress = null;
            _machineFlags = null;
            _memoryCapacityGB = 0;
            _monitorTypeBitFlags = null;
            _nodeBrowserVersionChrome = null;
            _nodeBrowserVersionIE = null;
            _nodeIPAddressDns = null;
            _nodeIPAddressExternal = null;
            _nodeIPAddressInternal = null;
            _nodeIPAddressProxy = null;
            _nodeLastFeedbackChangeTime = null;
            _nodeLastTroubleshootTime = null;
            _nodeVersion = null;
            _numberOfCores = 0;
            _partitionTypeBitFlags = 0;
            _rootDirectoryDriveLetter = null;
            reader.ReadVarString1(ref _ipAddress);
            _syntheticLocationId = reader.ReadInt16();
            _syntheticPopulationId = reader.ReadInt16();
            reader.ReadDateTime(ref _changeDate);
            // The existing dictionary is cleared and reused instead of replaced. A new one is
            // created with capacity 1 + count only when needed, so a stream with count 0 leaves an
            // empty dictionary or null.
            if (_dictionaryApplicationMachines != null)
            {
                _dictionaryApplicationMachines.Clear();
            }
            byte count = reader.ReadByte();
            if (0 < count)
            {
                if (_dictionaryApplicationMachines == null)
                {
                    _dictionaryApplicationMachines = new Dictionary<short, FeederApplicationMachine>(1 + count);
                }
                for (byte i = 0; i < count; ++i)
                {
                    var key = reader.ReadInt16();
                    FeederApplicationMachine value = null;
                    // For version 1 the value stays null, so the dictionary holds the application
                    // type ids with null entries.
                    if (1 < version)
                    {
                        reader.ReadObject(ref value);
                    }
                    _dictionaryApplicationMachines[key] = value; 
                }
            }
            // The same nesting as Write, in the same order. The drive letter field was already
            // reset to null, which is why it is assigned only when the stream holds a value.
            if (2 < version)
            {
                reader.ReadList1(ref _listRestrictedIpData);
                if (3 < version)
                {
                    _partitionTypeBitFlags = reader.ReadInt16();
                    if (4 < version)
                    {
                        ushort? value;
                        reader.ReadNullable(out value);
                        if (value != null)
                        {
                            _rootDirectoryDriveLetter = (char) value.Value;
                        }
                        if (5 < version)
                        {
                            reader.ReadNullable(out _monitorTypeBitFlags);
                            if (6 < version)
                            {
                                reader.ReadVarString1(ref _ipAddressExternal);
                                if (7 < version)
                                {
                                    _isActive = reader.ReadBoolean();
                                }
                            }
                        }
                    }
                }
            }
            // Consumes the end-of-record marker that Write adds for versions up to 8.
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Builds an HTML key/value table for a monitoring page. Optional fields get a row only
        /// when set, the synthetic location and population ids become links to their job monitors
        /// when positive, and zero or null flag values are shown as "0x0 (ALL)", matching the
        /// zero-as-any rule.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            html.TableKeyValueRecord("Version", Version);
            html.TableKeyValueRecord("ID", _id);
            html.TableKeyValueRecord("Name", _name);
            if (!string.IsNullOrEmpty(_macAddress))
            {
                html.TableKeyValueRecord("MAC-Address", _macAddress);
            }
            if (_machineFlags != null)
            {
                html.TableKeyValueRecord("Machine-Flags",
                    EnumerationUtility.GetBitFlagsString<AvailableMachineFlags>((long) _machineFlags.Value, true, true));
            }
            html.TableKeyValueRecord("Is-Active", _isActive);
            html.TableKeyValueRecord("IP-Address", _ipAddress);
            if (!string.IsNullOrEmpty(_ipAddressExternal))
            {
                html.TableKeyValueRecord("IP-Address-External", _ipAddressExternal);
            }
            if (!string.IsNullOrEmpty(Hostname))
            {
                html.TableKeyValueRecord("Hostname", Hostname);
            }
            if (_syntheticLocationEdition != null)
            {
                html.TableKeyValueRecord("Synthetic-Location-Edition", _syntheticLocationEdition);
            }
            // A zero id has no job to link to, so a non-breaking space keeps the table cell from
            // collapsing.
            html.TableKeyValueRecord("Synthetic-Location-ID", 
                0 < _syntheticLocationId ? 
                MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId) : "&nbsp;");
            html.TableKeyValueRecord("Synthetic-Population-ID", 
                0 < _syntheticPopulationId ? 
                MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticPopulationJob.Instance, _syntheticPopulationId) : "&nbsp;");
            // Zero partition flags are labelled ALL because IsEnabledForPartitionType treats 0 as
            // any type by default.
            html.TableKeyValueRecord("Partition-Type-Bit-Flags", 
                0 < _partitionTypeBitFlags ? 
                EnumerationUtility.GetBitFlagsString<AvailablePartitionType>((long) _partitionTypeBitFlags, true) : 
                "0x0 (ALL)");
            html.TableKeyValueRecord("Monitor-Type-Bit-Flags",
                _monitorTypeBitFlags != null ?
                EnumerationUtility.GetBitFlagsString<AvailableMonitorTypeFlags>(_monitorTypeBitFlags.Value, false, true) :
                "0x0 (ALL)");
            html.TableKeyValueRecord("Root-Directory-Drive-Letter", 
                _rootDirectoryDriveLetter != null ? 
                _rootDirectoryDriveLetter.Value.ToString(CultureInfo.InvariantCulture) : 
                "&nbsp;");
            html.TableKeyValueRecord("Change-Date (UTC)",
                DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.ISO8601TruncatedMillisecond));
            // The application entries are shown as a nested table inside one outer row. The table
            // opens before the first entry and closes after the last.
            int count = CountApplicationMachines;
            if (0 < count)
            {
                html.Tr().Td(string.Format(CultureInfo.InvariantCulture, "Application-Types ({0})", count)).Td();
                int i = 0;
                FeederApplicationMachine appMachine = null;
                foreach (KeyValuePair<short, FeederApplicationMachine> kvp in _dictionaryApplicationMachines)
                {
                    appMachine = kvp.Value;
                    // The header row is written only on the first pass, when i is 0.
                    if (i == 0)
                    {
                        html.Table().Tr().Th("Application-Type").Th("Details").TrEnd();
                    }
                    // The short key is cast to byte and then to the application type enum, so the
                    // cell shows the enum member instead of the number.
                    html.Tr().Td((AvailableApplicationType) (byte) kvp.Key).Td();
                    if (appMachine != null)
                    {
                        html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, appMachine));
                    }
                    else
                    {
                        html.Space();
                    }
                    html.TdEnd().TrEnd();
                    // The post-increment compares before counting up. With 3 entries, i is 0, 1
                    // and 2 at the checks, and the table closes when 2 == 2.
                    if (count - 1 == i++)
                    {
                        html.TableEnd();
                    }
                }
                html.TdEnd().TrEnd();
            }

            // The restricted IP list is rendered as a whole in a single row by the monitor helper.
            count = CountRestrictedIPData;
            if (0 < count)
            {
                html.TableKeyValueRecord(
                    string.Format(CultureInfo.InvariantCulture, "Restricted-IP-Data ({0})", count),
                    MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listRestrictedIpData));
            }

            if (0 < _memoryCapacityGB)
            {
                html.TableKeyValueRecord("Memory-Capacity [GB]", _memoryCapacityGB);
            }

            if (0 < _numberOfCores)
            {
                html.TableKeyValueRecord("Number-of-Cores", _numberOfCores);
            }

            if (!string.IsNullOrEmpty(_nodeVersion))
            {
                html.TableKeyValueRecord("Node-Version", _nodeVersion);
            }

            if (!string.IsNullOrEmpty(_nodeBrowserVersionChrome))
            {
                html.TableKeyValueRecord("Node-Browser-Version-Chrome", _nodeBrowserVersionChrome);
            }

            if (!string.IsNullOrEmpty(_nodeBrowserVersionIE))
            {
                html.TableKeyValueRecord("Node-Browser-Version-IE", _nodeBrowserVersionIE);
            }

            if (!string.IsNullOrEmpty(_nodeIPAddressDns))
            {
                html.TableKeyValueRecord("Node-IP-Address-DNS", _nodeIPAddressDns);
            }

            if (!string.IsNullOrEmpty(_nodeIPAddressExternal))
            {
                html.TableKeyValueRecord("Node-IP-Address-External", _nodeIPAddressExternal);
            }

            if (!string.IsNullOrEmpty(_nodeIPAddressInternal))
            {
                html.TableKeyValueRecord("Node-IP-Address-Internal", _nodeIPAddressInternal);
            }

            if (!string.IsNullOrEmpty(_nodeIPAddressProxy))
            {
                html.TableKeyValueRecord("Node-IP-Address-Proxy", _nodeIPAddressProxy);
            }

            if (_nodeLastFeedbackChangeTime != null)
            {
                html.TableKeyValueRecord("Node-Last-Feedback-Change-Time (UTC)",
                    DateTimeUtility.GetString(_nodeLastFeedbackChangeTime.Value, DateTimeUtility.Format.ISO8601TruncatedMillisecond));
            }

            if (_nodeLastTroubleshootTime != null)
            {
                html.TableKeyValueRecord("Node-Last-Troubleshoot-Time (UTC)",
                    DateTimeUtility.GetString(_nodeLastTroubleshootTime.Value, DateTimeUtility.Format.ISO8601TruncatedMillisecond));
            }
            return html.ToString();
        }

        #endregion Serialization Methods

        #region IEquatable Methods

        /// <summary>
        /// Compares the base data, every scalar field, both collection counts, then each
        /// application entry by key and each restricted IP entry by position. other must not be
        /// null. String fields use the default ordinal comparison, so names that differ only in
        /// case are not equal here, unlike in AreStringsDifferentAndNotEmpty.
        /// </summary>
        public bool Equals(FeederMachine other)
        {
            bool isEqual =
                base.Equals(other)
                && _id.Equals(other._id)
                && _isActive.Equals(other._isActive)
                && string.Equals(_name, other._name)
                && string.Equals(Hostname, other.Hostname)
                && string.Equals(_ipAddress, other._ipAddress)
                && string.Equals(_ipAddressExternal, other._ipAddressExternal)
                && string.Equals(_macAddress, other._macAddress)
                && ObjectUtility.Equals(_machineFlags, other._machineFlags)
                && _memoryCapacityGB.Equals(other._memoryCapacityGB)
                && string.Equals(_nodeBrowserVersionChrome, other._nodeBrowserVersionChrome)
                && string.Equals(_nodeBrowserVersionIE, other._nodeBrowserVersionIE)
                && string.Equals(_nodeIPAddressDns, other._nodeIPAddressDns)
                && string.Equals(_nodeIPAddressExternal, other._nodeIPAddressExternal)
                && string.Equals(_nodeIPAddressInternal, other._nodeIPAddressInternal)
                && string.Equals(_nodeIPAddressProxy, other._nodeIPAddressProxy)
                && string.Equals(_nodeVersion, other._nodeVersion)
                && _numberOfCores.Equals(other._numberOfCores)
                && ObjectUtility.Equals(_nodeLastFeedbackChangeTime, other._nodeLastFeedbackChangeTime)
                && ObjectUtility.Equals(_nodeLastTroubleshootTime, other._nodeLastTroubleshootTime)
                && _partitionTypeBitFlags.Equals(other._partitionTypeBitFlags)
                && _syntheticLocationEdition.Equals(other._syntheticLocationEdition)
                && _syntheticLocationId.Equals(other._syntheticLocationId)
                && _syntheticPopulationId.Equals(other._syntheticPopulationId)
                && _changeDate.Equals(other._changeDate)
                && CountApplicationMachines.Equals(other.CountApplicationMachines)
                && CountRestrictedIPData.Equals(other.CountRestrictedIPData)
                && ObjectUtility.Equals(_rootDirectoryDriveLetter, other._rootDirectoryDriveLetter)
                && ObjectUtility.Equals(_monitorTypeBitFlags, other._monitorTypeBitFlags)
                ;
            // This runs only when the counts already match, which means other's dictionary is
            // non-null here. The loop stops at the first key that fails.
            if (isEqual && 0 < CountApplicationMachines)
            {
                foreach (KeyValuePair<short, FeederApplicationMachine> kvp in _dictionaryApplicationMachines)
                {
                    FeederApplicationMachine otherValue = null;
                    isEqual = other._dictionaryApplicationMachines.TryGetValue(kvp.Key, out otherValue) &&
                        kvp.Value == null && otherValue == null || kvp.Value != null && otherValue != null && kvp.Value.Equals(otherValue);
                    if (!isEqual) break;
                }
            }
            // Positional comparison: equal counts are already established, so indexing other's
            // list up to this count stays in range.
            if (isEqual && 0 < CountRestrictedIPData)
            {
                for (int i = CountRestrictedIPData, j = 0; j < i; ++j)
                {
                    isEqual = _listRestrictedIpData[j].Equals(other._listRestrictedIpData[j]);
                    if (!isEqual) break;
                }
            }

            return isEqual;
        }

        #endregion IEquatable Methods

        #endregion Conversion Methods

        #region Randomizer

        /// <summary>
        /// Each choice is a comma-separated list of application type ids. Randomize splits it and
        /// adds one entry per id that parses as a short.
        /// </summary>
        public static readonly RandomizeParameter RandomizeApplicationTypeIds =
            new RandomizeParameter(RandomizeApplicationTypeIdsKey,
                new[] { "1", "1,2", "1,2,3", "2", "2,3", "3" });

        private static readonly RandomizeParameter RandomizeChangeDate =
            new RandomizeParameter(RandomizeChangeDateKey, 1, 100);

        /// <summary>
        /// The value list repeats 0 three times beside 1, 2 and 3, and Randomize passes the picked
        /// value as the list size.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountRestrictedIPData =
            new RandomizeParameter(RandomizeCountRestrictedIPDataKey,
                new long[] { 0, 0, 0, 1, 2, 3 });

        private static readonly RandomizeParameter RandomizeHasHostname =
            new BooleanRandomizeParameter(RandomizeHasHostnameKey);

        private static readonly RandomizeParameter RandomizeHasMACAddress =
            new BooleanRandomizeParameter(RandomizeHasMACAddressKey);

        private static readonly RandomizeParameter RandomizeHasMachineFlags =
            new BooleanRandomizeParameter(RandomizeHasMachineFlagsKey, 0);

        private static readonly RandomizeParameter RandomizeHasNodeFeedback =
            new BooleanRandomizeParameter(RandomizeHasNodeFeedbackKey);

        private static readonly RandomizeParameter RandomizeHasRootDirectoryDriveLetter =
            new BooleanRandomizeParameter(RandomizeHasRootDirectoryDriveLetterKey);

        private static readonly RandomizeParameter RandomizeHasSyntheticLocationId =
            new BooleanRandomizeParameter(RandomizeHasSyntheticLocationIdKey);

        private static readonly RandomizeParameter RandomizeHasSyntheticPopulationId =
            new BooleanRandomizeParameter(RandomizeHasSyntheticPopulationIdKey);

        private static readonly RandomizeParameter RandomizeHostname =
            new EnglishStringRandomizeParameter(RandomizeHostnameKey, 10, 20);

        private static readonly RandomizeParameter RandomizeId =
            new RandomizeParameter(RandomizeIdKey, 1, 100);

        private static readonly RandomizeParameter RandomizeIPAddress =
            new RandomizeParameter(RandomizeIPAddressKey, new[] { "127.0.0.1", "192.168.1.11", "66.55.44.33", "99.88.77.66", "123.45.67.89" });

        private static readonly RandomizeParameter RandomizeIPAddressExternal =
            new RandomizeParameter(RandomizeIPAddressExternalKey, new string[] { null, null, null, "123.45.67.8", "98.76.54.32" });

        /// <summary>
        /// Nine 1 values and one 0 value. Randomize reads this parameter through RandomBoolean once
        /// version 8 or later is chosen.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsActive =
            new RandomizeParameter(RandomizeIsActiveKey, new long[] {  1, 1, 1, 1, 1, 1, 1, 1, 1, 0 });

        private static readonly RandomizeParameter RandomizeMACAddress =
            new RandomizeParameter(RandomizeMACAddressKey, 0, 255);

        private static readonly RandomizeParameter RandomizeMachineFlags =
            new RandomizeParameter(RandomizeMachineFlagsKey, new long[] { 0 });

        private static readonly RandomizeParameter RandomizeMemoryCapacityGB =
            new RandomizeParameter(RandomizeMemoryCapacityGBKey, new long [] { 0, 1, 2, 4, 8, 16, 32, 64 });

        private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags =
            new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, new long[] { 0, 0, 0, 0, 0, 262157, 2147483647 });

        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.MonoCase, 16, 32);

        private static readonly RandomizeParameter RandomizeNodeBrowserVersionChrome =
            new RandomizeParameter(RandomizeNodeBrowserVersionChromeKey, new [] { "40.1.2.3", "41.2.3.4", "42.3.4.5", "43.9.8.7", "44.10.11.12" });

        private static readonly RandomizeParameter RandomizeNodeBrowserVersionIE =
            new RandomizeParameter(RandomizeNodeBrowserVersionIEKey, new [] { "1.2.3.4", "2.3.4.5", "3.4.5.6", "9.8.7.6", "10.11.12.13" });

        private static readonly RandomizeParameter RandomizeNodeIPAddressDns =
            new RandomizeParameter(RandomizeNodeIPAddressDnsKey, 0, 4294967295);

        private static readonly RandomizeParameter RandomizeNodeIPAddressExternal =
            new RandomizeParameter(RandomizeNodeIPAddressExternalKey, 0, 4294967295);

        private static readonly RandomizeParameter RandomizeNodeIPAddressInternal =
            new RandomizeParameter(RandomizeNodeIPAddressInternalKey, 0, 4294967295);

        private static readonly RandomizeParameter RandomizeNodeIPAddressProxy =
            new RandomizeParameter(RandomizeNodeIPAddressProxyKey, 0, 4294967295);

        private static readonly RandomizeParameter RandomizeNodeLastFeedbackChangeTime =
            new RandomizeParameter(RandomizeNodeLastFeedbackChangeTimeKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeNodeLastTroubleshootTime =
            new RandomizeParameter(RandomizeNodeLastTroubleshootTimeKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeNodeVersionDigit =
            new RandomizeParameter(RandomizeNodeVersionDigitKey, 1, 64);

        private static readonly RandomizeParameter RandomizeNumberOfCores =
            new RandomizeParameter(RandomizeNumberOfCoresKey, new long [] { 0, 1, 2, 4, 8, 16, 32 });

        private static readonly RandomizeParameter RandomizePartitionTypeBitFlags =
            new RandomizeParameter(RandomizePartitionTypeBitFlagsKey, 0, 3);

        private static readonly RandomizeParameter RandomizeRootDirectoryDriveLetter =
            new EnglishStringRandomizeParameter(RandomizeRootDirectoryDriveLetterKey, RandomizeStringCase.LowerCase, 1);

        /// <summary>
        /// Randomize casts the picked byte directly to the edition enum.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSyntheticLocationEdition =
            new RandomizeParameter(RandomizeSyntheticLocationEditionKey, 1, 2);

        private static readonly RandomizeParameter RandomizeSyntheticLocationId =
            new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 500);

        private static readonly RandomizeParameter RandomizeSyntheticPopulationId =
            new RandomizeParameter(RandomizeSyntheticPopulationIdKey, 1, 20);

        /// <summary>
        /// The only default choice is the current version, so unless the caller's parameters supply
        /// another one, randomized objects take the full current layout.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        /// <summary>
        /// Picks a version first, resets every optional field to its default, and then fills only
        /// the fields that the chosen version can carry, using the same nested version gates as the
        /// binary format. For example, version 7 gets an external IP but keeps _isActive true. The
        /// node fields, and everything gated on version 11 and later, are filled only when a
        /// synthetic location id was chosen and the node-feedback draw succeeds.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version must be set before the other fields because every gate below reads it. The
            // value is copied to a local so the checks use one consistent number.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            IPAddress = RandomizeUtility.RandomString(parameters, RandomizeIPAddress);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSyntheticLocationId))
            {
                _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            }
            else
            {
                _syntheticLocationId = 0;
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSyntheticPopulationId))
            {
                _syntheticPopulationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticPopulationId);
            }
            else
            {
                _syntheticPopulationId = 0;
            }
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            // The resets run before the version gates so that fields the chosen version does not
            // reach are left at their defaults, not at values from an earlier call.
            _ipAddressExternal = null;
            _isActive = true;
            _listRestrictedIpData = null;
            _macAddress = null;
            _machineFlags = null;
            _memoryCapacityGB = 0;
            _monitorTypeBitFlags = null;
            _nodeBrowserVersionChrome = null;
            _nodeBrowserVersionIE = null;
            _nodeIPAddressDns = null;
            _nodeIPAddressExternal = null;
            _nodeIPAddressInternal = null;
            _nodeIPAddressProxy = null;
            _nodeLastFeedbackChangeTime = null;
            _nodeLastTroubleshootTime = null;
            _nodeVersion = null;
            _numberOfCores = 0;
            _partitionTypeBitFlags = 0;
            _rootDirectoryDriveLetter = null;
            // A null choice leaves splitValues null and adds no entries. Parts that do not parse
            // as a short are skipped.
            string randomValue = RandomizeUtility.RandomString(parameters, RandomizeApplicationTypeIds);
            string[] splitValues = randomValue?.Split(',');
            // The existing dictionary is cleared instead of replaced. AddApplicationTypeId creates
            // a new one if none exists, and a repeated id overwrites the earlier entry.
            if (_dictionaryApplicationMachines != null)
            {
                _dictionaryApplicationMachines.Clear();
            }
            if (splitValues != null)
            {
                foreach (string s in splitValues)
                {
                    short applicationTypeId;
                    if (short.TryParse(s, out applicationTypeId))
                    {
                        FeederApplicationMachine appMachine = null;
                        // Version 1 stores ids with null entries, which matches what the binary
                        // format can carry for that version.
                        if (1 < version)
                        {
                            appMachine = new FeederApplicationMachine();
                            appMachine.Randomize(parameters);
                        }
                        AddApplicationTypeId(applicationTypeId, appMachine);
                    }
                }
            }
            if (2 < version)
            {
                RandomizeUtility.RandomizeList(ref _listRestrictedIpData,
                    RandomizeUtility.RandomByte(parameters, RandomizeCountRestrictedIPData));
                if (3 < version)
                {
                    _partitionTypeBitFlags = RandomizeUtility.RandomShort(parameters, RandomizePartitionTypeBitFlags);
                    if (4 < version)
                    {
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRootDirectoryDriveLetter))
                        {
                            randomValue = RandomizeUtility.RandomString(parameters, RandomizeRootDirectoryDriveLetter);
                            if (!string.IsNullOrEmpty(randomValue))
                            {
                                // Only the first character of the random string is kept as the
                                // drive letter.
                                _rootDirectoryDriveLetter = randomValue[0];
                            }
                        }
                        if (5 < version)
                        {
                            _monitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
                            // A zero draw becomes null, the same normalization the Machine
                            // constructor applies.
                            if (_monitorTypeBitFlags != null && _monitorTypeBitFlags.Value == 0)
                            {
                                _monitorTypeBitFlags = null;
                            }
                            if (6 < version)
                            {
                                IPAddressExternal = RandomizeUtility.RandomString(parameters, RandomizeIPAddressExternal);
                                if (7 < version)
                                {
                                    _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
                                    
                                    // A MAC address is added only from version 9 on and only for
                                    // machines with a synthetic location id.
                                    if (8 < version && 0 < _syntheticLocationId &&
                                        RandomizeUtility.RandomBoolean(parameters, RandomizeHasMACAddress))
                                    {
                                        // Six random bytes, each formatted as two upper-case hex
                                        // digits, give exactly 12 characters, which fits the
                                        // MACAddress length limit. For example, bytes 10, 255, 0,
                                        // 1, 2, 3 give "0AFF00010203".
                                        MACAddress = string.Format(CultureInfo.InvariantCulture,
                                            "{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                                            RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
                                            RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
                                            RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
                                            RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
                                            RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
                                            RandomizeUtility.RandomByte(parameters, RandomizeMACAddress));
                                    }
                                    // Node feedback needs version 10 or later, a synthetic
                                    // location id and a successful draw. Every field gated on
                                    // later versions is nested inside this block.
                                    if (9 < version && 0 < _syntheticLocationId &&
                                        RandomizeUtility.RandomBoolean(parameters, RandomizeHasNodeFeedback))
                                    {
                                        NodeBrowserVersionChrome = RandomizeUtility.RandomString(parameters,
                                            RandomizeNodeBrowserVersionChrome);
                                        NodeBrowserVersionIE = RandomizeUtility.RandomString(parameters,
                                            RandomizeNodeBrowserVersionIE);
                                        // The random number is turned into a dotted address string
                                        // through System.Net.IPAddress before it reaches the
                                        // setter.
                                        NodeIPAddressDns = (new IPAddress(
                                            RandomizeUtility.RandomInt(parameters, RandomizeNodeIPAddressDns)))
                                            .ToString();
                                        NodeIPAddressExternal = (new IPAddress(
                                            RandomizeUtility.RandomInt(parameters, RandomizeNodeIPAddressExternal)))
                                            .ToString();
                                        NodeIPAddressInternal = (new IPAddress(
                                            RandomizeUtility.RandomInt(parameters, RandomizeNodeIPAddressInternal)))
                                            .ToString();
                                        NodeIPAddressProxy = (new IPAddress(
                                            RandomizeUtility.RandomInt(parameters, RandomizeNodeIPAddressProxy)))
                                            .ToString();
                                        NodeLastFeedbackChangeTime =
                                            RandomizeUtility.RandomDateTime(parameters,
                                                RandomizeNodeLastFeedbackChangeTime);
                                        NodeLastTroubleshootTime =
                                            RandomizeUtility.RandomDateTime(parameters,
                                                RandomizeNodeLastTroubleshootTime);
                                        if (10 < version)
                                        {
                                            NodeVersion = string.Format(CultureInfo.InvariantCulture,
                                                "{0}.{1}.{2}.{3}",
                                                RandomizeUtility.RandomInt(parameters, RandomizeNodeVersionDigit),
                                                RandomizeUtility.RandomInt(parameters, RandomizeNodeVersionDigit),
                                                RandomizeUtility.RandomInt(parameters, RandomizeNodeVersionDigit),
                                                RandomizeUtility.RandomInt(parameters, RandomizeNodeVersionDigit));
                                            _numberOfCores = RandomizeUtility.RandomShort(parameters, RandomizeNumberOfCores);
                                            if (11 < version)
                                            {
                                                _memoryCapacityGB = RandomizeUtility.RandomInt(parameters, RandomizeMemoryCapacityGB);
                                                if (12 < version)
                                                {
                                                    // The machine flags stay null unless this draw
                                                    // succeeds, matching the nullable field's meaning of
                                                    // "not set".
                                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMachineFlags))
                                                    {
                                                        _machineFlags = RandomizeUtility.RandomInt(parameters, RandomizeMachineFlags);
                                                    }
                                                    if (13 < version)
                                                    {
                                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasHostname))
                                                        {
                                                            Hostname = RandomizeUtility.RandomString(parameters, RandomizeHostname);
                                                        }
                                                        if (14 < version)
                                                        {
                                                            // Only version 15 and later reach this assignment,
                                                            // so objects randomized at older versions keep a
                                                            // null edition.
                                                            _syntheticLocationEdition =
                                                                (AvailableSyntheticLocationEdition) RandomizeUtility.RandomByte(parameters, RandomizeSyntheticLocationEdition);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that discards the found entry.
        /// </summary>
        public bool HasApplicationTypeId(short applicationTypeId,
            AvailablePartitionType? partitionTypeToMatch = null)
        {
            FeederApplicationMachine dummy;
            return HasApplicationTypeId(applicationTypeId, out dummy, partitionTypeToMatch);
        }

        /// <summary>
        /// Reports whether the machine has an entry for the application type. When a partition type
        /// is given, both the machine's flags and that entry's flags must allow it, each with zero
        /// treated as any. This is stricter than the instance IsEnabledForPartitionType, which
        /// accepts either side. applicationMachine is always assigned, and it is null when the
        /// dictionary is null or the id is absent.
        /// </summary>
        public bool HasApplicationTypeId(short applicationTypeId, out FeederApplicationMachine applicationMachine, 
            AvailablePartitionType? partitionTypeToMatch = null)
        {
            bool hasApplicationTypeId = false;
            if (_dictionaryApplicationMachines != null)
            {
                hasApplicationTypeId = _dictionaryApplicationMachines.TryGetValue(applicationTypeId, out applicationMachine);
                // With a partition type given, the found entry's flags are read, so the stored
                // entry must not be null.
                if (hasApplicationTypeId && partitionTypeToMatch != null)
                {
                    AvailablePartitionType partitionType = partitionTypeToMatch.Value;
                    hasApplicationTypeId = IsEnabledForPartitionType(partitionType, _partitionTypeBitFlags) &&
                                           IsEnabledForPartitionType(partitionType, applicationMachine.PartitionTypeBitFlags);
                }
            }
            else
            {
                applicationMachine = null;
            }
            return hasApplicationTypeId;
        }

        /// <summary>
        /// Compares the node-reported configuration with the stored node fields and, when
        /// doUpdateIfNotEqual is true, copies each differing reported value into this object. other
        /// must not be null. Every check runs even after a difference is found, so a single call
        /// with updating on refreshes all differing fields. Empty strings and zero numbers in the
        /// report are ignored, except for the proxy address.
        /// </summary>
        public bool Equals(SyntheticNodeMachineConfigurationData other, bool doUpdateIfNotEqual = false, SyntheticNodeMachineInfo machineInfo = null)
        {
            bool isEqual = true;
            if (AreStringsDifferentAndNotEmpty(other.VersionBrowserChrome, ref _nodeBrowserVersionChrome, doUpdateIfNotEqual))
            {
                isEqual = false;
            }
            if (AreStringsDifferentAndNotEmpty(other.VersionBrowserIE, ref _nodeBrowserVersionIE, doUpdateIfNotEqual))
            {
                isEqual = false;
            }
            if (AreStringsDifferentAndNotEmpty(other.IPAddressDns, ref _nodeIPAddressDns, doUpdateIfNotEqual))
            {
                isEqual = false;
            }
            if (AreStringsDifferentAndNotEmpty(other.IPAddressExternal, ref _nodeIPAddressExternal, doUpdateIfNotEqual))
            {
                isEqual = false;
            }
            if (AreStringsDifferentAndNotEmpty(other.IPAddressInternal, ref _nodeIPAddressInternal, doUpdateIfNotEqual))
            {
                isEqual = false;
            }
            // The final true allows an empty proxy address to count, so a node that stops
            // reporting a proxy clears the stored one.
            if (AreStringsDifferentAndNotEmpty(other.IPAddressProxy, ref _nodeIPAddressProxy, doUpdateIfNotEqual,
                true))
            {
                isEqual = false;
            }
            if (AreStringsDifferentAndNotEmpty(other.VersionSyntheticNode, ref _nodeVersion, doUpdateIfNotEqual))
            {
                isEqual = false;
            }
            if (AreNumbersDifferentAndNotZero(other.CapacityCPU, ref _numberOfCores, doUpdateIfNotEqual))
            {
                isEqual = false;
            }
            // A null edition in the report is read as Free by the helper, so a machine whose
            // stored edition is null reports a difference.
            if (IsSyntheticLocationEditionDifferent(other.SyntheticLocationEdition, ref _syntheticLocationEdition, doUpdateIfNotEqual))
            {
                isEqual = false;
            }
            // Converts the reported byte count to whole gigabytes of 10^9 bytes by integer
            // division. For example, 16000000000 gives 16, and 17179869184 gives 17 after
            // truncation. A report under 10^9 bytes gives 0, which the helper ignores.
            if (AreNumbersDifferentAndNotZero((int)(other.CapacityMemory / 1000000000), ref _memoryCapacityGB, doUpdateIfNotEqual))
            {
                isEqual = false;
            }
            if (machineInfo != null)
            {
                DateTime lastChangeDateUtc = machineInfo.LastChangeDateUtc;
                // A stored null feedback time is read as DateTime.MinValue, so any real reported
                // time counts as a change.
                if (!lastChangeDateUtc.Equals(_nodeLastFeedbackChangeTime.GetValueOrDefault()))
                {
                    isEqual = false;
                    if (doUpdateIfNotEqual)
                    {
                        _nodeLastFeedbackChangeTime = lastChangeDateUtc;
                    }
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Creates the dictionary on first use. Once it holds 255 entries, further calls are
        /// ignored, even calls that would only replace an existing key, which keeps
        /// CountApplicationMachines within one byte.
        /// </summary>
        public void AddApplicationTypeId(short applicationTypeId, FeederApplicationMachine applicationMachine)
        {
            if (_dictionaryApplicationMachines == null)
            {
                _dictionaryApplicationMachines = new Dictionary<short, FeederApplicationMachine>();
            }
            if (_dictionaryApplicationMachines.Count < byte.MaxValue)
            {
                _dictionaryApplicationMachines[applicationTypeId] = applicationMachine;
            }
        }

        /// <summary>
        /// Creates the list on first use with room for 4 entries and stops adding at 255, so the
        /// byte-sized CountRestrictedIPData stays accurate.
        /// </summary>
        public void AddRestrictedIPData(RestrictedIPData data)
        {
            if (_listRestrictedIpData == null)
            {
                _listRestrictedIpData = new List<RestrictedIPData>(4);
            }
            if (_listRestrictedIpData.Count < byte.MaxValue)
            {
                _listRestrictedIpData.Add(data);
            }
        }

        #endregion Randomizer
    }
}

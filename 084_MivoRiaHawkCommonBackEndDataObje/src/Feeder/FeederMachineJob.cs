/*
 * Holds one process's view of the machine inventory: a dictionary of FeederMachine entries keyed
 * by int, plus lists of ApplicationMachine targets split by server role and flavour, and this
 * process's own identity values. Static configuration is registered first through AddParameters,
 * whose value handlers write static fields; the constructor then copies the run frequency and,
 * only for a connected Feeder process, allocates the role lists. Per-instance state is read and
 * written under _lockFeederObject. The combining list getters copy the field references while
 * holding the lock and build their results after releasing it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Security;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.CaptureServer;
using ProtoBuf;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederMachineJob : DictionaryFeederJob<int, FeederMachine>
    {
        public const string ClassName = "FeederMachineJob";
        public const string FeederLightweightFileSuffix = "_lightweight";
        public const string FeederPopulationFileSuffix = "_Pop";

        /// <summary>
        /// Name of the configuration path for proxy output; nothing in this class reads it, so its
        /// meaning comes from the code that does.
        /// </summary>
        public const string ProxyConfigRootPath = "proxy";

        /// <summary>
        /// Reads the shared static _instance under the same lock as the instance fields. The
        /// property has no setter, so assigning _instance happens wherever that protected field is
        /// written.
        /// </summary>
        public static FeederMachineJob Instance
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _instance;
                }
            }
        }

        /// <summary>
        /// The drive-letter properties read static fields without locking. The fields are only
        /// written by the OnSetValue handlers that AddParameters registers, and those handlers
        /// exist only when isHost is false.
        /// </summary>
        public static char RemoteServerDriveLetter
        {
            get { return _remoteServerDriveLetter; }
        }

        public static char RemoteServerDriveLetterAutoInstallPublishing
        {
            get { return _remoteServerDriveLetterAutoInstallPublishing; }
        }

        public static char RemoteServerDriveLetterCapture
        {
            get { return _remoteServerDriveLetterCapture; }
        }

        public static char RemoteServerDriveLetterFileSystem
        {
            get { return _remoteServerDriveLetterFileSystem; }
        }

        public static char RemoteServerDriveLetterLogAccumulator
        {
            get { return _remoteServerDriveLetterLogAccumulator; }
        }

        public static char RemoteServerDriveLetterPartition
        {
            get { return _remoteServerDriveLetterPartition; }
        }

        /// <summary>
        /// Returns the static value last set by the RunFrequencySecMachine parameter handler. The
        /// constructor copies it once into RunFrequencySec, so a later change to this value does
        /// not alter a job that has already been built.
        /// </summary>
        public static int RunFreqSec
        {
            get { return _runFreqSec; }
        }

        /// <summary>
        /// Setter and getter both take _lockFeederObject, so a write from one thread is seen whole
        /// by readers that also go through this property.
        /// </summary>
        public int ApplicationMachineId
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _applicationMachineId;
                }
            }
            set
            {
                lock (_lockFeederObject)
                {
                    _applicationMachineId = value;
                }
            }
        }

        /// <summary>
        /// The property is read-only here; _hasNewData is protected and is raised or cleared by the
        /// code that writes or loads machine data.
        /// </summary>
        public bool HasNewData
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _hasNewData;
                }
            }
        }

        /// <summary>
        /// Reports enabled when MachineJobUtility.SkipThisMachineCheck is true, whatever _isEnabled
        /// holds. With the skip check off, the result is the stored flag. The private setter writes
        /// only the stored flag and never the skip check.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return MachineJobUtility.SkipThisMachineCheck || _isEnabled;
                }
            }
            private set
            {
                lock (_lockFeederObject)
                {
                    _isEnabled = value;
                }
            }
        }

        /// <summary>
        /// Each plain list getter takes the lock only to read the field and hands back that same
        /// list object, not a copy. A caller iterating it is not protected from a concurrent
        /// writer, and in a non-feeder or unconnected process the field can still be null.
        /// </summary>
        public List<ApplicationMachine> ListAutoInstallPublishingServers
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listAutoInstallPublishingServers;
                }
            }
        }

        public List<ApplicationMachine> ListCaptureServersAll
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listCaptureServersAll;
                }
            }
        }

        public List<ApplicationMachine> ListCaptureServersAny
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listCaptureServersAny;
                }
            }
        }

        /// <summary>
        /// Exposes _listCaptureServersCloudOnly. The constructor does not allocate this field, so
        /// it stays null until something else assigns it.
        /// </summary>
        public List<ApplicationMachine> LisCaptureServersCloud
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listCaptureServersCloudOnly;
                }
            }

        }
        /// <summary>
        /// Merges the synthetic-only and "any" capture lists. Both references are copied inside the
        /// lock; the merge runs outside it so the lock is held only briefly.
        /// </summary>
        public List<ApplicationMachine> LisCaptureServersSyntheticAny
        {
            get
            {
                var listAny = default(List<ApplicationMachine>);
                var listSynth = default(List<ApplicationMachine>);

                lock (_lockFeederObject)
                {
                    listAny = _listCaptureServersAny;
                    listSynth = _listCaptureServersSyntheticOnly;
                }

                // The ?.Count > 0 test is false for both a null list and an empty one, so the two
                // cases are handled the same way.
                if (listAny?.Count > 0)
                {
                    if (listSynth?.Count > 0)
                    {
                        // When both lists have entries, Union yields the synthetic entries first
                        // and then the "any" entries. It drops repeats under ApplicationMachine's
                        // equality. For example, synthetic {A,B} and any {B,C} give {A,B,C}.
                        return listSynth.Union(listAny).ToList();
                    }

                    return listAny;
                }

                // Reached when the "any" list is null or empty. The synthetic list is then
                // returned as it is, so the result can be null or empty.
                return listSynth;
            }
        }

        public List<ApplicationMachine> ListDbBulkServices
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listDbBulkServices;
                }
            }
        }

        public List<ApplicationMachine> ListFileSystemServices
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listFileSystemServices;
                }
            }
        }

        public List<ApplicationMachine> ListLogAccumulatorServices
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listLogAccumulatorServices;
                }
            }
        }
        public List<ApplicationMachine> ListLogServersAny
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listLogServersAny;
                }
            }
        }

        /// <summary>
        /// Same merge pattern as the synthetic capture getter, over _listLogServersRealUserOnly and
        /// _listLogServersAny. Real-user entries come first, and the result can be null when both
        /// lists are missing.
        /// </summary>
        public List<ApplicationMachine> ListLogServersGlimpseAny
        {
            get
            {
                var listAny = default(List<ApplicationMachine>);
                var listRealUser = default(List<ApplicationMachine>);

                lock (_lockFeederObject)
                {
                    listAny = _listLogServersAny;
                    listRealUser = _listLogServersRealUserOnly;
                }

                if (listAny?.Count > 0)
                {
                    if (listRealUser?.Count > 0)
                    {
                        return listRealUser.Union(listAny).ToList();
                    }

                    return listAny;
                }

                return listRealUser;
            }
        }

        public List<ApplicationMachine> ListLogServersBgpOnly
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listLogServersBgpOnly;
                }
            }
        }

        /// <summary>
        /// The "Glimpse" name on this property maps to the real-user log-server field, not to a
        /// separate list.
        /// </summary>
        public List<ApplicationMachine> ListLogServersGlimpseOnly
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listLogServersRealUserOnly;
                }
            }
        }

        public List<ApplicationMachine> ListLogServersSyntheticOnly
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listLogServersSyntheticOnly;
                }
            }
        }

        public List<ApplicationMachine> ListLogServersWptOnly
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listLogServersWptOnly;
                }
            }
        }

        /// <summary>
        /// The Glimpse and Synthetic variants that follow map to the RealUser-only and
        /// Synthetic-only partition-updater fields.
        /// </summary>
        public List<ApplicationMachine> ListPartitionUpdaterServices
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listPartitionUpdaterServicesAny;
                }
            }
        }

        public List<ApplicationMachine> ListPartitionUpdaterServicesGlimpse
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listPartitionUpdaterServicesRealUserOnly;
                }
            }
        }

        public List<ApplicationMachine> ListPartitionUpdaterServicesSynthetic
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listPartitionUpdaterServicesSyntheticOnly;
                }
            }
        }

        /// <summary>
        /// List of <see cref="ApplicationMachine"/>s for Schedule Servers that have any Synthetic "flag" set
        /// </summary>
        public List<ApplicationMachine> ListScheduleServersAny
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _listScheduleServersAny;
                } 
            }
        }

        /// <summary>
        /// Concatenates the three schedule-server lists. Unlike the Union-based getters, an entry
        /// that appears in more than one list is kept once per list.
        /// </summary>
        public List<ApplicationMachine> ListScheduleServersAll
        {
            get
            {
                List<ApplicationMachine> listAny, listReal, listWpt;

                lock (_lockFeederObject)
                {
                    listAny = _listScheduleServersAny;
                    listReal = _listScheduleServers;
                    listWpt = _listScheduleServersWptOnly;
                }

                // A null list counts as zero, so the sum below never dereferences a missing list.
                var countAny = (listAny?.Count) ?? 0;
                var countReal = (listReal?.Count) ?? 0;
                var countWpt = (listWpt?.Count) ?? 0;
                var countAll = countAny + countReal + countWpt;

                // An empty new list is returned when every count is zero, so the result is never
                // null. A source equals the total only when the other two are empty, and then that
                // source list itself is returned without copying. For example, counts any=3,
                // real=0, wpt=0 return listAny; any=2, real=1 fall through to the combining
                // branch.
                if(countAll == 0)
                    return new List<ApplicationMachine>();

                else if(countAny == countAll)
                    return listAny;

                else if(countReal == countAll)
                    return listReal;

                else if(countWpt == countAll)
                    return listWpt;

                else
                {
                    // Presized to the exact total so that the AddRange calls never grow the
                    // buffer. Order is any, then real, then WPT. For example, 2+1+0 gives a 3-item
                    // list with the two "any" entries first.
                    var list = new List<ApplicationMachine>(countAll);
                    
                    if(countAny > 0)
                        list.AddRange(listAny);

                    if(countReal > 0)
                        list.AddRange(listReal);

                    if(countWpt > 0)
                        list.AddRange(listWpt);
                    
                    return list;
                }
            }
        }

        public int MachineId
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _machineId;
                }
            }
            set
            {
                lock (_lockFeederObject)
                {
                    _machineId = value;
                }
            }
        }

        /// <summary>
        /// Holds a string form of the machine id made by
        /// StringUtility.ConvertIntegerToModifiedBase64String. The field starts as the conversion
        /// of 0 and is not kept in step with MachineId automatically.
        /// </summary>
        public string MachineIdModifiedBase64Encoded
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _machineIdModifiedBase64Encoded;
                }
            }
            set
            {
                lock (_lockFeederObject)
                {
                    _machineIdModifiedBase64Encoded = value;
                }
            }
        }

        /// <summary>
        /// A short used as a set of bit flags. The property stores and returns it unchanged under
        /// the lock, with no validation of which bits are set.
        /// </summary>
        public short PartitionTypeBitFlags
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _partitionTypeBitFlags;
                }
            }
            set
            {
                lock (_lockFeederObject)
                {
                    _partitionTypeBitFlags = value;
                }
            }
        }

        public short SyntheticPopulationId
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _syntheticPopulationId;
                }
            }
            set
            {
                lock (_lockFeederObject)
                {
                    _syntheticPopulationId = value;
                }
            }
        }

        /// <summary>
        /// The backup id is stored as 0 when it equals the current primary SyntheticPopulationId.
        /// For example, with primary 7, setting 7 stores 0 and setting 9 stores 9. The check uses
        /// the primary at the moment of the set, so assign SyntheticPopulationId first; changing
        /// the primary later does not re-check the backup.
        /// </summary>
        public short SyntheticPopulationIdBackup
        {
            get
            {
                lock (_lockFeederObject)
                {
                    return _syntheticPopulationIdBackup;
                }
            }
            set
            {
                lock (_lockFeederObject)
                {
                    _syntheticPopulationIdBackup = (value != _syntheticPopulationId) ? value : (short)0;
                }
            }
        }

        /// <summary>
        /// Read without the lock; _applicationType is only assigned in the constructor.
        /// </summary>
        public AvailableApplicationType ServerApplicationType
        {
            get { return _applicationType; }
        }

        /// <summary>
        /// Short name this job reports as its monitor name; MonitorDescription below describes the
        /// parameters it accepts.
        /// </summary>
        public override string MonitorName
        {
            get { return "machine"; }
        }

        // Override the monitor description
        public override string MonitorDescription
        {
            // Builds the help text shown for this monitor. {0} is filled with "Machine" in each of
            // its three places.
            get
            {
                var descBuilder = new StringBuilder();
                descBuilder.AppendFormat("Displays either the {0} totals or a specific {0}'s detailed information "
                    + " via the parameter 'id', provided that the process is not a feeder process.\n"
                    + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n"
                    + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", "Machine");
                
                // The text about 'direct=1' and the list of receiving machines is added only when
                // the job was built with a database connection.
                if (UseConnection)
                {
                    descBuilder.Append("\n" 
                    + "Use the parameter 'direct=1' to avoid using the proxy links to jump to another application's monitoring links.");

                    descBuilder.Append("\n"
                    + "This also displays the set of machines (log-servers & schedule-servers namely) for which the feeder process sends out the files it generates.");
                }

                return descBuilder.ToString();
            }
        }

        /// <summary>
        /// Convenience constructor that fixes the process type to Feeder and turns off the
        /// dictionary connection option.
        /// </summary>
        protected FeederMachineJob(bool useConnection)
            : this(useConnection, false, AvailableApplicationType.Feeder)
        { } 

        /// <summary>
        /// Stores the unique identifier associated with this particular instance.
        /// </summary>
        private string _machineIdModifiedBase64Encoded = StringUtility.ConvertIntegerToModifiedBase64String(0L);
        /// <summary>
        /// Per-instance lookup tables keyed by int id or by application type. They are created
        /// empty with the object and are not allocated in the constructor body.
        /// </summary>
        private Dictionary<int, FeederApplicationMachine> _dictionaryApplicationMachines = new Dictionary<int, FeederApplicationMachine>();
        private Dictionary<int, ApplicationParameter> _dictionaryApplicationParameters = new Dictionary<int, ApplicationParameter>();
        private Dictionary<AvailableApplicationType, Dictionary<string, AppParamData>> _dictionaryApplicationParametersByApplicationType = new Dictionary<AvailableApplicationType, Dictionary<string, AppParamData>>();
        /// <summary>
        /// The base receives FeederFileName, so every instance works against the same data file
        /// name. The file name ends in .gz, which matches IsCompressed being set true.
        /// </summary>
        protected FeederMachineJob(bool useConnection, bool useConnectionWithDictionary, AvailableApplicationType applicationType) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            _applicationType = applicationType;
            this.IsCompressed = true;
            
            // Reads the static _runFreqSec once. AddParameters, and the configuration load that
            // follows it, must run before construction for the configured value to apply here.
            this.RunFrequencySec = _runFreqSec;

            if(useConnection)
            {
                // The feeder flag is only computed when connected; an unconnected instance keeps
                // the default false even if its type is Feeder.
                _isFeederService = (_applicationType == AvailableApplicationType.Feeder);

                // Only a connected Feeder process allocates the role lists. Every other process
                // leaves them null, so the plain list getters return null there.
                if(_isFeederService)
                {
                    // The Capacity constants are starting sizes only; List<T> grows past them as
                    // machines are added. _listCaptureServersAll and the BGP, cloud and synthetic
                    // capture lists are not allocated here.
                    _listAutoInstallPublishingServers = new List<ApplicationMachine>(CapacityAutoInstallPublishingServers);
                    _listCaptureServersAny = new List<ApplicationMachine>(CapacityCaptureServers);

                    _listDbBulkServices = new List<ApplicationMachine>(CapacityDbBulkServices);

                    _listFileSystemServices = new List<ApplicationMachine>(CapacityFileSystemServices);
                    _listLogAccumulatorServices = new List<ApplicationMachine>(CapacityLogAccumulatorServices);
                    _listLogServersAny = new List<ApplicationMachine>(CapacityLogServers);
                    _listLogServersBgpOnly = new List<ApplicationMachine>(CapacityLogServers);
                    _listLogServersRealUserOnly = new List<ApplicationMachine>(CapacityLogServers);
                    _listLogServersSyntheticOnly = new List<ApplicationMachine>(CapacityLogServers);
                    _listLogServersWptOnly = new List<ApplicationMachine>(CapacityLogServers);
                    _listPartitionUpdaterServicesAny = new List<ApplicationMachine>(CapacityPartitionUpdaterServices);
                    _listPartitionUpdaterServicesRealUserOnly = new List<ApplicationMachine>(CapacityPartitionUpdaterServices);
                    _listPartitionUpdaterServicesSyntheticOnly = new List<ApplicationMachine>(CapacityPartitionUpdaterServices);

                    _listScheduleServersAny = new List<ApplicationMachine>(CapacityScheduleServers);
                    _listScheduleServers = new List<ApplicationMachine>(CapacityScheduleServers);
                    _listScheduleServersWptOnly = new List<ApplicationMachine>(CapacityScheduleServers);
                }

                // Pre-size the dictionary to avoid saves the "grow" performance penalties... for now hard-code its size to 1001.
                _dictionary = new Dictionary<int, FeederMachine>(1001);
            }
        }

        /// <summary>
        /// Stores the container in a static field and registers parameters into it. Remote
        /// drive-letter and proxy parameters are added only when isHost is false; the run-frequency
        /// parameter is always added. Calling it twice adds the parameters again to whatever
        /// container is passed.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true) 
        {
            _parameters = parameters;
            
            ConfigParameter parameter = null;
            
            if(!isHost) 
            {
                parameter = new ConfigParameter(ParameterRemoteServerDriveLetter, ParameterRemoteServerDriveLetterDescription, ParameterRemoteServerDriveLetterDefault);
                // Each handler casts sender back to ConfigParameter and passes its ValueString to
                // ValidateDriveLetter by ref, so the helper decides what lands in the matching
                // static field.
                parameter.OnSetValue += delegate(object sender, EventArgs e)
                {
                    ValidateDriveLetter(ref _remoteServerDriveLetter, ((ConfigParameter)sender).ValueString);
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRemoteServerDriveLetterAutoInstallPublishing, ParameterRemoteServerDriveLetterAutoInstallPublishingDescription, ParameterRemoteServerDriveLetterAutoInstallPublishingDefault);
                parameter.OnSetValue += delegate(object sender, EventArgs e)
                {
                    ValidateDriveLetter(ref _remoteServerDriveLetterAutoInstallPublishing, ((ConfigParameter)sender).ValueString);
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRemoteServerDriveLetterCapture, ParameterRemoteServerDriveLetterCaptureDescription, ParameterRemoteServerDriveLetterCaptureDefault);
                parameter.OnSetValue += delegate(object sender, EventArgs e)
                {
                    ValidateDriveLetter(ref _remoteServerDriveLetterCapture, ((ConfigParameter)sender).ValueString);
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRemoteServerDriveLetterFileSystem, ParameterRemoteServerDriveLetterFileSystemDescription, ParameterRemoteServerDriveLetterFileSystemDefault);
                parameter.OnSetValue += delegate(object sender, EventArgs e)
                {
                    ValidateDriveLetter(ref _remoteServerDriveLetterFileSystem, ((ConfigParameter)sender).ValueString);
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRemoteServerDriveLetterLogAccumulator, ParameterRemoteServerDriveLetterLogAccumulatorDescription, ParameterRemoteServerDriveLetterLogAccumulatorDefault);
                parameter.OnSetValue += delegate(object sender, EventArgs e)
                {
                    ValidateDriveLetter(ref _remoteServerDriveLetterLogAccumulator, ((ConfigParameter)sender).ValueString);
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRemoteServerDriveLetterPartition, ParameterRemoteServerDriveLetterPartitionDescription, ParameterRemoteServerDriveLetterPartitionDefault);
                parameter.OnSetValue += delegate(object sender, EventArgs e)
                {
                    ValidateDriveLetter(ref _remoteServerDriveLetterPartition, ((ConfigParameter)sender).ValueString);
                };
                parameters.Add(parameter);

                // These typed parameters take a delegate instead of an OnSetValue handler; each
                // delegate copies the parsed value into a static proxy setting.
                parameters.Add(new StringConfigParameter(ParameterProxyFileLocation, ParameterProxyFileLocationDescription, ParameterProxyFileLocationDefault, delegate(string x) { ProxyDirectory = x; }));
                parameters.Add(new BoolConfigParameter(ParameterEnableProxyGeneration, ParameterEnableProxyGenerationDescription, ParameterEnableProxyGenerationDefault, delegate(bool x) { EnableProxy = x; }));
                parameters.Add(new IntConfigParameter(ParameterProxyGenerationFrequencyMinutes, ParameterProxyGenerationFrequencyMinutesDescription, ParameterProxyGenerationFrequencyMinutesLimits, delegate(int x) { ProxyFrequencyMinutes = x; }));
            }

            // Built with RunFrequencySecLimits, so the allowed range is whatever those limits
            // define. The handler copies ValueInt into _runFreqSec.
            parameter = new ConfigParameter(ParameterRunFrequencySec, ParameterRunFrequencySecDescription, RunFrequencySecLimits);
            parameter.OnSetValue += delegate(object sender, EventArgs e)
            {
                _runFreqSec = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Backing field for Instance. It is protected, so derived types can set it, and reads go
        /// through the lock.
        /// </summary>
        protected static FeederMachineJob _instance;

        private static ConfigParameterContainer _parameters;
        /// <summary>
        /// Value of 'true' if the 'HasNewData' property is currently true,
        /// indicating that the processes will either have;
        /// 
        /// 1) just created the machine data file
        /// 2) or have called the 'SetFromFile' method and new machine data has been applied
        /// </summary>
        protected bool _hasNewData;

        /// <summary>
        /// Indicates the type of the application process.
        /// </summary>
        private AvailableApplicationType _applicationType;

        /// <summary>
        /// Stored enabled flag; the IsEnabled getter can override it with
        /// MachineJobUtility.SkipThisMachineCheck.
        /// </summary>
        private bool _isEnabled;
        
        /// <summary>
        /// True if the application process instance is a type of 'Feeder'; false otherwise.
        /// </summary>
        private bool _isFeederService;
        
        /// <summary>
        /// Mapping: Synthetic Location to Agent Machine
        /// </summary>
        private Dictionary<int, List<FeederMachine>> _dictionarySyntheticLocationToAgentMachines;
        /// <summary>
        /// Mapping: Synthetic Location to the machine's External IP Address.
        /// </summary>
        private Dictionary<int, string> _dictionarySyntheticLocationToAgentMachineIpAddressExternal;

        /// <summary>
        /// Two name-keyed lookups: one keyed by names that include a MAC address and one by names
        /// without it. A HashSet of addresses sits alongside them for membership tests.
        /// </summary>
        private Dictionary<string, FeederMachine> _dictionaryNamesWithMACAddress; // Used for faster lookups
        private Dictionary<string, FeederMachine> _dictionaryNamesWithoutMACAddress; // Used for faster lookups
        private HashSet<string> _setFeederMachineAddresses; // Used for faster lookups

        /// <summary>
        /// References to the client, product and test jobs that this job works alongside.
        /// </summary>
        private FeederClientJob _feederClientJob;
        private FeederProductJob _feederProductJob;
        private FeederTestJob<FeederTest> _feederTestJob;

        /// <summary>
        /// Database context field, starting null; it is not opened in the constructor.
        /// </summary>
        private HawkDataContext _context = null;

        protected int _machineId;
        /// <summary>
        /// Flags for this process's own machine, kept beside _machineId.
        /// </summary>
        private AvailableMachineFlags _machineFlags;
        
        private int _applicationMachineId;
        private short _partitionTypeBitFlags;

        private List<ApplicationMachine> _listAutoInstallPublishingServers;

        /// <summary>
        /// The "All" capture list is declared here but never filled or allocated in the
        /// constructor, unlike _listCaptureServersAny.
        /// </summary>
        private List<ApplicationMachine> _listCaptureServersAll;
        private List<ApplicationMachine> _listCaptureServersAny;
        private List<ApplicationMachine> _listCaptureServersBgpOnly;
        private List<ApplicationMachine> _listCaptureServersCloudOnly;
        private List<ApplicationMachine> _listCaptureServersSyntheticOnly;

        private List<ApplicationMachine> _listDbBulkServices;

        private List<ApplicationMachine> _listFileSystemServices;

        private List<ApplicationMachine> _listLogAccumulatorServices;

        private List<ApplicationMachine> _listLogServersAny;
        private List<ApplicationMachine> _listLogServersBgpOnly;
        private List<ApplicationMachine> _listLogServersWptOnly;
        private List<ApplicationMachine> _listLogServersRealUserOnly;
        private List<ApplicationMachine> _listLogServersSyntheticOnly;

        private List<ApplicationMachine> _listPartitionUpdaterServicesAny;
        private List<ApplicationMachine> _listPartitionUpdaterServicesRealUserOnly;
        private List<ApplicationMachine> _listPartitionUpdaterServicesSyntheticOnly;

        private List<ApplicationMachine> _listScheduleServersAny;
        private List<ApplicationMachine> _listScheduleServers;
        private List<ApplicationMachine> _listScheduleServersWptOnly;

        /// <summary>
        /// Scratch list named as temporary, separate from the ApplicationMachine role lists.
        /// </summary>
        private List<FeederMachine> _listPartitionUpdaterServiceMachinesTemp;

        /// <summary>
        /// Set of (time, application machine id) pairs. A pair is recorded once, so the same pair
        /// is not counted twice.
        /// </summary>
        private HashSet<(DateTime dt, int appMachineId)> _hashsetInvalidParameterAlerted;

        protected short _syntheticPopulationId;
        protected short _syntheticPopulationIdBackup;

        /// <summary>
        /// Pairs each restricted-IP record with a separately held dynamic IP string.
        /// </summary>
        private List<(RestrictedIPData ipRes, string ipDynamic)> _listOrchestraRestrictedIPData;

        /// <summary>
        /// Time of the last proxy run, for use with ProxyFrequencyMinutes.
        /// </summary>
        private DateTime _lastProxyTime;

        /// <summary>
        /// Only schedule servers are named as receivers of the files split by population id.
        /// </summary>
        public const FeederMachineJob.SendToMachineFlags MachinesReceivingFilesByPopulationId = FeederMachineJob.SendToMachineFlags.ScheduleServers;
        /// <summary>
        /// Flag mask naming which receiver groups get the lightweight file: synthetic, real-user,
        /// BGP and WPT log servers, and BGP and synthetic capture servers. Schedule servers are not
        /// part of it.
        /// </summary>
        public const FeederMachineJob.SendToMachineFlags MachinesReceivingLightWeightFile = SendToMachineFlags.LogServersSyntheticOnly | SendToMachineFlags.CaptureServersBgp | SendToMachineFlags.CaptureServersSynthetic | SendToMachineFlags.LogServersRealUser | SendToMachineFlags.LogServersBgp | SendToMachineFlags.LogServersWpt;
        /// <summary>
        /// Initial list capacities used by the constructor; they do not limit how many machines a
        /// list can hold.
        /// </summary>
        private const int CapacityAutoInstallPublishingServers = 2;
        private const int CapacityCaptureServers = 5;
        private const int CapacityDbBulkServices = 2;
        private const int CapacityFileSystemServices = 100;
        private const int CapacityLogAccumulatorServices = 5;
        private const int CapacityLogServers = 50;
        private const int CapacityPartitionUpdaterServices = 25;
        private const int CapacityScheduleServers = 10;
        private const string FeederFileName = "feeder_machine.dat.gz";
        /// <summary>
        /// Name of the monitor query parameter; its use with the value 1 is described in
        /// MonitorDescription.
        /// </summary>
        private const string MonitorParameterUseDirectLinks = "direct";
        private const string ParameterEnableProxyGeneration = "EnableProxyGeneration";
        private const string ParameterEnableProxyGenerationDescription = "If enabled this service will generate a 'Web.config' file that IIS can use with ARR to enable proxy access to this environment.";
        private const bool ParameterEnableProxyGenerationDefault = true;

        private const string ParameterProxyFileLocation = "ProxyFileLocation";
        private const string ParameterProxyFileLocationDescription = "Specifies the directory where the proxy configuration 'Web.config' should be written out to";
        /// <summary>
        /// Default output directory for the proxy Web.config file, used when ProxyFileLocation is
        /// not configured.
        /// </summary>
        private const string ParameterProxyFileLocationDefault = @"c:\meldalor\proxy";

        private const string ParameterProxyGenerationFrequencyMinutes = "ProxyGenerationFrequency";
        private const string ParameterProxyGenerationFrequencyMinutesDescription = "The number of minutes to wait between each generation of the proxy configuration.";

        private const string ParameterRunFrequencySec = "RunFrequencySecMachine";
        private const string ParameterRunFrequencySecDescription = "Specifies the frequency (in seconds) of how often the machine job runs.";

        private const string ParameterRemoteServerDriveLetter = "RemoteServerDriveLetter";
        private const string ParameterRemoteServerDriveLetterDescription = "Specifies the remote server's drive-letter from which files from are either written or read.";
        /// <summary>
        /// The general, auto-install and capture drive letters default to "d". The file-system,
        /// log-accumulator and partition letters below default to "c".
        /// </summary>
        private const string ParameterRemoteServerDriveLetterDefault = "d";

        private const string ParameterRemoteServerDriveLetterAutoInstallPublishing = "RemoteServerDriveLetterAutoInstallPublishing";
        private const string ParameterRemoteServerDriveLetterAutoInstallPublishingDescription = "Specifies the remote server's drive-letter from which files from are either written or read for the auto-install publishing server.";
        private const string ParameterRemoteServerDriveLetterAutoInstallPublishingDefault = "d";

        private const string ParameterRemoteServerDriveLetterCapture = "RemoteServerDriveLetterCapture";
        private const string ParameterRemoteServerDriveLetterCaptureDescription = "Specifies the remote server's drive-letter from which files from are either written or read for the capture server.";
        private const string ParameterRemoteServerDriveLetterCaptureDefault = "d"; 

        private const string ParameterRemoteServerDriveLetterFileSystem = "RemoteServerDriveLetterFileSystem";
        private const string ParameterRemoteServerDriveLetterFileSystemDescription = "Specifies the remote server's drive-letter from which files from are either written or read for the file-system service.";
        private const string ParameterRemoteServerDriveLetterFileSystemDefault = "c";

        private const string ParameterRemoteServerDriveLetterLogAccumulator = "RemoteServerDriveLetterLogAccumulator";
        private const string ParameterRemoteServerDriveLetterLogAccumulatorDescription = "Specifies the remote server's drive-letter from which files from are either written or read for the log-accumulator service.";
        private const string ParameterRemoteServerDriveLetterLogAccumulatorDefault = "c";

        private const string ParameterRemoteServerDriveLetterPartition = "RemoteServerDriveLetterPartition";
        private const string ParameterRemoteServerDriveLetterPartitionDescription = "Specifies the remote server's drive-letter from which files from are either written or read for the partition-updater & partition-report services.";
        private const string ParameterRemoteServerDriveLetterPartitionDefault = "c";
        
        /// <summary>
        /// File name given to the generated proxy configuration inside the proxy directory.
        /// </summary>
        private const string ProxyFileName = "Web.config";        
        
        /// <summary>
        /// Short route names for each service type in the proxy configuration; the file-system and
        /// partition services each have a second name for their monitor or report view.
        /// </summary>
        private const string ProxyAutoInstallPublishingServer = "autoinstall";
        private const string ProxyCaptureServer = "capture";
        private const string ProxyDbBulkService = "dbbulk";
        private const string ProxyFeederService = "feeder";
        private const string ProxyFileSystemService = "filesystem";
        private const string ProxyFileSystemServiceMonitor = "filesystemmonitor";
        private const string ProxyLogAccumulatorService = "logaccumulator";
        private const string ProxyLogServer = "logserver";
        private const string ProxyPartitionUpdaterService = "partition";
        private const string ProxyPartitionUpdaterServiceReport = "partitionreport";
        private const string ProxyScheduleServer = "scheduler";
    }
}

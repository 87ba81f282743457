#region Using Directives

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.Monitor;
using MivoRia.Common.Server.Service;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Provides utility functions for hawk services and tasks used for application registration and machine authorizations,
	/// feeder servers,...
	/// </summary>
	public static class MachineJobUtility
	{
		#region Constants

		/// <summary>
		/// The auto-install-publishing-server directory name on a remote server (appended to the drive letter and root-path).
		/// </summary>
		public const string AutoInstallPublishingServerDirectoryName		=	"autoinstallpublishingserver";

		/// <summary>
		/// The capture-server directory name on a remote server (appended to the drive letter and root-path).
		/// </summary>
		public const string CaptureServerDirectoryName						=	"captureserver";

		/// <summary>
		/// The file-system-service directory name on a remote server (appended to the drive letter and root-path).
		/// </summary>
		public const string FileSystemServiceDirectoryName					=	"filesystemservice";

		/// <summary>
		/// The log-accumulator-service directory name on a remote server (appended to the drive letter and root-path).
		/// </summary>
		public const string LogAccumulatorServiceDirectoryName				=	"logaccumulatorservice";

		/// <summary>
		/// The log-server directory name on a remote server (appended to the drive letter and root-path).
		/// </summary>
		public const string LogServerDirectoryName							=	"logserver";

		/// <summary>
		/// The partition-report-service directory name on a remote server (appended to the drive letter and root-path).
		/// </summary>
		public const string PartitionReportServiceDirectoryName				=	"partitionreportservice";

		/// <summary>
		/// The partition-updater-service directory name on a remote server (appended to the drive letter and root-path).
		/// </summary>
		public const string PartitionUpdaterServiceDirectoryName			=	"partitionupdaterservice";

		/// <summary>
		/// The schedule-server directory name on a remote server (appended to the drive letter and root-path).
		/// </summary>
		public const string ScheduleServerDirectoryName						=	"scheduleserver";

		/// <summary>
		/// The system-monitor-server directory name on a remote server (appended to the drive letter and root-path).
		/// </summary>
		public const string SystemMonitorServerDirectoryName				=	"systemmonitorserver";

		private const		string											ParameterBreakupFilesByPopulation
																			=	"BreakupFilesByPopulation";
		private const		string											ParameterBreakupFilesByPopulationDescription
																			=	"If set, tests (and eventually possibly folders and products) "
																				+ "will only be fed to the schedulers associated with populations "
																				+ "that these objects are targeting.  Also, loggers and capture servers "
																				+ "will receive a lightweight version of the objects.  "
																				+ "Otherwise, all the tests will be fed to all schedulers.";
		private const		bool											ParameterBreakupFilesByPopulationDefault
																			=	true;
		private const		string											ParameterSkipThisMachineCheck
																			=	"SkipThisMachineCheck";
		private const		string											ParameterSkipThisMachineCheckDescription
																			=	"Specifies whether or not to skip the check to verify whether or not "
																				+ "this machine can run the feeder process.";
		private const		string											ParameterLowPriorityProcessingMaxCpuCoreUtilizationPct
																			=	"LowPriorityProcessingMaxCpuCoreUtilizationPct";
		private const		string											ParameterLowPriorityProcessingMaxCpuCoreUtilizationPctDescription
																			=	"Specifies the maximum percentage of CPU cores a low-priority "
																				+ "processing task can utilize.";
		#endregion

		#region Fields

		/// <summary>
		/// Gets whether to only feed tests (and eventually folders and products) to schedulers
		/// associated with populations that these objects are targeting.  Also, loggers and
		/// capture servers will received a lightweight version of the objects.
		/// </summary>
		public static bool													BreakupFilesByPopulation { get; private set; }
																			=	ParameterBreakupFilesByPopulationDefault;

		/// <summary>
		/// Private implementation for the <see cref="ApplicationMachineId" /> property.
		/// </summary>
		private static int													_applicationMachineId;

		/// <summary>
		/// Private implementation for the <see cref="MachineFlags" /> property.
		/// </summary>
		private static AvailableMachineFlags								_machineFlags;

		/// <summary>
		/// Private implementation for the <see cref="MachineId" /> property.
		/// </summary>
		private static int													_machineId;
		/// <summary>
		/// Default of 25 percent; the limits allow 0 to 100.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits				ParameterLowPriorityProcessingMaxCpuCoreUtilizationPctDefault
																			=	new ConfigParameterIntegerLimits(25, 0, 100);
		private static int													_lowPriorityProcessingMaxCpuCoreUtilizationPct	=   ParameterLowPriorityProcessingMaxCpuCoreUtilizationPctDefault.DefaultInt;

		/// <summary>
		/// Private implementation for <see cref="SkipThisMachineCheck" /> property.
		/// </summary>
		private static bool													_skipThisMachineCheck;

		/// <summary>
		/// Private implementation for <see cref="PartitionTypeBitFlags" /> property.
		/// </summary>
		private static short                                                _partitionTypeBitFlags;

		/// <summary>
		/// Lower-case name of this computer.
		/// </summary>
		private static readonly string										_machineName;

		/// <summary>
		/// Synchronization object for static methods.
		/// </summary>
		private static object												_lockStatic	=	new object();

		#endregion

		#region Constructors

		static MachineJobUtility()
		{
			// The lower-case name is fixed once per process and is used for the case-insensitive
			// match against Machine.Name.
			_machineName						=	Environment.MachineName.ToLowerInvariant();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the id of the row from ApplicationMachine for this application type + machine.
		/// </summary>
		public static int													ApplicationMachineId
		{
			get
			{
				lock (_lockStatic)
					return _applicationMachineId;
			}
			internal set
			{
				lock (_lockStatic)
				{
					_applicationMachineId		=	value;
				}
			}
		}

		
		/// <summary>
		/// Gets whether this particular machine is authorized to process data in the cloud.
		/// </summary>
		public static bool CanProcessCloudRestrictedData
        {
			// Reads the field without the lock, unlike MachineFlags.
			get { return _machineFlags.HasFlag(AvailableMachineFlags.AuthorizedSecureProcessing); }
        }

		/// <summary>
		/// Gets whether this particular machine is enabled for feeder processing when 
		/// 1) the local machine name was found in Machine, and 2) the current
		/// application exists for this machine in ApplicationMachine.
		/// </summary>
		public static bool													IsMachineEnabled
		{
			get
			{
				// Enabled needs both ids above zero, which takes DoQueryThisMachine and
				// DoQueryThisApplicationMachine both succeeding, or the skip setting being on. The
				// skip flag itself is read and written without the lock.
				lock (_lockStatic)
					return _skipThisMachineCheck
							||
							(0 < _machineId && 0 < _applicationMachineId);
			}
		}

		public static int LowPriorityProcessingMaxCpuCoreCount
		{
			get
			{
				// Cores are rounded from the configured percent of ProcessorCount and never go
				// below 1. For example, 8 cores at 25% give 2, 2 cores at 25% give 1 (0.5 rounds
				// to even 0, then clamps to 1), and 0% still gives 1.
				var val = (int) Math.Round(Environment.ProcessorCount * (_lowPriorityProcessingMaxCpuCoreUtilizationPct / 100.0));
				var definitelyAtLeastOne = Math.Max(val, 1);
				return definitelyAtLeastOne;
			}
		}

		/// <summary>
		/// Gets/sets the flags for this computer.
		/// </summary>
		public static AvailableMachineFlags									MachineFlags
		{
			get
			{
				lock (_lockStatic)
					return _machineFlags;
			}
			set
			{
				lock (_lockStatic)
				{
					_machineFlags				=	value;
				}
			}
		}
		
		/// <summary>
		/// Gets the row-id from the Machine table for this computer.
		/// </summary>
		public static int													MachineId
		{
			get
			{
				lock (_lockStatic)
					return _machineId;
			}
			set
			{
				lock (_lockStatic)
				{
					_machineId					=	value;
				}
			}
		}
		
		/// <summary>
		/// Gets the name of the current machine.
		/// </summary>
		public static string												MachineName
		{
			get
			{
				return _machineName;
			}
		}
		
		/// <summary>
		/// Gets the partition type bit flags for this computer.
		/// </summary>
		public static short													PartitionTypeBitFlags
		{
			get
			{
				lock (_lockStatic)
					return _partitionTypeBitFlags;
			}
			set
			{
				lock (_lockStatic)
				{
					_partitionTypeBitFlags		=	value;
				}
			}
		}
		
		/// <summary>
		/// Gets/sets whether or not to skip the check for whether this machine can run
		/// the feeder process.
		/// </summary>
		public static bool													SkipThisMachineCheck
		{
			get
			{
				return _skipThisMachineCheck;
			}
			set
			{
				_skipThisMachineCheck			=	value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Named method to add parameters used to initialize this assembly.
		/// </summary>
		/// <param name="parameters"> The parameter container to add to. </param>
		public static void													AddParameters(ConfigParameterContainer parameters)
		{
			// Each parameter writes its setting straight into the static field through its
			// callback, so values here override the field defaults once the container applies
			// them.
			parameters.Add(															new BoolConfigParameter
																					(
			                    			 											ParameterSkipThisMachineCheck,
				                						 							ParameterSkipThisMachineCheckDescription,
			                    			 											false,
						                    			 							p => _skipThisMachineCheck = p
					                    			 							)
			           	 );
			parameters.Add(															new IntConfigParameter
																					(
					                    			 									ParameterLowPriorityProcessingMaxCpuCoreUtilizationPct,
					                    			 									ParameterLowPriorityProcessingMaxCpuCoreUtilizationPctDescription,
					                    			 									ParameterLowPriorityProcessingMaxCpuCoreUtilizationPctDefault,
					                    			 									val => _lowPriorityProcessingMaxCpuCoreUtilizationPct = val
																					)
			);
			parameters.Add(														    new BoolConfigParameter
																					(
																						ParameterBreakupFilesByPopulation,
																						ParameterBreakupFilesByPopulationDescription,
																						ParameterBreakupFilesByPopulationDefault,
																						value => BreakupFilesByPopulation = value
																					)
			            );
		}
		
		/// <summary>
		/// Gets the remote file path for the specified application in the specified subdirectory.
		/// </summary>
		/// <param name="appType"> Which application's path? </param>
		/// <param name="subdirectory"> The subdirectory of the application. </param>
		/// <returns> The remote file name that can be used to access the specified file. </returns>
		public static string												GetRemoteFilePath
																			(
			AvailableApplicationType											appType,
			string																subdirectory
		)
		{
			// Uses drive 'c' as the default.
			return																GetRemoteFilePath
																				(
																					'c',
																					appType,
																					subdirectory
																				);
		}

		/// <summary>
		/// Gets the remote file path for the specified application in the specified subdirectory.
		/// </summary>
		/// <param name="driveLetter"> The root drive of the network path. </param>
		/// <param name="appType"> Which application's path? </param>
		/// <param name="subdirectory"> The subdirectory of the application. </param>
		/// <returns> The remote file name that can be used to access the specified file. </returns>
		public static string												GetRemoteFilePath(char driveLetter,
																							AvailableApplicationType appType,
						                                      													   string subdirectory)
		{
			string															baseName;
			switch (appType)
			{
				case AvailableApplicationType.AutoInstallPublishingServer:
					baseName												=	string.Format(
					                                																		System.Globalization.CultureInfo.InvariantCulture,
							                                                										"{0}\\{1}",
							                                                										"tools",
							                                                										AutoInstallPublishingServerDirectoryName
						                                                										);
					break;
				case AvailableApplicationType.CaptureServer:					
					baseName												=	string.Format(
					                                																		System.Globalization.CultureInfo.InvariantCulture,
							                                                										"{0}\\{1}",
							                                                										"hawk",
							                                                										CaptureServerDirectoryName
						                                                										);
					break;
				case AvailableApplicationType.FileSystemService:				
					baseName												=	string.Format(
					                                																		System.Globalization.CultureInfo.InvariantCulture,
							                                                										"{0}\\{1}",
							                                                										"tools",
							                                                										FileSystemServiceDirectoryName
						                                                										);
					break;
				case AvailableApplicationType.LogAccumulatorService:			
					baseName												=	string.Format(
					                                																		System.Globalization.CultureInfo.InvariantCulture,
							                                                										"{0}\\{1}",
							                                                										"hawk",
							                                                										LogAccumulatorServiceDirectoryName
						                                                										);
					break;
				case AvailableApplicationType.LogServer:						
					baseName												=	string.Format(
					                                																		System.Globalization.CultureInfo.InvariantCulture,
							                                                										"{0}\\{1}",
							                                                										"hawk",
							                                                										LogServerDirectoryName
						                                                										);
					break;
				case AvailableApplicationType.PartitionReportService:			
					baseName												=	string.Format(
					                                																		System.Globalization.CultureInfo.InvariantCulture,
							                                                										"{0}\\{1}",
							                                                										"hawk",
							                                                										PartitionReportServiceDirectoryName
						                                                										);
					break;
				case AvailableApplicationType.PartitionUpdaterService:			
					baseName												=	string.Format(
					                                																		System.Globalization.CultureInfo.InvariantCulture,
							                                                										"{0}\\{1}",
							                                                										"hawk",
							                                                										PartitionUpdaterServiceDirectoryName
						                                                										);
					break;
				case AvailableApplicationType.ScheduleServer:					
					baseName												=	string.Format(
					                                																		System.Globalization.CultureInfo.InvariantCulture,
							                                                										"{0}\\{1}",
									                                                								"hawk",
							                                                										ScheduleServerDirectoryName
						                                                										);
					break;
				case AvailableApplicationType.SystemMonitorServer:				
					baseName												=	string.Format(
					                                																		System.Globalization.CultureInfo.InvariantCulture,
							                                                										"{0}\\{1}",
							                                                										"hawk",
							                                                										SystemMonitorServerDirectoryName
						                                                										);
					break;
				// Any type without a directory mapping here is rejected, so adding a new
				// application type means adding a case.
				default:														throw new ArgumentException("The 'appType' is invalid.  Please specify a valid application-type.");
			}
			
			// The result has the form "<drive>:\meldalor\<group>\<dir>\<subdirectory>", e.g. 'c',
			// LogServer, "bin" gives "c:\meldalor\hawk\logserver\bin". A null subdirectory leaves
			// a trailing backslash.
			return																string.Format(
																					System.Globalization.CultureInfo.InvariantCulture,
				                                                        			"{0}:\\meldalor\\{1}\\{2}",
				                                                        			driveLetter,
				                                                        			baseName,
				                                                        			subdirectory
			                                                    				);
		}
		
		/// <summary>
		/// Gets the remote path and file name of the specified file name for the specified
		/// application in the specified subdirectory.
		/// </summary>
		/// <param name="fileName"> The name of the file. </param>
		/// <param name="appType"> Which application's file path? </param>
		/// <param name="subdirectory"> The subdirectory of the application. </param>
		/// <returns> The remote file name that can be used to access the specified file. </returns>
		public static string												GetRemoteFilePathName(
																					string											fileName,
																					AvailableApplicationType						appType,
																					string											subdirectory
																				)
		{
			return																string.Format(
																					System.Globalization.CultureInfo.InvariantCulture,
				                                                        			"{0}\\{1}",
																					GetRemoteFilePath(
																						appType,
																						subdirectory
						                                    						),
				                                                        			fileName
			                                    							);
		}
		
		/// <summary>
		/// Gets the remote path and file name of the specified file name for the specified
		/// application in the specified subdirectory.
		/// </summary>
		/// <param name="driveLetter"> The root drive of the network path. </param>
		/// <param name="fileName"> The name of the file. </param>
		/// <param name="appType"> Which application's file path? </param>
		/// <param name="subdirectory"> The subdirectory of the application. </param>
		/// <returns> The remote file name that can be used to access the specified file. </returns>
		public static string												GetRemoteFilePathName(
																					char               driveLetter,
																					string											fileName,
																					AvailableApplicationType						appType,
																					string											subdirectory
																				)
		{
			return																string.Format(
																					System.Globalization.CultureInfo.InvariantCulture,
				                                                        			"{0}\\{1}",
																					GetRemoteFilePath(
																						driveLetter,
																						appType,
																						subdirectory
						                                    						),
				                                                        			fileName
			                                    							);
		}

		/// <summary>
		/// Gets whether or not this machine is registered in the Machine database table.
		/// </summary>
		/// <param name="log"> Where to log to. </param>
		/// <param name="context"> The database connection to use. </param>
		/// <returns> Whether this machine was found in the Machine database table. </returns>
		public static bool													DoQueryThisMachine(
																					ILogger								log,
																					HawkDataContext						context
																				)
		{
            return DoQueryThisMachine(log, context, null);
		}

		/// <summary>
		/// Gets whether or not this machine is registered in the Machine database table.
		/// </summary>
		/// <param name="log"> Where to log to. </param>
		/// <param name="context"> The database connection to use. </param>
		/// <param name="dictionaryMachines">Dictionary of feeder machines.</param>
		/// <returns> Whether this machine was found in the Machine database table. </returns>
		public static bool													DoQueryThisMachine(
																					ILogger								log,
																					HawkDataContext						context,
																					IDictionary<int, FeederMachine>     dictionaryMachines
																				)
		{
			var returnValue													=	true;
			var addToMachineDictionary										=	dictionaryMachines != null;
			
			// When the skip setting is on and there is no dictionary to fill, the database is not
			// read and the result is true. The stored ids then stay as they were.
			if (!_skipThisMachineCheck || addToMachineDictionary)
			{
				LoggerTimer													timer	=	new LoggerTimer(
																						log
																					);
				var machines													=	context.Machine;
                // The command timeout is set on the shared context and stays set for later
                // commands on it.
                context.CommandTimeout                                          =   120;
				var machinesEnabled												=	machines.Where(c => c.StatusTypeId == (int)IsEnabledBit.Yes);
			
			    // Rows are read while the query streams. Without a dictionary the loop stops at
			    // the first local match. With one it reads every enabled machine and replaces
			    // entries by Id, so several calls with the same dictionary keep the last copy.
			    foreach (var machine in machinesEnabled)
				{
					// A row counts as this computer when its Name equals the lower-case machine
					// name, ignoring case, or when the IP-address check accepts it.
					var isLocalMachine										=	string.Equals(machine.Name, _machineName, StringComparison.OrdinalIgnoreCase)
                                                                                    || MonitorNetworkData.IsIPAddressMatch(machine.Name);
					
					if (isLocalMachine)
					{
						lock (_lockStatic)
						{
                            _machineId						=	machine.Id;
                            // A null PartitionTypeBitFlags is stored as 0.
                            _partitionTypeBitFlags			=	machine.PartitionTypeBitFlags.GetValueOrDefault();
						}
					
						timer.Counter						=	1;
					
						if (!addToMachineDictionary)
							break;
					}
					if (addToMachineDictionary)
						dictionaryMachines[machine.Id]      =	new FeederMachine(machine);
				}
				
				// No enabled row matched, so ids and flags from an earlier call are cleared. That
				// drops IsMachineEnabled to false unless the skip setting is on.
				if (timer.Counter == 0)
				{
					lock (_lockStatic)
					{
						if (0 < _machineId)
						{
							_machineId					=	0;
							_partitionTypeBitFlags      =   0;
						}
					}
				}
				
				timer.Stop();
				// The counter is 1 only when a local row was found, so the result reports the
				// match, not whether any machines were loaded.
				returnValue														=	0 < timer.Counter;
			}
			return																returnValue;
		}

		/// <summary>
		/// Gets whether or not this machine is registered and authorized via the ApplicationMachine
		/// database table.
		/// </summary>
		/// <param name="log"> Where to log to. </param>
		/// <param name="context"> The database connection to use. </param>
		/// <param name="appType"> Check for which application type? </param>
		/// <returns> Whether this machine is authorized for the specified application. </returns>
		public static bool													DoQueryThisApplicationMachine(
																					ILogger								log,
																					HawkDataContext						context,
																					AvailableApplicationType			appType
																				)
		{
			var															returnValue	=	true;
			
			// With the skip setting on, this returns true without a query and leaves
			// ApplicationMachineId as it was.
			if (!_skipThisMachineCheck)
			{
				LoggerTimer													timer		=	new LoggerTimer(
																							log
																						);
				var															appMachines	=	context.ApplicationMachine;
				// The filter uses the MachineId stored by DoQueryThisMachine, so that must run
				// first. With MachineId still 0, nothing is likely to match unless a row has
				// MachineId 0.
				var															appMachinesAuthorized
																						=	appMachines.Where(
																								c =>
																										c.MachineId == _machineId
																										&&
																										c.ApplicationTypeId == (int)appType
																										&&
																										c.StatusTypeId == (int)IsEnabledBit.Yes
																							);
			
				foreach (var appMachine in appMachinesAuthorized)
				{
					// Remember the ID to this machine+application-type
					ApplicationMachineId									=	appMachine.Id;
					
					// Done.
					timer.Counter											=	1;
					// Only the first enabled match is used. If more than one row matches, which
					// one is used depends on the order the database returns them in.
					break;
				}
				
				// This machine is not authorized, so remember that
				if (timer.Counter == 0 && 0 < ApplicationMachineId)
					ApplicationMachineId									=	0;
				
				// Done.
				timer.Stop();
				returnValue													=	0 < timer.Counter;
			}
			
			return																returnValue;
		}
		
		/// <summary>
		/// Gets all machines and returns them in the given dictionary as a list, indexed by the
		/// ID's.
		/// </summary>
		/// <param name="log"> Where to log to. </param>
		/// <param name="context"> The database connection to use. </param>
		/// <param name="dictionaryMachines"> The receives dictionary of all the machines in the current table. </param>
		/// <returns> Whether this machine is authorized for the specified application. </returns>
		public static bool													DoQueryAllMachines(
																					ILogger								log,
																					HawkDataContext								context,
																					ref Dictionary<int, Machine>		dictionaryMachines
																				)
		{
			var															timer		=	new LoggerTimer(
																							log
																						);
			var															returnCount	=	0;
			var															machines	=	context.Machine;
			var															machineEnabled
																					=	machines.Where(
																							c => c.StatusTypeId == (int)IsEnabledBit.Yes
																						);

			// A null dictionary is replaced through ref, and an existing one is cleared first. Add
			// throws if the query returns the same Id twice.
			if (dictionaryMachines == null)
				dictionaryMachines												=	new Dictionary<int, Machine>(
																						101
																					);
			else
				dictionaryMachines.Clear();
			
			foreach (var machine in machineEnabled)
			{
				dictionaryMachines.Add(
					machine.Id,
					machine
				);
				++returnCount;
			}
			
			timer.Counter												=	returnCount;
			timer.Stop();
			// True only when at least one enabled machine was found.
			var														returnValue	=	0 < returnCount;
			return																returnValue;
		}
		
		/// <summary>
		/// Gets all machines and returns them in the given dictionary as a list, indexed by the
		/// ID's.
		/// </summary>
		/// <param name="log"> Where to log to. </param>
		/// <param name="context"> The database connection to use. </param>
		/// <param name="appType"> Which application's machines to get? </param>
		/// <param name="dictionaryMachines"> All machines. </param>
		/// <param name="listMatchingMachines"> Returns the list of valid machines </param>
		/// <param name="dictionaryAppMachineIdToMachineId"> (Optional) return value containing
		/// a dictionary of application-machine IDs to matching machine IDs. </param>
		/// <returns> Whether this machine is authorized for the specified application. </returns>
		public static bool													DoQueryApplicationMachines(
																					ILogger								log,
																					HawkDataContext								context,
																					AvailableApplicationType			appType,
																					IDictionary<int, Machine>			dictionaryMachines,
																					ref List<Machine>					listMatchingMachines,
																					IDictionary<int, int>				dictionaryAppMachineIdToMachineId
																				)
		{
			// The machines dictionary has to come from DoQueryAllMachines or a similar call,
			// because rows whose MachineId is not in it are skipped.
			if (dictionaryMachines == null)										throw new ArgumentNullException("dictionaryMachines");
			
			var															timer		=	new LoggerTimer(
																							log,
																							string.Format(
																								"(app-type={0})",
																									appType
																							)
																						);
			Machine														machine;
			var															returnCount	=	0;
			var															addDictionary
																					=	dictionaryAppMachineIdToMachineId != null;
			var															applicationMachines
																					=	context.ApplicationMachine;
			var															machines	=	applicationMachines.Where(
																							c =>
																									c.ApplicationTypeId == (int)appType
																									&&
																									c.StatusTypeId == (int)IsEnabledBit.Yes
																						);
		
			// Prepare the containers for population
			if (listMatchingMachines == null)
				listMatchingMachines											=	new List<Machine>(
																						dictionaryMachines.Count + 1
	                                                                                );
			else
				listMatchingMachines.Clear();
			if (addDictionary)
				dictionaryAppMachineIdToMachineId.Clear();
			
			// Query the machines registered as feeder master servers
			foreach (var machine1 in machines)
			{
				// The shared Machine object from the dictionary is changed in place, so a drive
				// letter from one application type stays on it for later calls with other types.
				if (dictionaryMachines.TryGetValue(machine1.MachineId, out machine))
				{
					// Get the drive letter we have on the container...
					if (machine1.RootDirectoryDriveLetter.HasValue)
						machine.RootDirectoryDriveLetter						=	machine1.RootDirectoryDriveLetter;
					
					// Add this machine to the list
					listMatchingMachines.Add(machine);
				
					// Done.
					++returnCount;
				}
				// The app-machine-id map is filled for every enabled row, including rows whose
				// machine was not in the dictionary. Add throws on a duplicate Id.
				if (addDictionary)
					dictionaryAppMachineIdToMachineId.Add(
						machine1.Id,
						machine1.MachineId
					);
			}
			
			timer.Counter												=	returnCount;
			timer.Stop();
			var														returnValue	=	0 < returnCount;
			return																returnValue;
		}

		/// <summary>
		/// Gets the application parameter ID of the specified application parameter.
		/// </summary>
		/// <param name="log"> Where to log to. </param>
		/// <param name="context"> The database connection to use. </param>
		/// <param name="appType"> Which application to query for? </param>
		/// <param name="appParameterKey"> Which parameter to query for? </param>
		/// <param name="appParameterId"> Returns the database ID. </param>
		/// <returns> Whether the parameter was found. </returns>
		public static bool													DoQueryApplicationParameter(
																					ILogger								log,
																					HawkDataContext								context,
																					AvailableApplicationType			appType,
																					string												appParameterKey,
																					ref int												appParameterId
																				)
		{
			bool														returnValue;
			
			// A positive appParameterId is taken as already resolved, and the query runs only when
			// it is zero or negative.
			if (0 < appParameterId)
				returnValue													=	true;
			else
			{
				var															timer			=	new LoggerTimer(
																								log,
																								string.Format(
																									"(app-type={0}, parameter-key=\"{1}\")",
																										appType,
																										appParameterKey
																								)
																							);
				var															appParameters	=	context.ApplicationParameter;
				var															appParameter	=	appParameters.Where(
																								c =>
																										c.StatusTypeId == (int)IsEnabledBit.Yes
																										&&
																										c.ApplicationTypeId == (byte)appType
																										&&
																										c.ParameterKey == appParameterKey
																							);

				foreach (var param in appParameter)
				{
					// Save the ID
					timer.Counter											=	1;
					appParameterId											=	param.Id;
					break;
				}
				timer.Stop();
				// Success depends on the id, so a parameter that is not found leaves the caller's
				// value unchanged and returns false.
				returnValue													=	0 < appParameterId;
			}
			return																returnValue;
		}
		
		/// <summary>
		/// Gets all application parameters and returns them in the given dictionary as a list, indexed by the
		/// IDs.
		/// </summary>
		/// <param name="log"> Where to log to. </param>
		/// <param name="context"> The database connection to use. </param>
		/// <param name="appType"> Which application to query for? </param>
		/// <param name="dictionaryAppParameterIdToParameterKey"> Returns dictionary of application parameters. </param>
		/// <param name="dictionaryAppParameterIdToParameterValue"> Returns dictionary of application parameters. </param>
		/// <returns> Whether the parameter was found. </returns>
		public static bool													DoQueryApplicationParameters(
																					ILogger								log,
	                													            HawkDataContext						context,
																					AvailableApplicationType			appType,
																					ref Dictionary<int, string>							dictionaryAppParameterIdToParameterKey,
																					ref Dictionary<int, string>							dictionaryAppParameterIdToParameterValue
																				)
		{
			var															timer			=	new LoggerTimer(
																							log,
																							string.Format(
																								"(app-type={0})",
																									appType
																							)
																						);
			var															returnCount		=	0;
			var                                                             appParameters   =   context.ApplicationParameter;
            // Like the machine query, this changes the timeout on the shared context for later
            // commands.
            context.CommandTimeout                                          =   60;
			var															setForAppType	=	appParameters.Where(
																							c =>
																									c.StatusTypeId == (int)IsEnabledBit.Yes
																									&&
																									c.ApplicationTypeId == (byte)appType
																						);

			// Prepare the containers for population
			if (dictionaryAppParameterIdToParameterKey == null)
				dictionaryAppParameterIdToParameterKey							=	new Dictionary<int, string>(31);
			else
				dictionaryAppParameterIdToParameterKey.Clear();
			if (dictionaryAppParameterIdToParameterValue == null)
				dictionaryAppParameterIdToParameterValue						=	new Dictionary<int, string>(31);
			else
				dictionaryAppParameterIdToParameterValue.Clear();
			
			// Fetch all parameters enabled
			foreach (var appParam in setForAppType)
			{
				// Save in the dictionaries
				++returnCount;
				// Both dictionaries are keyed by the same parameter Id, so the key and value for
				// one parameter share one Id.
				dictionaryAppParameterIdToParameterKey.Add(
					appParam.Id,
					appParam.ParameterKey
				);
				dictionaryAppParameterIdToParameterValue.Add(
					appParam.Id,
					appParam.ParameterValue
				);
			}

			timer.Counter												=	returnCount;
			timer.Stop();
			var                                                             returnValue     =   0 < returnCount;
			return																returnValue;
		}

		/// <summary>
		/// Validates a job setup for feeder machine.
		/// </summary>
		/// <param name="job">The job to validate.</param>
		/// <param name="feederMachineJob">The machine with which to validate.</param>
		/// <returns>If job is valid.</returns>
		public static bool ValidateFeederJob(
			Job           job,
			FeederMachineJob feederMachineJob = null )
		{
			// A null feederMachineJob counts as enabled, so the result then depends only on
			// IsMachineEnabled.
			var ret = IsMachineEnabled && ( feederMachineJob == null || feederMachineJob.IsEnabled );

			if ( !ret )
			{
				// When disabled, the job is polled every 30 seconds until a feeder job has
				// finished its first feed. Jobs that are not feeders always get 30 seconds.
				if ( !( job is FeederJob feeder ) || !feeder.IsFirstFeedComplete )
					job.RunFrequencySec = 30;
			}

			else if ( !job.DoesRunFrequencySecMatchPrevious )
				job.RunFrequencySec = job.RunFrequencySecPrevious;

			return ret;
		}
		
		/// <summary>
		/// Collects IP addresses together and converts them into HTML anchor links.
		/// </summary>
		/// <param name="app">App type and port identifier</param>
		/// <param name="urlList">A list of IP addresses, comma-separated.</param>
		/// <param name="separator">The separating character (space, comma, etc.)</param>
		/// <returns>String with HTML anchor links</returns>
		public static string GetApplicationMonitoringLinkUrlsFromSeparatedList(
			Tuple<string, int?> app,
			string urlList,
			char separator = ','
			)
		{
			var anchorsB = new StringBuilder();
			
			foreach (var anchor in EnumerateMonitoringLinkUrlsFromSeparatedList(
				         app,
				         urlList,
				         separator
			         ))
			{
				// Anchors are joined with ", ", whatever separator the input used.
				if (anchorsB.Length > 0)
					anchorsB.Append(", ");
				anchorsB.Append(anchor);
			}

			return anchorsB.ToString();
		}
		
		/// <summary>
		/// Collects IP addresses together and converts them into HTML anchor links.
		/// </summary>
		/// <param name="app">App type and port identifier</param>
		/// <param name="urlList">A list of IP addresses, comma-separated.</param>
		/// <param name="separator">The separating character (space, comma, etc.)</param>
		/// <returns>String with HTML anchor links</returns>
		public static IEnumerable<string> EnumerateMonitoringLinkUrlsFromSeparatedList(
			Tuple<string, int?> app,
			string urlList,
			char separator = ','
			)
		{
			// An empty or whitespace list gives no links. Empty entries between separators still
			// produce an anchor with an empty text.
			if (string.IsNullOrWhiteSpace(urlList)) yield break;
			
			foreach (var addr in urlList.Split(separator))
			{
				var trimmedAddr = addr.Trim();
				// Each address gets the plain query link with no status page and the default URL
				// form.
				var url = GetApplicationMonitoringLinkUrlFromIP(
					app,
					false,
					trimmedAddr,
					null
				);
				
				// Create an anchor
				yield return HtmlUtility.Anchor(url, trimmedAddr);
			}
		}

		/// <summary>
		/// Provides an HTML link to a named monitor for the service.
		/// </summary>
		/// <param name="app">application type information</param>
		/// <param name="ip">IP address or null for localhost by default.</param>
		/// <param name="monitoringLinkUrl">The application's link URL. null by default (internal default)</param>
		/// <param name="goToMachineStatusPage">action</param>
		/// <returns>URL to the monitoring service.</returns>
		public static string GetApplicationMonitoringLinkUrlFromIP(
			Tuple<string, int?> app,
			bool goToMachineStatusPage,
			string ip = null,
			string monitoringLinkUrl = null
			)
		{
			return goToMachineStatusPage 
				? GetApplicationMonitoringLinkUrlFromIP(
					app,
					"status",
					null, 
					ip,
					monitoringLinkUrl) 
				: GetApplicationMonitoringLinkUrlFromIP(
					app,
					null,
					null,
					ip,
					monitoringLinkUrl
				);
		}
		
		/// <summary>
		/// Provides an HTML link to a named monitor for the service.
		/// </summary>
		/// <param name="app">App type and optional port number</param>
		/// <param name="specificMonitorQuery">The monitor query name.  For a web server, choose "webserverwatcher", "webiissite", "webiissitessl", "systemstat".</param>
		/// <param name="parameters">Key, value pairs in a dictionary, or null for default (no parameters)</param>
		/// <param name="ip">IP address or null for localhost by default.</param>
		/// <param name="monitoringLinkUrl">The application's link URL. null by default (internal default)</param>
		/// <returns>URL to the monitoring service.</returns>
		public static string GetApplicationMonitoringLinkUrlFromIP(
			Tuple<string,int?> app,
			string specificMonitorQuery = null,
			IEnumerable<KeyValuePair<string, string>> parameters = null, 
			string ip = null, string monitoringLinkUrl = null )
		{
			// A null app gives a null URL instead of an exception. A null Item1 with no port would
			// still throw at StartsWith.
			if(app == null) return null;
			
			var ipAddress = string.IsNullOrEmpty( ip ) ? "localhost" : ip;
			var appType = app.Item1;
			var portNum = app.Item2;
        
			// Only the by-name form gets a path prefix: with no port, a type not starting with
			// "auto" goes under "hawk", so "log" gives "/hawklogserver/..." and
			// "autoinstallpublishing" gives "/autoinstallpublishingserver/...". With a port the
			// prefix is empty and unused.
			var subdir = portNum.HasValue || appType.StartsWith("auto") ? string.Empty : "hawk";
			var uriScheme = Uri.UriSchemeHttp;
			var sVersion = "web";
			if (Uri.TryCreate(
				ipAddress,
				UriKind.Absolute,
				out var uri))
			{
				uriScheme = uri.Scheme;
				ipAddress = uri.Host;
				sVersion = uriScheme == Uri.UriSchemeHttps ? "webs" : sVersion;
			}
			
			// Build up the URls...
			if (string.IsNullOrEmpty(monitoringLinkUrl))
			{
				if(portNum.HasValue)
					monitoringLinkUrl =
                        $"{uriScheme}://{ipAddress}:{portNum.Value}/monitorservice/{sVersion}/query";
				else
					monitoringLinkUrl =
                        $"{uriScheme}://{ipAddress}/{subdir}{appType}server/monitorservice.svc/{sVersion}/query";
			}
			
			// Go to a specific query?
			if (!string.IsNullOrWhiteSpace(specificMonitorQuery))
				monitoringLinkUrl = monitoringLinkUrl + "?name=" + specificMonitorQuery;
			
			// Add parameters
			if (parameters != null && parameters.Any())
			{
				monitoringLinkUrl += "&parameters=";
				// The sequence is read up to three times (Any, First, Skip), so a lazy source is
				// enumerated again each time.
				var first = parameters.First();
				monitoringLinkUrl = monitoringLinkUrl + first.Key + "," + first.Value;
				foreach(var p in parameters.Skip(1))
					monitoringLinkUrl = monitoringLinkUrl + "|" + p.Key + "," + p.Value;
			}
			
			return monitoringLinkUrl;
		}
		
		/// <summary>
		/// Returns a URL for a particular monitor name without any parameters.
		/// </summary>
		/// <param name="url"></param>
		/// <param name="feederName"></param>
		/// <returns></returns>
		public static string GetFeederLink(string url, string feederName)
		{
			// Return URL to that feeder
			// Access directly: "http://<server+port>/monitorservice/web/query/?name=feeder-daily-deployment"
			return url + "?name=" + feederName;
		}

		/// <summary>
		/// Returns a URL for a particular monitor name while setting the "id" parameter to the given integer value.
		/// </summary>
		/// <param name="url"></param>
		/// <param name="feederName"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public static string GetFeederObjectLink(string url, string feederName, int id)
		{
			// Return URL to that feeder
			// Access directly: "http://<server+port>/monitorservice/web/query/?name=feeder-daily-deployment&parameters=id=113954
			return url + "?name=" + feederName + "&parameters=id=" + id;
		}
		#endregion
	}
}

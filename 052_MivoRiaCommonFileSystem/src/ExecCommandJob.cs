namespace MivoRia.Common.FileSystem {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using MivoRia.Common.Core.Configuration;
	using MivoRia.Common.Core.IO;
	using MivoRia.Common.Core.Monitor;
	using MivoRia.Common.Core.Threading;
	using MivoRia.Common.Core.Utility;
	using MivoRia.Common.Core.Web;
	using MivoRia.Common.Interfaces.Core;

	/// <summary>
	/// ExecCommandJob.
	/// </summary>
	public class ExecCommandJob : ListJob<ExecCommandRequest>, IMonitorQuery {
		#region Constants

		/// <summary>
		/// Name of the class.
		/// </summary>
		public const String ClassName = "ExecCommandJob";

		/// <summary>
		/// Result-list cache file; an older copy at the root directory is migrated in Initialize.
		/// </summary>
		private const String CacheFileName						= "exec_command_cache.dat.gz";
		private const Byte CurrentFileVersion					= 1;
		/// <summary>
		/// Separate file holding pending queue entries so they survive a restart.
		/// </summary>
		private const String CacheFileNameQueue					= "exec_command_queue_cache.dat.gz";
		private const String ParameterIntraFinishPendingMsiSleepSec	= "ExecCommandIntraFinishPendingMsiSleepSec";
		private const String ParameterIntraFinishPendingMsiSleepSecDescription = "Specifies the #-of-seconds to sleep between uninstalling and installing a service from the 'FinishPendingMsi' command.";
		/// <summary>
		/// Limits read as default, minimum, maximum; e.g. default 5 seconds within 5..30.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterIntraFinishPendingMsiSleepSecLimits = new ConfigParameterIntegerLimits ( 5, 5, 30 );
		private const String ParameterMaxAgeSec					= "ExecCommandMaxAgeSec";
		private const String ParameterMaxAgeSecDescription		= "Specifies the max-age (in seconds) before aging out an exec-command in the queue.";
		/// <summary>
		/// Default one day, allowed one hour up to seven days.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits ( 86400, 3600, 604800 );
		private const String ParameterMaxCommandTimeSec			= "ExecCommandMaxCommandTimeSec";
		private const String ParameterMaxCommandTimeSecDescription = "Specifies the max-time (in seconds) before timing out on an exec-command.";
		internal static readonly ConfigParameterIntegerLimits ParameterMaxCommandTimeSecLimits = new ConfigParameterIntegerLimits ( 15, 5, 30 );
		private const String ParameterMaxQueueSize				= "ExecCommandMaxQueueSize";
		private const String ParameterMaxQueueSizeDescription	= "Specifies the max-#-of-exec-command requests to queue before preventing the exec-command from running.";
		/// <summary>
		/// Default 10 queued commands, allowed 1..100; Enqueue refuses new requests once this count
		/// is reached.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterMaxQueueSizeLimits = new ConfigParameterIntegerLimits ( 10, 1, 100 );
		private const String ParameterMaxStats					= "ExecCommandMaxStats";
		private const String ParameterMaxStatsDescription		= "Specifies the max-#-of-exec-command results to cache in memory, for monitoring / diagnostic purposes.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxStatsLimits = new ConfigParameterIntegerLimits ( 100, 50, 1000 );
		private const String ParameterRestartServiceSleepSec	= "ExecCommandRestartServiceSleepSec";
		private const String ParameterRestartServiceSleepSecDescription = "Specifies the #-of-seconds to sleep between stopping & restarting a service.";
		internal static readonly ConfigParameterIntegerLimits ParameterRestartServiceSleepSecLimits = new ConfigParameterIntegerLimits ( 15, 5, 30 );

		#endregion
		#region Fields

		private static ExecCommandJob _instance;
		private static Object _lockObject = new Object ( );
		private Object _lockQueue = new Object ( );
		private Queue<ExecCommandRequest> _queue = new Queue<ExecCommandRequest> ( );
		private static Int32 _intraPendingInstallMsiSleepSec = ParameterIntraFinishPendingMsiSleepSecLimits.DefaultInt;
		private static Int32 _maxAgeSec = ParameterMaxAgeSecLimits.DefaultInt;
		private static Int32 _maxCommandTimeSec = ParameterMaxCommandTimeSecLimits.DefaultInt;
		private static Int32 _maxQueueSize = ParameterMaxQueueSizeLimits.DefaultInt;
		private static Int32 _maxStats = ParameterMaxStatsLimits.DefaultInt;
		private static Int32 _restartServiceSleepSec = ParameterRestartServiceSleepSecLimits.DefaultInt;
		private TimeSpan _spanTooOld;

		#endregion
		#region Constructors

		/// <summary>
		/// The base list keeps at most 100 results in the versioned cache file under the cache
		/// directory; the age window is fixed here, so a later change to the max-age setting only
		/// applies once a new instance exists.
		/// </summary>
		private ExecCommandJob ( ) : base ( CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, 100 ) {
			// Built from whole seconds, e.g. the default 86400 gives a one-day window before a
			// queued command expires.
			_spanTooOld = new TimeSpan ( 0, 0, _maxAgeSec );
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets the intra pending installation MSI sleep in seconds.
		/// </summary>
		/// <value>
		/// The intra pending installation MSI sleep in seconds.
		/// </value>
		public static Int32 IntraPendingInstallMsiSleepSec { get { return _intraPendingInstallMsiSleepSec; } }

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>
		/// The instance.
		/// </value>
		public static ExecCommandJob Instance { get { return _instance; } }

		/// <summary>
		/// Gets the max command time in seconds.
		/// </summary>
		/// <value>
		/// The max command time in seconds.
		/// </value>
		public static Int32 MaxCommandTimeSec { get { return _maxCommandTimeSec; } }

		/// <summary>
		/// Gets the restart service sleep in seconds.
		/// </summary>
		/// <value>
		/// The restart service sleep in seconds.
		/// </value>
		public static Int32 RestartServiceSleepSec { get { return _restartServiceSleepSec; } }

		/// <summary>
		/// Gets the queue count.
		/// </summary>
		/// <value>
		/// The queue count.
		/// </value>
		public Int32 CountQueue { get { lock ( _lockQueue ) { return _queue.Count; } } }

		/// <summary>
		/// Gets the name of the old file path.
		/// </summary>
		/// <value>
		/// The name of the old file path.
		/// </value>
		public String FilePathNameOld { get { return FileUtility.ConcatenateDirectoryAndFile ( FileUtility.RootDirectory, CacheFileName ); } }

		/// <summary>
		/// Gets the name of the queue file path.
		/// </summary>
		/// <value>
		/// The name of the queue file path.
		/// </value>
		public String FilePathNameQueue { get { return FileUtility.ConcatenateDirectoryAndFile ( FileUtility.DirectoryCache, CacheFileNameQueue ); } }

		/// <summary>
		/// Gets the name of the formal file path.
		/// </summary>
		/// <value>
		/// The name of the formal file path.
		/// </value>
		public String FilePathNameQueueOld { get { return FileUtility.ConcatenateDirectoryAndFile ( FileUtility.RootDirectory, CacheFileNameQueue ); } }

		/// <summary>
		/// Gets the monitor description.
		/// </summary>
		/// <value>
		/// The monitor description.
		/// </value>
		public String MonitorDescription { get { return "Displays the most recent set of remote commands executed on the machine via the 'FileSystemService'."; } }

		/// <summary>
		/// Gets the name of the monitor.
		/// </summary>
		/// <value>
		/// The name of the monitor.
		/// </value>
		public String MonitorName { get { return "exec-command"; } }

		#endregion
		#region Functions

		#region Static Functions

		/// <summary>
		/// Adds the parameters.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public static void AddParameters ( ConfigParameterContainer parameters ) {
			ConfigParameter cp;

			cp	= new ConfigParameter ( ParameterIntraFinishPendingMsiSleepSec, ParameterIntraFinishPendingMsiSleepSecDescription, ParameterIntraFinishPendingMsiSleepSecLimits );
			// Each handler copies the new value into a static field, so a change takes effect on
			// the next read without restarting the job.
			cp.OnSetValue += ( sender, e ) => { _intraPendingInstallMsiSleepSec = ( ( ConfigParameter ) sender ).ValueInt; };
			parameters.Add ( cp );

			cp	= new ConfigParameter ( ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits );
			cp.OnSetValue += ( sender, e ) => { _maxAgeSec = ( ( ConfigParameter ) sender ).ValueInt; };
			parameters.Add ( cp );

			cp	= new ConfigParameter ( ParameterMaxCommandTimeSec, ParameterMaxCommandTimeSecDescription, ParameterMaxCommandTimeSecLimits );
			cp.OnSetValue += ( sender, e ) => { _maxCommandTimeSec = ( ( ConfigParameter ) sender ).ValueInt; };
			parameters.Add ( cp );

			cp	= new ConfigParameter ( ParameterMaxQueueSize, ParameterMaxQueueSizeDescription, ParameterMaxQueueSizeLimits );
			cp.OnSetValue += ( sender, e ) => { _maxQueueSize = ( ( ConfigParameter ) sender ).ValueInt; };
			parameters.Add ( cp );

			cp	= new ConfigParameter ( ParameterMaxStats, ParameterMaxStatsDescription, ParameterMaxStatsLimits );
			cp.OnSetValue += ( sender, e ) => { _maxStats = ( ( ConfigParameter ) sender ).ValueInt; };
			parameters.Add ( cp );

			cp	= new ConfigParameter ( ParameterRestartServiceSleepSec, ParameterRestartServiceSleepSecDescription, ParameterRestartServiceSleepSecLimits );
			cp.OnSetValue += ( sender, e ) => { _restartServiceSleepSec = ( ( ConfigParameter ) sender ).ValueInt; };
			parameters.Add ( cp );
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		/// <returns>
		/// ExecCommandJob value.
		/// </returns>
		/// <exception cref="SingletonAlreadyInitializedException">$Instance is already non-null.</exception>
		public static ExecCommandJob Init ( ) {
			// Guards against two threads racing to create the singleton; a second call always
			// throws rather than returning the existing instance.
			lock ( _lockObject ) {
				if ( _instance == null ) {
					_instance = new ExecCommandJob ( );
					// Registers with the monitor so the exec-command page can be queried.
					MonitorQuerySingleton.Instance.Add ( _instance );
				} else {
					throw new SingletonAlreadyInitializedException ( ClassName );
				}
			}

			return _instance;
		}

		#endregion

		/// <summary>
		/// Does work.
		/// </summary>
		/// <returns>
		/// True - iterate again immediately..
		/// </returns>
		public override Boolean DoWork ( ) {
			var log			= Log;
			ExecCommandRequest	cmd				= null;

			// Old batch files are removed once per run, before any queued command executes.
			if ( IsFirstIteration ) {
				ExecCommandRequest.CleanupOldCommandBatchFiles ( );
				IsFirstIteration	= false;
			}

			for ( ; ; ) {
				// No more work to do?
				if ( cmd == null ) {
					// Lock the queue and get the next event.
					lock ( _lockQueue ) {
						if ( _queue.Count > 0 ) {
							cmd = _queue.Dequeue ( );
						}
					}

					// If no more events to process, then exit the process loop, deeper in the call-stack.
					if ( cmd == null ) {
						break;
					}
				}

				// Make sure we consider the same time across all comparisons in this exchange.
				var timeNow	= DateTime.UtcNow;

				// Expired commands are recorded in the result list with their expiry time but
				// never executed.
				if ( cmd.IsTooOld ( timeNow, _spanTooOld ) ) {
					cmd.ExpiredTimeUtc	= timeNow;
					Add ( cmd );
					cmd	= null;
				} else {
					cmd.Execute ( this );

					// A chained command runs right away on the next loop pass without going back
					// through the queue, and only the last link of the chain is added to the
					// results.
					if ( cmd.NextCommand == null ) {
						Add ( cmd );
						cmd	= null;
					} else {
						cmd	= cmd.NextCommand;
					}
				}
			}

			// Returning true asks the base job to iterate again; the loop above has already
			// drained the queue.
			return true;
		}

		/// <summary>
		/// Gets the monitor results.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <param name="responseContext">The response context.</param>
		/// <returns>
		/// String value.
		/// </returns>
		public String GetMonitorResults ( IDictionary<String, String> parameters, IMonitorQueryResponseContext responseContext ) {
			var html	= new HtmlWriter ( );
			var format	= MonitorFormat.Html;

			html.Append ( MonitorQuerySingleton.GetMonitorResultsTitle ( format, MonitorName ) );

			html.Table ( ).Tr ( ).Th ( "Current-Queue-Count" ).TrEnd ( );
			html.Tr ( ).Td ( CountQueue ).TrEnd ( ).TableEnd ( ).Hr ( );

			// The result list is shared with the worker, so it is read under its lock while being
			// rendered.
			lock ( _lockList ) {
				html.Append ( MonitorQuerySingleton.GetMonitorHeaderContentFooter ( format, _listData, true ) );
			}

			html.BodyEndHtmlEnd ( );

			return html.ToString ( );
		}

		/// <summary>
		/// Adds the command to the queue.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns>
		/// True - item added. False - max number of items
		/// </returns>
		/// <exception cref="System.ArgumentNullException">request.</exception>
		/// <exception cref="System.ArgumentException">The 'request' command or parameters was invalid.</exception>
		public Boolean Enqueue ( ExecCommandRequest request ) {
			if ( request == null ) throw new ArgumentNullException ( nameof ( request ) );
			// Validation happens before the lock so invalid requests never occupy a queue slot.
			if ( !request.IsValid ( ) ) throw new ArgumentException ( "The 'request' command or parameters was invalid." );

			var added	= true;

			lock ( _lockQueue ) {
				if ( _queue.Count < _maxQueueSize ) {
					// Creation time is stamped on entry, so age is measured from queueing, not
					// from the request's origin.
					request.CreateTimeUtc	= DateTime.UtcNow;
					_queue.Enqueue ( request );
				} else {
					added	= false;
				}
			}

			// The worker is only woken when something was actually queued.
			if ( added ) {
				Resume ( );
			}

			return added;
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		protected override void Initialize ( ) {
			base.Initialize ( );

			// No cache file in the cache directory means the old root location is read once, then
			// the directory is restored so later writes go to the cache directory; when the new
			// file exists the old copies and their .bak backups are deleted.
			if ( !File.Exists ( FilePathName ) ) {
				DirectoryName	= FileUtility.RootDirectory;
				ReadWrite ( true );
				DirectoryName	= FileUtility.DirectoryCache;
			} else {
				var fileToDelete	= FilePathNameOld;

				FileUtility.DeleteSafe ( fileToDelete );
				FileUtility.DeleteSafe ( fileToDelete + ".bak" );
			}

			var filePathName	= FilePathNameQueue;
			var fileToDelete2	= FilePathNameQueueOld;

			// The queue file follows the same migration: fall back to the old root path if the new
			// one is missing, otherwise delete the old copies.
			if ( !File.Exists ( filePathName ) ) {
				filePathName	= fileToDelete2;
			} else {
				FileUtility.DeleteSafe ( fileToDelete2 );
				FileUtility.DeleteSafe ( fileToDelete2 + ".bak" );
			}

			if ( File.Exists ( filePathName ) ) {
				var events	= new List<ExecCommandRequest> ( );

				BinaryFile.Deserialize<ExecCommandRequest> ( filePathName, events, true, Log );

				if ( events.Count > 0 ) {
					// Restored entries keep their stored creation time, so ones older than the max
					// age expire on the first pass; the size limit is not applied here.
					lock ( _lockQueue ) {
						foreach ( var e in events ) {
							_queue.Enqueue ( e );
						}
					}
				}
			}
		}

		/// <summary>
		/// Terminates this instance.
		/// </summary>
		protected override void Terminate ( ) {
			// The queue is saved under its lock so no request can be added mid-write; this runs
			// before base termination.
			lock ( _lockQueue ) {
				BinaryFile.Serialize ( FilePathNameQueue, _queue, true, Log );
			}

			base.Terminate ( );
		}

		#endregion
	}
}

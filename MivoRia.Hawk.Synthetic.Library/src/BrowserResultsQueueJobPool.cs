using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

// ReSharper disable ConvertToAutoProperty

namespace MivoRia.Hawk.Synthetic.Library
{
	/// <summary>
	/// A job to handle the processing of Browser results twin files.
	///   SINGLETON
	/// </summary>
	public class BrowserResultsQueueJobPool : QueueJobPool<BrowserResultsData, BrowserResultsJob>, IMonitorQuery
	{
		#region Parameters

		// ---------------------------------------------------------------------------
		// Parameters...
		// ---------------------------------------------------------------------------

		/// <summary>
		/// From 1 to 20; default is 2.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(
			2, 1, 20
		);
		private const string ParameterMaxParallelJobs = "BrowserResultsMaxParallelJobs";
		private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel jobs for handling Browser results.";

		/// <summary>
		/// From 300 ('5' minutes) to 86400 ('24' hours); default is 3600 ('1' hour).
		///   How old a Browser's result can be before no longer bother trying to
		///     process it.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(
			3600, 300, 86400
		);
		private const string ParameterMaxAgeSec = "BrowserResultsMaxAgeSec";
		private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds old a Browser's result can be before no longer bother trying to process it.";

		/// <summary>
		/// From 60 ('1' minute) to 300 ('5' minutes); default is 150 ('2.5' minutes).
		///   How old a Browser's result can be in progress.
		///   In-Progress entries getting older than this value will be forced out as
		///     if never placed into progress.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecInProgressLimits = new ConfigParameterIntegerLimits(
			150, 60, 300
		);
		private const string ParameterMaxAgeSecInProgress = "BrowserResultsMaxAgeSecInProgress";
		private const string ParameterMaxAgeSecInProgressDescription = "Specifies the max-#-of-seconds old a Browser's result can be in progress.";

		/// <summary>
		/// From 10 to 1000; default is 100
		///   How many Browser-results to cache.
		///   The oldest Browser-results will start dropping off when the max size
		///     has been reached.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new ConfigParameterIntegerLimits(
			100, 10, 1000
		);
		private const string ParameterMaxCacheSize = "BrowserResultsMaxCacheSize";
		private const string ParameterMaxCacheSizeDescription = "Specifies the max-#-of-Browser-results that can be cached before the oldest Browser-results start getting dropped from the cache, no longer attempting to process the Browser results.";

		#endregion

		#region Variables

		private static object _lockObject = new Object();
		private static BrowserResultsQueueJobPool _instance;
		private static int _maxParallelJobsStatic = ParameterMaxParallelJobsLimits.DefaultInt;
		private static int _maxAgeSec = ParameterMaxAgeSecLimits.DefaultInt;
		private static int _maxAgeSecInProgress = ParameterMaxAgeSecInProgressLimits.DefaultInt;
		private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;
		
		private Dictionary<string, BrowserResultsData> _dictionaryInProgress = new Dictionary<string, BrowserResultsData>();
		private AutoResetEvent _testFinishedEvent = new AutoResetEvent( false );

		#endregion


		#region Cache File Variables/Parameters

		private const string CacheFileNamePrefix = "browser_results_queue_job_pool_cache";
		private const string CacheFileNameSuffix = ".dat.gz";
		private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix;

		/// <summary>
		/// The file 'versioning' structure allows any resource to be persisted
		///   using a Header (containing a "Version" number) and as many versions
		///   as needed.  In this instance, all data will start with a byte version
		///   so we only need to version the resource object that is placed into the
		///   file once.  This is controlled by 'BaseVersionedResource'.
		/// </summary>
		private const byte CacheFileVersion = 1;

		#endregion


		#region Singleton Properties

		/// <summary>
		/// Singleton access point.
		/// </summary>
		public static BrowserResultsQueueJobPool Instance
		{
			get { return ( _instance ); }
		}

		public static int MaxParallelJobsStatic
		{
			get { return ( _maxParallelJobsStatic ); }
		}

		/// <summary>
		/// Statically Accessible.
		/// </summary>
		public static int MaxAgeSec
		{
			get { return ( _maxAgeSec ); }
		}

		/// <summary>
		/// Statically Accessible.
		/// </summary>
		public static int MaxAgeSecInProgress
		{
			get { return ( _maxAgeSecInProgress ); }
		}

		/// <summary>
		/// Statically Accessible.
		/// </summary>
		public static int MaxCacheSize
		{
			get { return ( _maxCacheSize ); }
		}

		public bool DisableCache { get; set; }

		#endregion

		#region IMonitorQuery Properties

		/// <see cref="IMonitorQuery.MonitorName" />.
		public string MonitorName
		{
			get { return ( "browser-results-queue-job-pool" ); }
		}

		/// <see cref="IMonitorQuery.MonitorDescription" />.
		public string MonitorDescription
		{
			get { return ( "Displays the status of the BrowserResultsQueueJobPool." ); }
		}

		#endregion


		#region Constructor

		/// <summary>
		/// Singleton:  allow NO external instantiation.
		/// </summary>
		protected BrowserResultsQueueJobPool() : base( CacheFileVersion, CacheFileName, FileUtility.DirectoryCache, _maxParallelJobsStatic )
		{
			// The cache size is read once at construction, so a later change to the configured
			// cache size does not resize this queue.
			MaxQueueSize = _maxCacheSize;
		}

		#endregion


		#region Parameters

		public static void AddParameters( ConfigParameterContainer parameters )
		{
			var param = new ConfigParameter( ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits );

			param.OnSetValue += param_OnSetValueMaxAgeSec;
			parameters.Add( param );


			param = new ConfigParameter( ParameterMaxAgeSecInProgress, ParameterMaxAgeSecInProgressDescription, ParameterMaxAgeSecInProgressLimits );

			param.OnSetValue += param_OnSetValueMaxAgeSecInProgress;
			parameters.Add( param );


			param = new ConfigParameter( ParameterMaxCacheSize, ParameterMaxCacheSizeDescription, ParameterMaxCacheSizeLimits );

			param.OnSetValue += param_OnSetValueMaxCacheSize;
			parameters.Add( param );


			param = new ConfigParameter( ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits );

			param.OnSetValue += param_OnSetValueMaxParallelJobs;
			parameters.Add( param );
		}

		#endregion

		#region Singleton Initialize Method

		/// <summary>
		/// Must call to intialize the singleton.
		/// </summary>
		public static BrowserResultsQueueJobPool Init( bool disableCache = false )
		{
			// Init may run only once; a second call throws rather than returning the existing
			// instance, so callers must keep the first result.
			lock ( _lockObject )
			{
				if ( _instance == null )
				{
					// The base constructor captures the parallel-job count and cache directory
					// here, so parameters must be registered and set before Init is called.
					_instance = new BrowserResultsQueueJobPool();
					_instance.DisableCache = disableCache;
					
					// Registering with the monitor singleton makes the pool visible to status
					// queries as soon as it exists.
					MonitorQuerySingleton.Instance.Add( _instance );
				}
				else
					throw ( new InvalidOperationException( "The 'BrowserResultsQueueJobPool' has already been initialized." ) );
			}

			return ( _instance );
		}

		#endregion

		#region Configurable Parameter Callback Methods

		private static void param_OnSetValueMaxParallelJobs( object sender, EventArgs e )
		{
			_maxParallelJobsStatic = ( (ConfigParameter) sender ).ValueInt;
		}

		private static void param_OnSetValueMaxCacheSize( object sender, EventArgs e )
		{
			_maxCacheSize = ( (ConfigParameter) sender ).ValueInt;
		}

		private static void param_OnSetValueMaxAgeSec( object sender, EventArgs e )
		{
			_maxAgeSec = ( (ConfigParameter) sender ).ValueInt;
		}

		private static void param_OnSetValueMaxAgeSecInProgress( object sender, EventArgs e )
		{
			_maxAgeSecInProgress = ( (ConfigParameter) sender ).ValueInt;
		}

		#endregion

		#region DoWork Override

		protected override void DoWork()
		{
			//	First clean out the old in-progress data...
			//		In theory, the '...InProgress' entries should go
			//		  regardless, but to deal with it should something
			//		  go terribly wrong, this will force this clean
			//		  out only after every so often.
			//	This has a risk of potentially forcing out a 'SyntheticNodeTest-Deployment'
			//	  from the 'SyntheticNode-Request"Multi-SyntheticNodeTest" deployment sequence,
			//	  but the consequences are _much_ less than a deadlock.  The Foreground deployment
			//	  manager will send another 'Force' call for the last deployment within a short time.
			CleanOldInProgressData();

			base.DoWork();
		}

		#endregion

		#region IMonitorQuery Methods

		/// <see cref="IMonitorQuery.GetMonitorResults" />.
		public string GetMonitorResults( IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext )
		{
			var html = new MivoRia.Common.Core.Web.HtmlWriter();
			var format = MonitorFormat.HTML;

			html.Append( MonitorQuerySingleton.GetMonitorResultsTitle( format, MonitorName ) );
			html.Append( MonitorQuerySingleton.GetMonitorHeaderKeyValue( format ) );

			html.TableKeyValueRecord( "Max-Test-Results-Age-Sec", _maxAgeSec );
			html.TableKeyValueRecord( "Max-Test-Results-Age-Sec-In-Progress", _maxAgeSecInProgress );
			html.TableKeyValueRecord( "Max-Test-Results-Cache-Size", _maxCacheSize );

			html.TableKeyValueRecord( "Count-Jobs", CountJobs );
			html.TableKeyValueRecord( "Count-Queue", CountQueue );

			html.TableEnd().BodyEndHtmlEnd();

			return ( html.ToString() );
		}

		#endregion

		#region DownloadResultsQueueJobPool Methods

		/// <summary>
		/// Rapidly looks at the head/front queue item and removes any that are older
		///   than the 'maxAgeSec'.
		/// </summary>
		public override BrowserResultsData Dequeue()
		{
			BrowserResultsData result = null;
			BrowserResultsData resultItem = null;
			DateTime now = DateTime.UtcNow;

			for ( ; ; )
			{
				// Stale items at the head are dropped in a loop, so one call can discard several
				// entries before returning a fresh one or null when the queue is empty.
				resultItem = base.Dequeue();
				if ( resultItem == null )
					break;

				// Age is measured against one 'now' taken before the loop, so every item in a
				// single call is judged by the same cutoff.
				if ( resultItem.IsTooOld( now, _maxAgeSec ) )
				{
					//	Log the condition:
					Log?.Warn( string.Format(
						"{0}.{1} - Browser results too old (over {2} secs), discarding: test_id={3}",
						nameof( BrowserResultsQueueJobPool ),
						nameof( Dequeue ),
						_maxAgeSec,
						resultItem.Test?.TestKey
					) );

					//	Remove it from the In-Progress dictionary since nothing
					//	  else will after going stale...
					RemoveFromInProgress( resultItem );
				}
				else
				{
					result = resultItem;
					break;
				}
			}

			return ( result );
		}

		/// <summary>
		/// Also places it into the "In-Progress" status dictionary.
		/// </summary>
		public override bool Enqueue( BrowserResultsData item, bool doResume )
		{
			// The key is read outside the lock; the in-progress entry for that key is replaced by
			// the newest item, so a twin with the same key overwrites the earlier data.
			var key = item.KeyString;

			lock ( _lockQueue )
			{
				//	'false' results if the queue is full...
				//	Max Count is already checked within...
				base.Enqueue( item, doResume );

				//	Place it into the 'In-Progress' dictionary.
				//	If it's already in there due to a possible twin-file
				//	  that has been attempted the remote server to be sent,
				//	  place an updated version of the data within so that
				//	  subsequent attempts can overlay the data.
				_dictionaryInProgress[ key ] = item;
			}

			// Always reports success, even when the base queue refuses the item, so the
			// in-progress entry can exist for an item that was never queued; the in-progress age
			// limit later clears it.
			return ( true );
		}

		/// <summary>
		/// Overridden to prevent the cached queue entries
		/// </summary>
		public override void ReadWrite( bool read )
		{
			// When the cache is disabled, both loading and saving of the persisted queue are
			// skipped.
			if ( !DisableCache )
				base.ReadWrite( read );
		}

		/// <summary>
		/// Checks whether or not the given item is in-progress (null/false/true) and
		///   removes the In-Progress entry is too much time has elapsed.
		/// </summary>
		/// <returns></returns>
		public bool IsInProgress( SyntheticNodeTest test )
		{
			var result = false;
			var key = test.TestKey;

			lock ( _lockQueue )
			{
				// An entry older than the in-progress limit is removed here and reported as not in
				// progress, so a stuck result frees its test after 150 seconds by default.
				if ( _dictionaryInProgress.TryGetValue( key, out var item ) )
				{
					if ( item.IsTooOld( DateTime.UtcNow, _maxAgeSecInProgress ) )
					{
						//	It's too old -- remove it...
						_dictionaryInProgress.Remove( key );
						_testFinishedEvent.Set();
					}
					else
						//	We're still processing it...
						result = true;
				}
			}

			return ( result );
		}

		/// <summary>
		/// Number of Tests in-progress.
		/// </summary>
		public int CountInProgress()
		{
			// Read without taking the queue lock, so the count is only a snapshot while other
			// threads enqueue or remove.
			return ( _dictionaryInProgress.Count );
		}

		/// <summary>
		/// Removes a Twin from the In-Progress status dictionary.
		/// </summary>
		public void RemoveFromInProgress( BrowserResultsData item )
		{
			lock ( _lockQueue )
			{
				_dictionaryInProgress.Remove( item.KeyString );

				//	Signal anyone that was waiting for first testFinish...
				_testFinishedEvent.Set();
			}
		}

		/// <summary>
		/// Goes through the queue and the in-progress entries and forces out all
		///   that is too old.
		/// </summary>
		private void CleanOldInProgressData()
		{
			// Keys are collected first and removed afterwards because a Dictionary cannot be
			// modified while it is being enumerated.
			List<string> listKeys = new List<string>();
			DateTime now = DateTime.UtcNow;

			lock ( _lockQueue )
			{
				//	Determine all Old In-Progress data...
				foreach ( var pair in _dictionaryInProgress )
				{
					if ( pair.Value.IsTooOld( now, _maxAgeSecInProgress ) )
						listKeys.Add( pair.Key );
				}

				//	And drop all that is old...
				foreach ( var key in listKeys )
					_dictionaryInProgress.Remove( key );

				if ( listKeys.Count > 0 )
					_testFinishedEvent.Set();
			}
		}

		public void WaitOneTestFinished()
		{
			// Blocks with no timeout until some test is removed from in-progress, including stale
			// items discarded in Dequeue.
			_testFinishedEvent.WaitOne();
		}

		#endregion
	}
}

/*
 * Keeps a cache, keyed by test id, of recent Debug-on-Error timestamps and uses it to limit how
 * often one test may trigger Debug-on-Error. Callers pass each event to Add, which returns true
 * only while the test holds fewer than the configured max count of timestamps. DoWork, with a run
 * frequency of 300 seconds, drops timestamps at or before now minus the min age to expire and
 * deletes tests left with none, which frees room for new events. The configuration callbacks set
 * static values that are read by the single instance created through Init. Each method here that
 * touches the dictionary holds _lockDictionary while it does.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// This implements a job that caches, per Test, the timestamps of Debug-on-Error events
    ///   and periodically expires the old ones.
    /// </summary>
    public class DebugOnErrorCacheJob : DictionaryJob<long, DebugOnErrorCacheData>, IMonitorQuery
	{
        #region Parameters

        //	We don't want to go crazy making a cache in less than 30 minutes or 60 minutes...
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeToExpireSecLimits = new ConfigParameterIntegerLimits( 60 * 60, 60 * 30, ( 60 * 60 ) * 24 );

        //	We don't want to be collecting data forever...
        private static readonly ConfigParameterIntegerLimits ParameterMaxCountLimits = new ConfigParameterIntegerLimits( 3, 1, 100 );

        #endregion

        #region Constants (File I/O)

        private const string CacheFileName = "debug_on_error_test_job_cache.dat.gz";
        private const byte CurrentFileVersion = 1;

        #endregion

        #region Constants (Parameters)

        private const string ParameterIsActive = "DebugOnErrorCacheIsActive";
        private const string ParameterIsActiveDescription = "Specifies whether or not to activate the 'DebugOnErrorCacheJob'";
        private const bool ParameterIsActiveDefault = false;

        private const string ParameterMinAgeToExpireSec = "DebugOnErrorCacheMinAgeToExpireSec";
        private const string ParameterMinAgeToExpireSecDescription = "Specifies the min-age (in seconds) to expire cached test timestamps data for Debug-on-Error caching.";

        private const string ParameterMaxCount = "DebugOnErrorCacheMaxCount";
        private const string ParameterMaxCountDescription = "Specifies the max-#-of-occurrences of Debug-on-Error allowed per Test over the given 'DebugOnErrorCacheMinAgeToExpireSec' window of time.";

        #endregion


        #region Variables

        static object _lockStatic = new Object();
        static DebugOnErrorCacheJob _instance;
		private static bool _isActive = false;
        /// <summary>
        /// These values are written by the configuration callbacks and read by DoWork and Add, so
        /// they are volatile and a new setting is picked up on the next read.
        /// </summary>
        private static volatile int _minAgeToExpireSec = ParameterMinAgeToExpireSecLimits.DefaultInt;
        private static volatile int _maxCount = ParameterMaxCountLimits.DefaultInt;
        /// <summary>
        /// This field is reused on each DoWork pass to collect keys, because entries cannot be
        /// removed from a dictionary while it is being enumerated.
        /// </summary>
        private List<long> _listTestsToRemove = new List<long>( 101 );    //  Expected to handle 100 hosts per node before list resize...

        #endregion


        #region Singleton Properties

        public static DebugOnErrorCacheJob Instance
        {
            get { return ( _instance ); }
        }

		public static bool IsActive
		{
			get { return ( _isActive ); }
		}

        #endregion

        #region IMonitorQuery Properties

        /// <see cref="IMonitorQuery.MonitorName" />.
        public string MonitorName
        {
            get { return ( "debug-on-error-cache-job" ); }
        }

        /// <see cref="IMonitorQuery.MonitorDescription" />.
        public string MonitorDescription
        {
            get { return ( "This displays the stats for the times in which the process performed the 'dnscmd /clearcache' command." ); }
        }

        #endregion


        #region Constructor / init

        //  Must sub-class and prevent outside instantiations
        protected DebugOnErrorCacheJob() : base( CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, true )
        {
            // The run frequency sets how often expired timestamps are trimmed, so a test's
            // allowance can reopen up to about five minutes after its timestamps pass the cutoff.
            RunFrequencySec = 300; // 5 minutes
            IsSorted = true;
        }

        #endregion

        #region Parameters

        public static void AddParameters( ConfigParameterContainer parameters )
        {
			var param = new ConfigParameter( ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault );

			param.OnSetValue += param_OnSetValueIsActive;
			parameters.Add( param );


			param = new ConfigParameter( ParameterMaxCount, ParameterMaxCountDescription, ParameterMaxCountLimits );

			param.OnSetValue += param_OnSetValueMaxCount;
			parameters.Add( param );


			param = new ConfigParameter( ParameterMinAgeToExpireSec, ParameterMinAgeToExpireSecDescription, ParameterMinAgeToExpireSecLimits );

			param.OnSetValue += param_OnSetValueMinAgeToExpireSec;
			parameters.Add( param );
        }

        #endregion

        #region Singleton Initialize Method

        //  Must call to intialize the singleton.
        public static DebugOnErrorCacheJob Init()
        {
            lock ( _lockStatic )
            {
                // A second call throws instead of returning the existing instance, and only the
                // first instance is registered with the monitor.
                if ( _instance == null )
                {
                    _instance = new DebugOnErrorCacheJob();

                    MonitorQuerySingleton.Instance.Add( _instance );
                }
                else
                    throw ( new InvalidOperationException( "The 'DebugOnErrorCacheJob' has already been instantiated." ) );
            }

            return ( _instance );
        }

        #endregion

        #region Configurable Parameter Callback Methods

		private static void param_OnSetValueIsActive( object sender, EventArgs e )
		{
			_isActive = ( ( ConfigParameter )sender ).ValueBool;
		}

        private static void param_OnSetValueMinAgeToExpireSec( object sender, EventArgs e )
        {
            _minAgeToExpireSec = ( (ConfigParameter) sender ).ValueInt;
        }

        private static void param_OnSetValueMaxCount( object sender, EventArgs e )
        {
            _maxCount = ( (ConfigParameter) sender ).ValueInt;
        }

        #endregion

        #region DoWork Implementation

        /// <see cref="WorkerThread.DoWork" />.
        public override bool DoWork()
        {
            var now = DateTime.UtcNow;
            var timerLog = new LoggerTimer( Log );
            DebugOnErrorCacheData test;

            // With the default of 3600, any timestamp recorded an hour or more before this pass is
            // removed.
            var minAgeToExpire = now.AddSeconds( -_minAgeToExpireSec );

			int countTimestamps = 0;
            int countDelete = 0;

            //  Clear out all element data based off the time...
            _listTestsToRemove.Clear();

            lock ( _lockDictionary )
            {
                //  First find all that need to be removed...
                foreach ( var pair in _dictionaryData )
                {
                    test = pair.Value;

                    // Trimming happens inside the enumeration, which is allowed because it changes
                    // each record's own list and not the dictionary itself.
                    countTimestamps += test.ClearOldestTimestamps( minAgeToExpire );

                    // A test with no timestamps left is deleted entirely, so its next Add creates
                    // a fresh record and returns true.
                    if ( test.CountTimestamps == 0 )
                        _listTestsToRemove.Add( pair.Key );
                }

                countDelete = _listTestsToRemove.Count;

                if ( 0 < countDelete )
                {
                    // Counter is set only when tests were deleted, so the timer below is stopped,
                    // and so logs, only for passes that removed something.
                    timerLog.Counter = countDelete;

                    for ( int index = 0; index < countDelete; ++index )
                        _dictionaryData.Remove( _listTestsToRemove[ index ] );
                }
            }

            if ( 0 < timerLog.Counter )
                timerLog.Stop();

            return ( true );
        }

        #endregion

        #region IMonitorQuery Implementation

        /// <see cref="IMonitorQuery.GetMonitorResults" />.
        public string GetMonitorResults( IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext )
        {
            var html = new HtmlWriter();
            var format = MonitorFormat.HTML;

            html.Append( MonitorQuerySingleton.GetMonitorResultsTitle( format, MonitorName ) );
            html.Append( MonitorQuerySingleton.GetMonitorHeaderKeyValue( format ) );

            html.TableKeyValueRecord( "Count-Cache", Count );

            html.TableEnd().Hr( 2 );

            // The dictionary is rendered while the lock is held, so Add and DoWork cannot change
            // it mid-output.
            lock ( _lockDictionary )
            {
                if ( 0 < _dictionaryData.Count )
                    html.Append( MonitorQuerySingleton.GetMonitorHeaderContentFooter( format, _dictionaryData ) );
            }

            html.BodyEndHtmlEnd();

            return ( html.ToString() );
        }

        #endregion

        #region Method Overrides

        protected override void Initialize()
        {
            //	Load first so data will get over-written into it (if any)...
            base.Initialize();
        }

        #endregion

        #region Worker Methods

        /// <summary>
        /// Returns 'true' if DoD needed at this time...
        /// </summary>
        public bool Add( long testId, DateTime timestamp )
        {
            var result = true;

            lock ( _lockDictionary )
            {
                // The first event for a test always returns true and creates its record with that
                // timestamp.
                if ( !_dictionaryData.TryGetValue( testId, out var test ) )
                {
                    test = new DebugOnErrorCacheData( testId, timestamp );

                    _dictionaryData.Add( testId, test );
                }
                else
                {
                    // With the default max count of 3, the first event creates the record and the
                    // second and third are added, each returning true. The fourth finds 3 < 3
                    // false, returns false, and is not recorded.
                    result = ( test.CountTimestamps < _maxCount );
                    if ( result )
                        result = test.AddTimestamp( timestamp );
                }
            }

            return ( result );
        }

        #endregion
    }
}

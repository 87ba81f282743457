/*
 * Keeps a bounded in-memory queue of capture data for the pool's upload jobs, writes items to
 * individual disk files when that queue is full, and reloads them oldest first on each scheduled
 * run. One instance is created through Init, and AddParameters should bind the static settings
 * first, because the constructor copies the queue size, run frequency and job count when it runs.
 * Enqueue drops items older than the report-window age. Dequeue holds items back during a pause
 * that IncrementUploadStatus starts after repeated failures. Each DoWork run loads disk files
 * through EnqueueFromDisk before the base pool works, and GetMonitorResults reports the queue
 * counts.
 */
using System ;
using System.Globalization ;
using System.IO ;
using System.Collections.Generic ;

using MivoRia.Common.Core ;
using MivoRia.Common.Core.IO ;
using MivoRia.Common.Core.Configuration ;
using MivoRia.Common.Core.Log ;
using MivoRia.Common.Core.Monitor ;
using MivoRia.Common.Core.Threading ;
using MivoRia.Common.Core.Utility ;
using MivoRia.Common.Core.Web ;
using MivoRia.Common.Interfaces.Core ;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
  /// <summary>
  /// Specialises the generic queue job pool for capture data and also answers monitor queries, so
  /// it is registered with the monitor singleton when it is created.
  /// </summary>
  public class UploadCaptureFileJobPool : QueueJobPool< CaptureFileData, UploadCaptureFileJob >, IMonitorQuery
  {
    #region Public Constants

    public const string ClassName = "UploadCaptureFileJobPool" ;

    #endregion Public Constants

    #region Public Instance Properties

    public static UploadCaptureFileJobPool Instance
    {
      get { return  _instance ; }
    }

    /// <summary>
    /// Exposes the current static configuration values, which change as soon as their config
    /// parameters are set, independently of any instance.
    /// </summary>
    public static int MaxReportWindowUtcAgeSec
    {
      get { return  _maxReportWindowUtcAgeSec ; }
    }

    public static int MaxUploadAttempts
    {
      get { return  _maxUploadAttempts ; }
    }

    public static int MaxUploadJobs
    {
      get { return  _maxUploadJobs ; }
    }

    public static int MaxUploadSize
    {
      get { return  _maxUploadSize ; }
    }

    public static bool UseCompression
    {
      get { return  _useCompression ; }
    }

    #endregion Public Instance Properties

    #region Private Constants

    /// <summary>
    /// The composed name is used when no application index is given; otherwise the index is
    /// inserted between prefix and suffix, e.g. index 2 gives
    /// "upload_capture_job_pool_cache.2.dat".
    /// </summary>
    private const string CacheFileNamePrefix = "upload_capture_job_pool_cache" ;
    private const string CacheFileNameSuffix = ".dat" ;
    private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix ;
    private const byte   CurrentFileVersion = 1 ;

    private const string ParameterMaxCacheSize = "UploadCaptureFileJobPoolMaxCacheSize" ;
    private const string ParameterMaxCacheSizeDescription = "Specifies the max-#-of-cached items in the 'UploadCaptureFileJobPool'." ;
    private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new ConfigParameterIntegerLimits( 1000, 20, 100000 ) ;

    private const string ParameterMaxReportWindowUtcAgeSec = "UploadCaptureFileJobPoolMaxReportWindowUtcAgeSec" ;
    private const string ParameterMaxReportWindowUtcAgeSecDescription = "Specifies the max-age-in-sec for any report-window-utc value before the upload-data ages out." ;
    private static readonly ConfigParameterIntegerLimits ParameterMaxReportWindowUtcAgeSecLimits = new ConfigParameterIntegerLimits( 2 * 60 /*min*/ * 60 /*sec*/, 1 * 60 /*min*/ * 60 /*sec*/, 24 * 60 /*min*/ * 60 /*sec*/ ) ;

    private const string ParameterMaxUploadAttempts = "UploadCaptureFileJobPoolMaxUploadAttempts" ;
    private const string ParameterMaxUploadAttemptsDescription = "Specifies the max-attempts for any upload-data before it gets removed from the queue." ;
    private static readonly ConfigParameterIntegerLimits ParameterMaxUploadAttemptsLimits = new ConfigParameterIntegerLimits( 10, 5, 100 ) ;

    private const string ParameterMaxUploadJobs = "UploadCaptureFileJobPoolMaxUploadJobs" ;
    private const string ParameterMaxUploadJobsDescription = "Specifies the max-#-of-upload-jobs to run in parallel." ;
    private static readonly ConfigParameterIntegerLimits ParameterMaxUploadJobsLimits = new ConfigParameterIntegerLimits( 3, 1, 8 ) ;

    private const string ParameterMaxUploadSize = "UploadCaptureFileJobPoolMaxUploadSize" ;
    private const string ParameterMaxUploadSizeDescription = "Specifies the max-upload-size for any upload-data, which is exceeded will be rejected." ;
    private static readonly ConfigParameterIntegerLimits ParameterMaxUploadSizeLimits = new ConfigParameterIntegerLimits( 16 * 1024 * 1024, 4 * 1024 * 1024, 64 * 1024 * 1024 ) ;

    private const string ParameterMinConsecutiveFailuresToPause = "UploadCaptureFileJobPoolMinConsecutiveFailuresToPause" ;
    private const string ParameterMinConsecutiveFailuresToPauseDescription = "Specifies the min-#-of-consecutive failures to pause uploads to the capture server." ;
    private static readonly ConfigParameterIntegerLimits ParameterMinConsecutiveFailuresToPauseLimits = new ConfigParameterIntegerLimits( 10, 1, 100 ) ;

    private const string ParameterPauseSecFromConsecutiveFailures = "UploadCaptureFileJobPoolPauseSecFromConsecutiveFailures" ;
    private const string ParameterPauseSecFromConsecutiveFailuresDescription = "Specifies the #-of-seconds to pause when the #-of-min-consecutive failures has occurred." ;
    private static readonly ConfigParameterIntegerLimits ParameterPauseSecFromConsecutiveFailuresLimits = new ConfigParameterIntegerLimits( 1 * 60 /*min*/, 30 /*sec*/, 5 * 60 /*min*/ ) ;

    private const string ParameterRunFreqSec = "UploadCaptureFileJobPoolRunFreqSec" ;
    private const string ParameterRunFreqSecDescription = "Specifies how often (in seconds) to run the 'UploadCaptureFileJobPool' job, to check for disk-cached upload-data, and to deserialize it into the memory-cache (and remove from disk)." ;
    private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits( 150 /*sec*/, 1 * 60 /*min*/, 15 * 60 /*min*/ ) ;

    private const string ParameterUseCompression = "UploadCaptureFileJobPoolUseCompression" ;
    private const string ParameterUseCompressionDescription = "If set, it'll upload (and store) the capture data as GZIP compressed data." ;
    private const bool   ParameterUseCompressionDefault = true ;

    #endregion Private Constants

    #region Private Class Fields

    /// <summary>
    /// Singleton set once under _lockObject by Init. The same lock also guards the failure counter
    /// and pause timestamp, so pause checks in Dequeue and updates in IncrementUploadStatus never
    /// interleave.
    /// </summary>
    private static UploadCaptureFileJobPool _instance ;
    private static readonly object _lockObject = new object() ;

    /// <summary>
    /// Each static setting starts at its limits' default and is overwritten by the OnSetValue
    /// handlers wired in AddParameters. Readers see the latest value, except for values the
    /// constructor copied.
    /// </summary>
    private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt ;
    private static int _maxUploadAttempts = ParameterMaxUploadAttemptsLimits.DefaultInt ;
    private static int _maxUploadJobs = ParameterMaxUploadJobsLimits.DefaultInt ;
    private static int _maxUploadSize = ParameterMaxUploadSizeLimits.DefaultInt ;
    private static int _maxReportWindowUtcAgeSec = ParameterMaxReportWindowUtcAgeSecLimits.DefaultInt ;
    private static int _minConsecutiveFailuresToPause = ParameterMinConsecutiveFailuresToPauseLimits.DefaultInt ;
    private static int _pauseSecFromConsecutiveFailures = ParameterPauseSecFromConsecutiveFailuresLimits.DefaultInt ;
    private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt ;
    private static bool _useCompression = ParameterUseCompressionDefault ;

    #endregion Private Class Fields

    #region Private Instance Fields

    /// <summary>
    /// -1 selects the unsuffixed cache file name. A value above zero also gives the disk
    /// sub-directory its own suffix.
    /// </summary>
    private int _applicationIndex ;
    /// <summary>
    /// Counts failed uploads reported in a row. It is reset by a success or by the end of a pause.
    /// </summary>
    private int _consecutiveFailures ;
    /// <summary>
    /// Set when the failure count first reaches the pause threshold; null means uploads are not
    /// paused.
    /// </summary>
    private DateTime? _pauseTimestampUtc ;

    #endregion Private Instance Fields

    #region Protected Instance Properties

    /// <summary>
    /// Directory for individually spilled items. Index 3 gives "upload_capture_3", while 0 and -1
    /// both share "upload_capture", even though index 0 still gets a distinct cache file name.
    /// </summary>
    public string SubDirectoryCache
    {
      get { return FileUtility.ConcatenateDirectoryAndFile( base.DirectoryName, 0 < _applicationIndex ? string.Format( CultureInfo.InvariantCulture, "upload_capture_{0}", _applicationIndex ) : "upload_capture" ) ; }
    }

    public string MonitorName
    {
      get { return "upload-capture-job-pool" ; }
    }

    public string MonitorDescription
    {
      get { return "Displays the current upload-capture job-pool size." ; }
    }

    #endregion Protected Instance Properties

    #region Private Constructors

    /// <summary>
    /// Copies the current static settings into the base pool. Config changes made after
    /// construction reach Enqueue and EnqueueFromDisk through _maxCacheSize, but not
    /// base.MaxQueueSize, RunFrequencySec or the job count.
    /// </summary>
    protected UploadCaptureFileJobPool( int applicationIndex ) :
      base( CurrentFileVersion, ( -1 == applicationIndex ) ? CacheFileName : string.Format( CultureInfo.InvariantCulture, "{0}.{1}{2}", CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix ), FileUtility.DirectoryCache, _maxUploadJobs )
    {
      base.IsCompressed  = false ;
      base.MaxQueueSize  = _maxCacheSize ;
      _applicationIndex  = applicationIndex ;
      base.RunFrequencySec = _runFreqSec ;
    }

    #endregion Private Constructors

    #region Public Class Methods

    public static UploadCaptureFileJobPool Init()
    {
      // Uses -1, so the default cache file name and the "upload_capture" sub-directory are used.
      return Init( -1 ) ;
    }

    public static UploadCaptureFileJobPool Init( ILogger logger )
    {
      // The logger is attached only after construction and monitor registration, so anything
      // logged during Init has no logger from this overload.
      UploadCaptureFileJobPool instance = Init( -1 ) ;
      instance.Log = logger ;
      return (instance) ;
    }

    /// <summary>
    /// Calls CaptureServerUtility.Init on every call, before the singleton check. A second call
    /// throws rather than returning the existing instance.
    /// </summary>
    public static UploadCaptureFileJobPool Init( int applicationIndex )
    {
      CaptureServerUtility.Init() ;

      lock ( _lockObject )
      {
        if ( null == _instance )
        {
          _instance = new UploadCaptureFileJobPool( applicationIndex ) ;
          MonitorQuerySingleton.Instance.Add( _instance ) ;
          }
        else
        {
          throw new SingletonAlreadyInitializedException( ClassName ) ;
        }
      }

      return (_instance) ;
    }

    /// <summary>Add the parameters for this sub-system to the config parameter container</summary>
    /// <param name="parameters">Add the config parameters to this container</param>
    public static void AddParameters( ConfigParameterContainer parameters, bool isAgent = true )
    {
      ConfigParameter param ;

      // When isAgent is false, only the max-upload-size parameter is registered, and every other
      // setting keeps its default.
      if ( isAgent )
      {
        param = new ConfigParameter( ParameterMaxCacheSize, ParameterMaxCacheSizeDescription, ParameterMaxCacheSizeLimits );
        param.OnSetValue += param_OnSetValueMaxCacheSize;
        parameters.Add( param ) ;
        // Unlike the other parameters, this one is created through IntConfigParameter with an
        // inline setter. It only takes effect if it is set before Init, since the count is passed
        // to the base constructor.
        new IntConfigParameter( ParameterMaxUploadJobs, ParameterMaxUploadJobsDescription, ParameterMaxUploadJobsLimits, count => _maxUploadJobs = count ).AddTo( parameters ) ;
        param = new ConfigParameter( ParameterMaxReportWindowUtcAgeSec, ParameterMaxReportWindowUtcAgeSecDescription, ParameterMaxReportWindowUtcAgeSecLimits );
        param.OnSetValue += param_OnSetValueMaxReportWindowUtcAgeSec;
        parameters.Add( param ) ;
        param = new ConfigParameter( ParameterMaxUploadAttempts, ParameterMaxUploadAttemptsDescription, ParameterMaxUploadAttemptsLimits );
        param.OnSetValue += param_OnSetValueMaxUploadAttempts;
        parameters.Add( param ) ;
        param = new ConfigParameter( ParameterMinConsecutiveFailuresToPause, ParameterMinConsecutiveFailuresToPauseDescription, ParameterMinConsecutiveFailuresToPauseLimits );
        param.OnSetValue += ( sender, e ) => _minConsecutiveFailuresToPause = ((ConfigParameter)sender).ValueInt ;
        parameters.Add( param ) ;
        param = new ConfigParameter( ParameterPauseSecFromConsecutiveFailures, ParameterPauseSecFromConsecutiveFailuresDescription, ParameterPauseSecFromConsecutiveFailuresLimits );
        param.OnSetValue += ( sender, e ) => _pauseSecFromConsecutiveFailures = ((ConfigParameter)sender).ValueInt ;
        parameters.Add( param ) ;
        param = new ConfigParameter( ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits );
        param.OnSetValue += param_OnSetValueRunFreqSec;
        parameters.Add( param ) ;
        param = new ConfigParameter( ParameterUseCompression, ParameterUseCompressionDescription, ParameterUseCompressionDefault );
        param.OnSetValue += param_OnSetValueUseCompression;
        parameters.Add( param ) ;
      }

      param = new ConfigParameter( ParameterMaxUploadSize, ParameterMaxUploadSizeDescription, ParameterMaxUploadSizeLimits );
      param.OnSetValue += ( sender, e ) => _maxUploadSize = ((ConfigParameter)sender).ValueInt ;
      parameters.Add( param ) ;
    }

    #endregion Public Class Methods

    #region Private Class Methods

    private static void param_OnSetValueMaxCacheSize( object sender, EventArgs e )
    {
      _maxCacheSize = ((ConfigParameter)sender).ValueInt ;
    }

    private static void param_OnSetValueMaxUploadAttempts( object sender, EventArgs e )
    {
      _maxUploadAttempts = ((ConfigParameter)sender).ValueInt ;
    }

    private static void param_OnSetValueMaxReportWindowUtcAgeSec( object sender, EventArgs e )
    {
      _maxReportWindowUtcAgeSec = ((ConfigParameter)sender).ValueInt ;
    }

    private static void param_OnSetValueRunFreqSec( object sender, EventArgs e )
    {
      _runFreqSec = ((ConfigParameter)sender).ValueInt ;
    }

    private static void param_OnSetValueUseCompression( object sender, EventArgs e )
    {
      _useCompression = ((ConfigParameter)sender).ValueBool ;
    }

    #endregion Private Class Methods

    #region Public Instance Methods

    /// <summary>
    /// Ignores the query parameters and response context and always renders one key-value table of
    /// the configured maximum queue size, the job count and the queued item count.
    /// </summary>
    public string GetMonitorResults( IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext )
    {
      HtmlWriter responseWriter = new HtmlWriter() ;

      MonitorFormat format = MonitorFormat.TableKeyValue ;

      responseWriter.Append( MonitorQuerySingleton.GetMonitorResultsTitle( format, MonitorName ) ) ;

      responseWriter.Table().TableKeyValueHeader() ;
        responseWriter.TableKeyValueRecord( "Max-Queue",   base. MaxQueueSize ) ;
        responseWriter.TableKeyValueRecord( "Count-Jobs",  base. CountJobs ) ;
        responseWriter.TableKeyValueRecord( "Count-Queue", base. CountQueue ) ;
      responseWriter.TableEnd().BodyEndHtmlEnd() ;

      return (responseWriter.ToString()) ;
    }

    /// <summary>
    /// An item is accepted only if its CreateDateUtc is within the report-window age. For example,
    /// with a limit of 7200 seconds, data created 7201 seconds ago is logged and skipped, yet the
    /// method still returns true.
    /// </summary>
    public override bool Enqueue( CaptureFileData item, bool doResume )
    {
      bool success = true ;

      DateTime timestampUtcNow = DateTime.UtcNow ;

      if ( _maxReportWindowUtcAgeSec >= ( timestampUtcNow - item.CreateDateUtc ).TotalSeconds )
      {
        // The count check and the choice between memory and disk happen under the base queue lock,
        // so concurrent callers cannot both see room for one last slot.
        lock ( _lockQueue )
        {
          if ( _maxCacheSize > _queueData.Count )
          {
            // Resume is passed as false here and done after the lock is released, so the pool is
            // resumed only after a successful in-memory or disk enqueue.
            success = base.Enqueue( item, false ) ;
          }
          else
          {
            this. Log?.From().Warn( "Enqueueing capture data to disk due to queue being full. Queue count: {0}", _queueData.Count ) ;
            // The spilled item waits in the sub-directory until a later DoWork run finds room in
            // the memory queue.
            success = this.EnqueueToDisk( item ) ;
          }
        }

        if ( success  &&  doResume )
        {
          Resume() ;
        }
      }
      else
      {
        this. Log?.From().Warn( "Not enqueueing capture data to disk due to age. Data: {0}", item ) ;
      }

      return (success) ;
    }

    /// <summary>
    /// While paused, this returns null without touching the base queue. Items stay queued until the
    /// pause length has passed.
    /// </summary>
    public override CaptureFileData Dequeue()
    {
      CaptureFileData item = null ;

      bool pauseDequeue = false ;

      lock ( _lockObject )
      {
        if ( this._pauseTimestampUtc.HasValue )
        {
          // For example, with a 60-second pause started at 12:00:00 UTC, calls up to 12:00:59
          // return nothing. The first call after that clears the pause and the failure count, then
          // dequeues normally.
          pauseDequeue = ( DateTime.UtcNow - this._pauseTimestampUtc.Value ).TotalSeconds < _pauseSecFromConsecutiveFailures ;
          if ( ! pauseDequeue )
          {
            this._pauseTimestampUtc = null ;
            this._consecutiveFailures = 0 ;
          }
        }
      }

      if ( ! pauseDequeue )
      {
        item = base.Dequeue() ;
      }

      return (item) ;
    }

    #endregion Public Instance Methods

    #region Protected Instance Methods

    /// <summary>
    /// Disk files are reloaded first so that spilled items become available to the work the base
    /// pool does in the same run.
    /// </summary>
    protected override void DoWork()
    {
      EnqueueFromDisk() ;
      base.DoWork() ;
    }

    /// <summary>
    /// Only logs the dropped item. Nothing is written back to disk.
    /// </summary>
    protected override void HandleOverflowDequeuedItem( CaptureFileData item )
    {
      this. Log?.From().Warn( "Dequeueing capture data due to queue being at capacity. Data: {0}", item ) ;
    }

    #endregion Protected Instance Methods

    #region Internal Instance Methods

    /// <summary>
    /// Upload jobs report each outcome here. true covers both success and failures that should not
    /// count toward a pause.
    /// </summary>
    internal void IncrementUploadStatus( bool successOrNotRepeatable )
    {
      lock ( _lockObject )
      {
        if ( successOrNotRepeatable )
        {
          // The reset is skipped when the count is already zero, so a success during an active
          // pause only clears the pause if failures had been counted.
          if ( this._consecutiveFailures > 0 )
          {
            this._consecutiveFailures = 0 ;
            this._pauseTimestampUtc = null ;
          }
        }
        else
        {
          // The timestamp is set only once per pause. For example, with a threshold of 10, the
          // tenth failure starts the pause, and the eleventh and later failures do not extend it.
          if ( ++this._consecutiveFailures >= _minConsecutiveFailuresToPause  &&  ! this._pauseTimestampUtc.HasValue )
          {
            this._pauseTimestampUtc = DateTime.UtcNow ;
          }
        }
      }
    }

    /// <summary>
    /// Writes one item as raw bytes to its own file in SubDirectoryCache, named by
    /// CaptureServerUtility. Any exception is logged and turned into a false result.
    /// </summary>
    internal bool EnqueueToDisk( CaptureFileData item )
    {
      bool success = true ;

      ILogger logger = base.Log ;

      String fileNamePath = FileUtility.ConcatenateDirectoryAndFile( SubDirectoryCache, CaptureServerUtility.GetCaptureFileName( item, false, true ) ) ;

      try
      {
        byte[] data = item.ConvertToByteArray() ;

        BinaryFile file = new BinaryFile( fileNamePath ) ;
        file.OpenWrite() ;
        file.WriterStream.Write( data, 0, data.Length ) ;
        file.Close() ;

        logger?.From().Debug( "Enqueued capture data to disk: {0}", item ) ;
      }
      catch ( Exception eX )
      {
        success = false ;

        logger?.Exception( eX ) ;
      }

      return (success) ;
    }

    /// <summary>
    /// Sort comparer that orders existing files by last write time, oldest first. A missing file
    /// sorts before an existing one, and two missing files compare equal. EnqueueFromDisk skips
    /// missing files later anyway.
    /// </summary>
    private static int CompareFiles( string file1, string file2 )
    {
      int results = 0 ;

      FileInfo fileInfo1 = new FileInfo( file1 ) ;
      FileInfo fileInfo2 = new FileInfo( file2 ) ;

      if ( fileInfo1. Exists )
      {
        if ( fileInfo2. Exists )
        {
          results = fileInfo1.LastWriteTimeUtc.CompareTo( fileInfo2.LastWriteTimeUtc ) ;
        }
        else
        {
          results = 1 ;
        }
      }
      else if ( fileInfo2. Exists )
      {
        results = -1 ;
      }

      return (results) ;
    }

    private void EnqueueFromDisk()
    {
      string[] files = CaptureServerUtility.GetCaptureFilesFromDirectory( this.SubDirectoryCache ) ;
      int      length = (null == files) ? 0 : files.Length ;
      // Nothing is done when there are no files or the memory queue is already at the configured
      // cache size.
      if ( 0 == length  ||  ! ( this.CountQueue < _maxCacheSize ) )
        return ;

      int i ;

      List<string> filePaths = new List<string>( length ) ;
      for ( i = 0 ; i < length ; i ++ )
      {
        filePaths.Add( files[ i ] ) ;
      }

      // Oldest files are loaded first, so the data closest to ageing out is queued before newer
      // data.
      filePaths.Sort( CompareFiles ) ;

      ILogger logger = base.Log ;
      LoggerTimer loggerTimer = new LoggerTimer( logger ) ;

      // One "now" from the timer start is used for every file's age check, so all files in this
      // run are judged against the same instant.
      DateTime timestampUtcNow = loggerTimer.UtcStartTime ;
      TimeSpan diffTimeSpan ;
      String  claimFileName ;

      CaptureFileData item ;

      // A single BinaryFile is reused for every file and closed in the finally block after each
      // read.
      BinaryFile  file = new BinaryFile() ;
      FileInfo    fileInfo ;

      int filesDeleted = 0 ;
      int filesEnqueued = 0 ;

      bool success = false ;
      bool deserializeSuccess = true ;

      length = filePaths.Count ;
      for ( i = 0 ; i < length ; i ++ )
      {
        // Rechecked on every file, so loading stops once the memory queue fills, and the remaining
        // files are left for a later run.
        if ( ! ( this.CountQueue < _maxCacheSize ) )
          break ;

        claimFileName = filePaths[ i ] ;

        fileInfo = new FileInfo( claimFileName ) ;
        if ( ! fileInfo. Exists )
          continue ;

        diffTimeSpan = timestampUtcNow - fileInfo.LastWriteTimeUtc ;
        // Age here comes from the file's last write time, not the item's CreateDateUtc. Files past
        // the limit are deleted unread and counted as deleted but not enqueued.
        if ( _maxReportWindowUtcAgeSec < diffTimeSpan.TotalSeconds )
        {
          FileUtility.DeleteSafe( claimFileName ) ;
          filesDeleted ++ ;
          continue ;
        }

        deserializeSuccess = true ;
        success = false ;
        item = new CaptureFileData() ;
        try
        {
          // A file that cannot be opened is logged and left in place. It is neither counted nor
          // deleted, so a later run tries it again.
          file.OpenRead( claimFileName ) ;
        }
        catch ( Exception eX )
        {
          logger?.Exception( eX, LoggerOptions.None, LoggerLevel.Warning ) ;
          continue ;
        }

        try
        {
          file.ReadData( item ) ;
          // Uses the base pool's single-argument overload, so the memory-versus-disk choice in
          // this class's Enqueue does not apply here.
          success = base.Enqueue( item ) ;
          if ( success )
          {
            filesEnqueued ++ ;
          }
        }
        catch ( Exception eX )
        {
          deserializeSuccess = false ;
          logger?.Exception( eX, LoggerOptions.None, LoggerLevel.Warning ) ;
        }
        finally
        {
          file.Close() ;

          //
          // Remove any file read from disk if it failed to deserialize
          // Or the file was deserialized and successfully enqueued
          ///
          if ( ! deserializeSuccess  ||  success )
          {
            FileUtility.DeleteSafe( claimFileName ) ;
            filesDeleted ++ ;
          }
        }
      }

      //
      // Check if any files were dropped.
      ///
      int filesDropped = filesDeleted - filesEnqueued ;

      if ( 0 != filesDropped )
        loggerTimer. Level = LoggerLevel.Warning ;

      string filesDroppedTxt = (0 != filesDropped) ? $", {filesDropped} Capture data files have been dropped!" : "" ;

      loggerTimer. Suffix = string.Format( CultureInfo.InvariantCulture, "files_enqueued={0}, files_deleted={1}{2}", filesEnqueued, filesDeleted, filesDroppedTxt ) ;
      loggerTimer.Stop() ;
    }

    #endregion Private Instance Methods
  }
}

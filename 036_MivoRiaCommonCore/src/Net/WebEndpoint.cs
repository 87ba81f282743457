/*
 * Holds one queued outbound HTTP request with its retry bookkeeping, and sends such requests from
 * a job that drains WebEndpointQueueJobPool. WebEndpointData carries the URL, method, header text
 * and body, plus attempt counters and timestamps. Static helpers on it decide when an item may be
 * retried or dropped. WebEndpointJob must first get the pool singleton in Initialize. DoWork then
 * repeatedly dequeues into NextResult, builds an HttpRequestMessage from it and sends it through
 * one shared HttpClient. Every sent request, and every failure, is logged, recorded as metrics and
 * reported back to the pool through UpdateStatus.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace MivoRia.Common.Core.Net
{
    /// <summary>
    /// A queued request plus retry state, serialized through both DataContract and protobuf with
    /// members numbered 1 to 9. Instances order by MessageKey, then MessageOrder, then
    /// CreateTimestampUtc.
    /// </summary>
    [DataContract]
    [CPDataContract( AllowByteKeySerialization = false, AllowProtoBufSerialization = true, ProtoContractContext = CPProtoBufContext.Internal )]
    [ProtoContract]
    public class WebEndpointData : BaseVersionedDataAutoMember, IComparable<WebEndpointData>, ICloneable, IEquatable<WebEndpointData>
    {
        private const string    ClassName             = nameof( WebEndpointData );
        public const  byte      CurrentVersionValue   = 0x01;
        /// <summary>
        /// Evaluates to "WebEndpointData.Version"; GetVersionParameters passes it to
        /// RandomizeUtility together with CurrentVersionValue.
        /// </summary>
        public const  string    RandomizeVersionKey   = ClassName + ".Version";

        /// <summary>
        /// Raised only by IncrementAttempts; it picks the backoff multiplier and is checked against
        /// maxPushAttempts in IsReadyForRemoval.
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember( 1 )]
        public byte CountAttempts
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the constructors; it is the base of the age check in IsReadyForRemoval and the
        /// last tie-break in CompareTo.
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember( 2 )]
        public DateTime CreateTimestampUtc
        {
            get;
            set;
        }

        /// <summary>
        /// Newline-separated "Name: value" lines that AddHeadersToRequest parses; the monitor shows
        /// them through GetMonitorContentHeaders.
        /// </summary>
        [AutoMember( MonitorDisplayOverride = nameof( GetMonitorContentHeaders ) )]
        [DataMember]
        [ProtoMember( 3 )]
        public string Headers
        {
            get => _headers;
            set => ConfigParameter.SetMember( ref _headers, value , 0xffff , "WebEndpointData.Headers", ConfigParameter.SetMemberOptions.None );
        }

        /// <summary>
        /// Defaults to Post; when it is Get, AcquirePostData drops PostData so no body is sent.
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember( 4 )]
        public WinHttpMethod HttpMethod { get; set; } = WinHttpMethod.Post;

        /// <summary>
        /// The default DateTime.MinValue means never attempted, which makes IsReadyForAttempt true
        /// with no wait.
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember( 5 )]
        public DateTime LastAttemptTimestampUtc
        {
            get;
            set;
        }

        /// <summary>
        /// First sort key in CompareTo, compared with String.Compare, where null sorts before any
        /// non-null string.
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember( 6 )]
        public string MessageKey
        {
            get => _messageKey;
            set => ConfigParameter.SetMember( ref _messageKey, value , 0xffff , "WebEndpointData.MessageKey", ConfigParameter.SetMemberOptions.None );
        }

        /// <summary>
        /// Second sort key, used when MessageKey values compare equal; it is also logged as
        /// msg_order.
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember( 7 )]
        public Int64 MessageOrder
        {
            get;
            set;
        }

        /// <summary>
        /// The setter stores the caller's array as is; only the copy constructor makes a separate
        /// copy. The monitor shows just its length.
        /// </summary>
        [AutoMember( MonitorDisplayOverride = nameof( GetMonitorContentPostData ) )]
        [DataMember]
        [ProtoMember( 8 )]
        public byte[] PostData
        {
            get => _postData;
            set => _postData = value;
        }

        [AutoMember]
        [DataMember]
        [ProtoMember( 9 )]
        public string Url
        {
            get => _url;
            set => ConfigParameter.SetMember( ref _url, value , 0xffff , "WebEndpointData.Url", ConfigParameter.SetMemberOptions.None );
        }

        public override bool  SerializeUsingProtobuf  => true;
        public override byte  CurrentVersion          => CurrentVersionValue;
        
        /// <summary>
        /// Carries no serialization attributes and is not copied by the copy constructor, so clones
        /// and deserialized items start with the default value.
        /// </summary>
        internal DateTime DequeuedTimestampUtc { get; set; }

        /// <summary>
        /// .ctor
        /// </summary>
        public WebEndpointData()
            : this( DateTime.UtcNow )
        {
        }

        /// <summary>
        /// The parameterless constructor passes DateTime.UtcNow here, so items made without an
        /// argument get the current UTC time as creation time.
        /// </summary>
        public WebEndpointData( DateTime createDateUtc )
        {
            CreateTimestampUtc = createDateUtc;
        }

        /// <summary>
        /// Copies the backing fields directly, skipping the ConfigParameter.SetMember setters. The
        /// body is copied into a new array, and an empty or null source body leaves the copy's body
        /// null.
        /// </summary>
        public WebEndpointData( WebEndpointData other )
        {
            CountAttempts               = other.CountAttempts;
            CreateTimestampUtc          = other.CreateTimestampUtc;
            _headers                    = other._headers;
            HttpMethod                  = other.HttpMethod;
            LastAttemptTimestampUtc     = other.LastAttemptTimestampUtc;
            _messageKey                 = other._messageKey;
            MessageOrder                = other.MessageOrder;

            int length = other._postData?.Length ?? 0;
            if( 0 < length )
            {
                _postData = new byte[length];
                Array.Copy( other._postData, _postData, length );
            }
            _url                        = other._url;
        }

        /// <summary>
        /// Exponential backoff capped at eight times the base: 0 or 1 attempts use the base, 2
        /// doubles it, 3 quadruples it, and anything else, negatives included, multiplies by 8.
        /// With a base of 30, three attempts give 120 s and ten give 240 s.
        /// </summary>
        public static int GetMaxWaitForRetrySec( int maxWaitForRetrySecBase , int countPushAttempts )
        {
            var maxWait = maxWaitForRetrySecBase;
            switch( countPushAttempts )
            {
                case 0:
                case 1:
                    break;
                case 2:
                    maxWait *= 2;
                    break;
                case 3:
                    maxWait *= 4;
                    break;
                default:
                    maxWait *= 8;
                    break;
            }
            return maxWait;
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
        {
            return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
        }

        public static bool IsReadyForAttempt( DateTime utcNow, int maxWaitForRetrySec, DateTime lastAttemptTimestampUtc, int countAttempts )
        {
            // Ready when never attempted, or once the backoff has passed since the last attempt.
            // For example, with a last attempt at 12:00:00, a base of 30 and two attempts, the
            // wait is 60 s, so the item is ready from 12:01:00.
            bool retValue = lastAttemptTimestampUtc.Equals( DateTime.MinValue ) || ( utcNow >= lastAttemptTimestampUtc.AddSeconds( GetMaxWaitForRetrySec( maxWaitForRetrySec, countAttempts ) ) );
            return retValue;
        }

        //--- IClonable -----------------------------------------------------------
        public override object Clone()
        {
            // Goes through the copy constructor, so the clone gets its own body array.
            return new WebEndpointData( this );
        }

        //--- IComparable ---------------------------------------------------------
        public int CompareTo( WebEndpointData other )
        {
            // Compares MessageKey first, then MessageOrder, then creation time, so items with the
            // same key keep their message order.
            var value = String.Compare( _messageKey, other._messageKey );
            if( 0 == value )
            {
                value = MessageOrder.CompareTo( other.MessageOrder );
                if( 0 == value )
                    value = CreateTimestampUtc.CompareTo( other.CreateTimestampUtc );
            }
            return value;
        }

        //--- IEquatable ----------------------------------------------------------
        public bool Equals( WebEndpointData other )
        {
            // Equality is left entirely to ObjectUtility.AutoMemberEquals.
            return ObjectUtility.AutoMemberEquals( this, other );
        }

        //--- Monitor helpers -----------------------------------------------------
        public string GetMonitorContentHeaders()
        {
            // Turns header line breaks into HTML breaks for the monitor; null headers give null.
            return _headers?.Replace( "\n", "<br/>" );
        }

        public string GetMonitorContentPostData()
        {
            // Returns null when there is no body; otherwise it returns the length with digit
            // grouping, e.g. "len=1,234" for 1234 bytes.
            string retValue = null;
            if( _postData != null )
                retValue = $"len={_postData?.Length ?? 0:n0}";
            return retValue;
        }

        //-------------------------------------------------------------------------
        public bool IsReadyForAttempt( DateTime utcNow, int maxWaitForRetrySec )
        {
            // Instance form of the static check, fed with this item's own last-attempt time and
            // attempt count.
            return IsReadyForAttempt( utcNow, maxWaitForRetrySec, LastAttemptTimestampUtc, CountAttempts );
        }

        public bool IsReadyForRemoval( DateTime utcNow, int maxAgeSec, int maxPushAttempts )
        {
            // Removable once its age reaches maxAgeSec or its attempts reach maxPushAttempts. With
            // maxPushAttempts 5, an item with 5 attempts is removable at once; with
            // maxPushAttempts 0 every item is.
            bool retValue = ( utcNow >= CreateTimestampUtc.AddSeconds( maxAgeSec ) ) || !( maxPushAttempts > CountAttempts );
            return retValue;
        }

        public void IncrementAttempts( DateTime utcPushAttemptTimestamp )
        {
            // Stamping the time and raising the count together moves the next IsReadyForAttempt
            // window out by the next backoff step.
            LastAttemptTimestampUtc = utcPushAttemptTimestamp;
            CountAttempts++;
        }

        //--- PRIVATE
        private string      _headers;
        private byte[]      _postData;
        private string      _messageKey;
        private string      _url;
    }
    
    /// <summary>
    /// Job that sends queued WebEndpointData requests and reports each outcome back to the queue
    /// pool.
    /// </summary>
    public class WebEndpointJob : BaseWinHttpWebRequestJob
    {
        /// <summary>
        /// Its value is what DoWebRequest returns, so it decides whether DoWork goes on to the next
        /// queued request.
        /// </summary>
        private bool _continueOnWebRequestError; // continue with the next queued request after a failed one
        private const   string          ClassName                                  = nameof( WebEndpointJob );
        private const   string          TimeIntervalKeyHttpEndpointJob             = "HttpEndpointJob";
        /// <summary>
        /// Metric key under which the length of each request body is recorded; the other key is
        /// handed to the base constructor.
        /// </summary>
        private const   string          TimeIntervalKeyHttpEndpointJobDataLength   = "HttpEndpointJob-DataLength";
        
        private         WebEndpointQueueJobPool _apiEndpointJobPool;
        
        /// <summary>
        /// Shared by every job instance and request, with its timeout taken from
        /// WebEndpointQueueJobPool.TimeoutSecs.
        /// </summary>
        private static  HttpClient      _httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds( WebEndpointQueueJobPool.TimeoutSecs ) };
        
        /// <summary>
        /// The item being processed. HasMoreWebRequests sets it, or a unit test presets it, and
        /// every request and logging helper reads it.
        /// </summary>
        public  WebEndpointData         NextResult  { get; set; }

        //-------------------------------------------------------------------------
        private void AddHeadersToRequest( string headers, HttpRequestMessage req )
        {
            // Lines are trimmed, so CRLF text works. Lines with no colon, or one at position 0,
            // are skipped. The split happens at the first colon, so "Host: a:b" yields the value
            // "a:b". Content-level names go to req.Content.Headers and are silently lost when
            // there is no body; any other name goes to req.Headers. An Add that throws ends the
            // request in DoWebRequest's catch.
            if( !String.IsNullOrEmpty( headers ) )
            {
                string[] lines = headers.Split( '\n' );
                foreach( string line in lines )
                {
                    string aLine = line.Trim();
                    int    index = aLine.IndexOf( ':' );
                    if( !( 0 < index ) )
                        continue;

                    string key   = aLine.Substring( 0, index ).Trim();
                    string value = aLine.Substring( index + 1 ).Trim();
                    // Matching is case-insensitive through the lowercased key; the canonical
                    // header name is written out.
                    switch( key.ToLowerInvariant() )
                    {
                        case "allow":
                            req.Content?.Headers.Add( "Allow", value );
                            break;
                        case "content-disposition":
                            req.Content?.Headers.Add( "Content-Disposition", value );
                            break;
                        case "content-encoding":
                            req.Content?.Headers.Add( "Content-Encoding", value );
                            break;
                        case "content-language":
                            req.Content?.Headers.Add( "Content-Language", value );
                            break;
                        case "content-length":
                            // A Content-Length that does not parse as an Int32 is ignored.
                            if( Int32.TryParse( value, out var length ) )
                                req.Content?.Headers.Add( "Content-Length", length.ToString() );
                            break;
                        case "content-location":
                            req.Content?.Headers.Add( "Content-Location", value );
                            break;
                        case "content-md5":
                            req.Content?.Headers.Add( "Content-MD5", value );
                            break;
                        case "content-range":
                            req.Content?.Headers.Add( "Content-Range", value );
                            break;
                        case "content-type":
                            req.Content?.Headers.Add( "Content-Type", value );
                            break;
                        case "expires":
                            req.Content?.Headers.Add( "Expires", value );
                            break;
                        case "last-modified":
                            req.Content?.Headers.Add( "Last-Modified", value );
                            break;
                        default:
                            req.Headers.Add( key, value );
                            break;
                    }
                }
            }
        }

        //-------------------------------------------------------------------------
        /// <summary>
        /// .ctor
        /// </summary>
        public WebEndpointJob()
            : base( TimeIntervalKeyHttpEndpointJob, null )
        {
        }

        //--- BaseJob -------------------------------------------------------------
        public override bool DoWork()
        {
            // Outside unit-test mode, it dequeues and sends until the queue is empty or
            // DoWebRequest returns false. In unit-test mode it only sends a preset NextResult
            // once. An empty queue returns true.
            bool retValue = true;
            if( !IsInUnitTestMode )
            {
                while( HasMoreWebRequests() )
                {
                    retValue = DoWebRequest();
                    if( !retValue )
                        break;
                }
            }
            else if( NextResult != null )
            {
                retValue = DoWebRequest();
            }

            return retValue;
        }

        //--- protected -----------------------------------------------------------
        protected override WinHttpMethod? HttpMethod => NextResult?.HttpMethod;

        protected override void Initialize()
        {
            // Fails with SingletonNotInitializedException before base initialization when the pool
            // singleton does not exist.
            _apiEndpointJobPool = WebEndpointQueueJobPool.Instance;
            if( _apiEndpointJobPool == null )
                throw new SingletonNotInitializedException( nameof( WebEndpointQueueJobPool ) );

            base.Initialize();
        }

        protected override bool DoWebRequest()
        {
            Clear();

            bool retValue = _continueOnWebRequestError;
            // A null URL skips sending, and the item then gets no log entry and no pool status
            // update.
            var imageUri  = GetNextWebRequestUrl();
            if( imageUri != null )
            {
                try
                {
                    var postData = AcquirePostData();
                    // Falls back to POST with a body or GET without one only when NextResult is
                    // null. The enum name is uppercased, e.g. Post becomes "POST".
                    var reqMethod = NextResult?.HttpMethod ?? ( postData != null ? WinHttpMethod.Post : WinHttpMethod.Get );

                    var method = reqMethod.ToString().ToUpperInvariant();

                    HttpRequestMessage req = new HttpRequestMessage( new HttpMethod( method ), imageUri )
                    {
                        Content = ( postData != null ) ? new ByteArrayContent( postData ) : null,
                    };

                    AddHeadersToRequest( GetNextWebRequestHeaders(), req );

                    // Blocks on the async send. A non-2xx status does not throw and is classified
                    // in ValidateResponseData, while timeouts and transport errors reach the
                    // catch.
                    var response = _httpClient.SendAsync( req ).ConfigureAwait( false ).GetAwaiter().GetResult();

                    ValidateResponseData( (ushort)response.StatusCode );
                }
                catch( Exception e )
                {
                    // HandleException logs the failure and reports it to the pool with return code
                    // 0.
                    HandleException( e );

                    //Break out of Cycle if continue on error is false
                    if( !_continueOnWebRequestError )
                        retValue = false;
                }
            }
            return retValue;
        }

        protected override bool HasMoreWebRequests()
        {
            // Dequeues only while the pool reports being initialized; otherwise NextResult becomes
            // null, which ends DoWork's loop.
            NextResult            = ( _apiEndpointJobPool?.IsInitialized ?? false ) ? _apiEndpointJobPool.Dequeue() : null;
            bool hasMoreRequests = ( NextResult != null );
            return hasMoreRequests;
        }

        protected override string   GetNextWebRequestUrl()      => NextResult?.Url;
        protected override string   GetNextWebRequestHeaders()  => NextResult?.Headers;

        protected override byte[] AcquirePostData()
        {
            // Needs a non-null NextResult; a GET request never carries a body even when PostData
            // is set.
            var postData = NextResult.HttpMethod == WinHttpMethod.Get ? null : NextResult.PostData;
            return postData;
        }

        protected override bool ValidateResponseData( byte[] responseData )
        {
            return false;
        }

        private void ValidateResponseData( ushort returnCode, string exceptionMessage = null )
        {
            DateTime start            = StartRequestTimeUtc;
            // Code 0 (an exception) or any code of 400 and above sets this flag; 2xx counts as
            // success, and 3xx is neither. For example, 503 gives failure with the flag set, while
            // 302 gives failure without it.
            bool     isTimeoutResponse = returnCode == 0 || returnCode >= 400;

            bool isSuccess  = returnCode >= 200 && returnCode < 300;
            var  spanMSec    = CurrentRequestTimeSpanMSec;
            
            LogResponseData( returnCode, isSuccess, spanMSec, exceptionMessage );
            AddMetric( start, isSuccess, (int) spanMSec );

            // Records the body length as the value of a second metric under its own key; this is
            // skipped when there is no metric object.
            TimeIntervalMetricJobObject?.AddMetric
            (
                TimeIntervalKeyHttpEndpointJobDataLength
              , start
              , 0
              , isSuccess
              , NextResult.PostData?.Length ?? 0
              , false
              , null
              , null
              , null
            );

            // Reports the outcome for the current item so the pool can update it.
            _apiEndpointJobPool?.UpdateStatus( NextResult, isSuccess, returnCode, isTimeoutResponse );
        }

        protected override void HandleException( Exception ex )
        {
            base.HandleException( ex );

            // Only an inner WebException replaces the outer exception as the source of the logged
            // message; in every other case the outer exception is used.
            var inner = ex?.InnerException;
            
            Exception logger;
            switch( ex )
            {
                case System.Net.WebException _:
                    logger = ex;
                    break;
                case Exception _ when inner is System.Net.WebException:
                    logger = inner;
                    break;
                case System.Net.Http.HttpRequestException _:
                    logger = ex;
                    break;
                case Exception _ when inner is System.Net.Http.HttpRequestException:
                    logger = ex;
                    break;
                default:
                    logger = ex;
                    break;
            }

            // Reporting code 0 makes the failure count as unsuccessful and sets the timeout flag
            // in the pool update.
            ValidateResponseData( 0, Logger.GetExceptionMessage( logger ) );
        }

        //-------------------------------------------------------------------------
        private void LogResponseData( ushort returnCode, bool isSuccess, double spanMSec, string exceptionMessage = null )
        {
            // Nothing is logged unless Log is a Logger.
            if( !( Log is Logger aLog ) )
                return;

            var lenPostData = NextResult.PostData?.Length ?? 0;

            // When API display is on, a non-empty body is also logged, decoded as UTF-8.
            if( WebEndpointQueueJobPool.ShowApi && 0 < lenPostData )
            {
                WebEndpointQueueJobPool.LogApiPostData( aLog, Encoding.UTF8.GetString( NextResult.PostData ) );
            }

            // The span in milliseconds is shown in seconds with three decimals, e.g. 1534 ms shows
            // as 1.534. The length part appears only when there is a body.
            string strMessage = $"{ClassName}.ValidateResponseData - span={spanMSec / 1000.0d:f3}; {( 0 < lenPostData ? $", len={lenPostData:n0}" : "" )}; retcode={returnCode}; {( isSuccess ? "success" : "failure" )}; url=\"{NextResult.Url}\"; headers_len={NextResult.Headers?.Length ?? 0:n0}; msg_order={NextResult.MessageOrder:n0}";
            if( !isSuccess && !String.IsNullOrEmpty( exceptionMessage ) )
                strMessage += "; exception=\"" + exceptionMessage + "\"";

            // Successes are logged at Info level and failures at Warn level.
            if( isSuccess )
                aLog.Info( strMessage );
            else
                aLog.Warn( strMessage );
        }
    }
}

/*
 * Queues outgoing email messages and hands them to a fixed set of EmailJob workers, building on
 * QueueJobPool, which holds the shared _queueData under _lockQueue. Callers add messages through
 * the Send overloads, which route into Enqueue, and workers pull them through Dequeue. Dequeue
 * drops stale or repeatedly failed messages and rotates any that must wait. A message with a key
 * stays in the pending set from dequeue until a successful send event, a re-enqueue or the timed
 * cleanup in DoWork removes it. Each successful send records a timestamp for its key, which holds
 * back later messages with the same key. Initialize must run before Send; it creates the jobs,
 * wires their events and sets the order counter from the queued messages.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Threading;

namespace MivoRia.Common.Core.Net
{
    public class EmailJobPool : QueueJobPool<EmailMessage, EmailJob>, IMonitorQuery
    {
        #region [ Constants            ]

        public const string ClassName = nameof( EmailJobPool );
            
        public const byte   CurrentVersionValue = 1;

        private const string CacheFileName = "email_message_list_job_cache.dat.gz";

        private const string HostDefault = "mail.example";

        #endregion


        #region [ Events               ]

        public event EventHandler<EmailEventArgs>
                        OnAfterSend;

        public event EventHandler<EmailEventArgs>
                        OnBeforeSend;

        #endregion


        #region [ Fields               ]

        private int _port = EmailUtility.ParameterPortLimits.DefaultInt;

        /// <summary>
        /// Highest order number issued or found in the queue; GetNextOrderNumber increments it
        /// atomically.
        /// </summary>
        private long 
            _queueOrderNumber;

        private long 
            _sendCounter;

        private long 
            _sendCounterSuccess;

        /// <summary>
        /// Time of the last successful send for each message key, written by
        /// RemoveFromPendingMessages and read by HasOlderMessage.
        /// </summary>
        private Dictionary<string,DateTime>
            _dictionaryHistoricalMessageTimestamps    = new Dictionary<string,DateTime>();

        /// <summary>
        /// Keyed messages handed out by Dequeue and not yet confirmed or expired; guarded by
        /// _lockQueue like the queue itself.
        /// </summary>
        private HashSet<EmailMessage> 
            _setPendingMessages                       = new HashSet<EmailMessage>();

        private TimeSpan
            _spanMinMessageAgeSecToRemove;

        private TimeSpan
            _spanMinSleepSecBetweenFailures;

        #endregion


        #region [ Properties           ]

        /// <summary>
        /// Read under _lockQueue because workers change the dictionary concurrently.
        /// </summary>
        public int CountHistoricalMessagesTimestamps
        {
            get { lock( _lockQueue ) return _dictionaryHistoricalMessageTimestamps.Count; }
        }

        public int CountPendingMessages
        {
            get { lock( _lockQueue ) return _setPendingMessages.Count; }
        }

        public string Host 
        { 
            get { return _host; } 
            // A null, empty or whitespace-only host falls back to HostDefault, so Host is never
            // null.
            protected set { if( value != null && 0 < value.Trim().Length ) _host = value; else _host = HostDefault; } 
        }
 
        public bool IsRunning
        {
            get { return IsInitialized; }
        }

        public int Port 
        { 
            get { return _port; } 
            // Out-of-range values are passed through EmailUtility.ParameterPortLimits.Validate
            // rather than stored as given.
            protected set { _port = EmailUtility.ParameterPortLimits.Validate( value ); } 
        }
            
        public DateTime PreviousPendingCleanup
        { 
            get; 
            private set; 
        }

        public long SendCounter
        {
            // Adding zero with Interlocked gives an atomic read of the 64-bit counter, even where
            // plain long reads are not atomic.
            get { return Interlocked.Add( ref _sendCounter, 0 ); }
        }
        public long SendCounterSuccess
        {
            get { return Interlocked.Add( ref _sendCounterSuccess, 0 ); }
        }

        /// <summary>
        /// When set, Dequeue uses this instead of DateTime.UtcNow; the cleanup and success
        /// timestamps still use the real clock.
        /// </summary>
        public DateTime? UtcNowOverride 
        { 
            get; 
            set; 
        }

        #endregion

        #region [ IMonitorQuery        ]

        private string 
            _monitorName = "email";
            
        public virtual string MonitorName
        {
            get { return _monitorName; }
            // Changeable only before initialization; the value is capped at 64 characters and
            // lowercased, and setting it while running throws.
            set { if( ! IsInitialized ) ConfigParameter.SetMember( ref _monitorName, value, 64, "EmailJobPool.MonitorName", ConfigParameter.SetMemberOptions.Log | ConfigParameter.SetMemberOptions.ForceToLower ); else throw new InvalidOperationException( "The 'EmailJobPool.MonitorName' cannot be set while the job-pool is running." );  }
        }

        private string 
            _monitorDescription = "Displays the email stats for the given application.";

        public virtual string MonitorDescription
        {
            get { return _monitorDescription; }
            set { if( ! IsInitialized ) ConfigParameter.SetMember( ref _monitorDescription, value, 1024, "EmailJobPool.MonitorDescription", ConfigParameter.SetMemberOptions.Log );  else throw new InvalidOperationException( "The 'EmailJobPool.MonitorDescription' cannot be set while the job-pool is running." );  }
        }

        private string 
            _host = HostDefault;
            
        #endregion
            

        #region [ Constructors         ]

        public EmailJobPool()
            : this( EmailUtility.Host, EmailUtility.Port, 1, CacheFileName )
        {
        }

        public EmailJobPool( string host )
            : this( host, EmailUtility.Port, 1, CacheFileName )
        {
        }

        public EmailJobPool( string host, int port )
            : this( host, port, 1, CacheFileName )
        {
        }

        public EmailJobPool( string host, int port, int maxParallelJobs )
            : this( host, port, maxParallelJobs, CacheFileName )
        {
        }

        /// <summary>
        /// A null cacheFileName falls back to CacheFileName; the age and sleep limits are read from
        /// EmailUtility once here, so later changes there do not affect this pool.
        /// </summary>
        public EmailJobPool( string host, int port, int maxParallelJobs, string cacheFileName )
            : base( CurrentVersionValue
                  , cacheFileName ?? CacheFileName
                  , FileUtility.DirectoryCache
                  , maxParallelJobs 
                  )
        {
            Host = host;
            Port = port;

            _spanMinMessageAgeSecToRemove = new TimeSpan( 0, 0, 0, EmailUtility.MinMessageAgeSecOldToRemove  );
            _spanMinSleepSecBetweenFailures = new TimeSpan( 0, 0, 0, EmailUtility.MinSleepSecBetweenFailures );

            // Caps how many messages the base queue holds.
            MaxQueueSize = EmailUtility.MaxCacheSize;
        }

        #endregion


        #region [ Static               ]

        /// <summary> Returns a list of all the randomize parameters for the email message. </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string,RandomizeParameter> parameters )
        {
            // The given dictionary is changed in place and returned; a null argument gets a new
            // one.
            IDictionary<string,RandomizeParameter> 
                result = parameters ?? new Dictionary<string,RandomizeParameter>();

            // Only version 1 adds an entry; any other version returns the dictionary unchanged.
            switch( version )
            {
                case 1:
                    result[ "EmailMessage.Priority" ] = ZeroedRandomizeParameter.Instance;
                    break;
            }

            return result;
        }

        #endregion


        #region [ Methods              ]

        /// <summary>
        /// Returns the first message that is ready to send, or null if none is ready. Expired or
        /// failed messages are discarded, and waiting ones go back to the tail. For example, with
        /// queue [A waits, B too old, C waits]: A is requeued and remembered, B is dropped, C is
        /// requeued, and A comes round again, so the loop ends with null and a queue of [A, C].
        /// </summary>
        public override EmailMessage Dequeue()
        {
            EmailMessage
                result = null;
            EmailMessage
                firstRequeued = null;
            DateTime
                utcNow = UtcNowOverride ?? DateTime.UtcNow;
            int
                count = 0;

            lock( _lockQueue )
            {
                // count shrinks only when a message is dropped; when every message is dropped it
                // reaches zero and the loop ends on an empty queue.
                count = _queueData.Count;
                while( 0 < count )
                {
                    var 
                        msg = _queueData.Dequeue();

                    // Messages failing this check are not re-enqueued, so they leave the queue for
                    // good.
                    if( msg.IsNotTooOld( utcNow, _spanMinMessageAgeSecToRemove ) && ! msg.HasTooManyFailures )
                    {
                        if( ShouldSendMessage( msg, utcNow ) )
                        {
                            msg.DequeuedTimestampUtc = utcNow;
                            if( msg.HasMessageKey )
                                _setPendingMessages.Add( msg );
                            result = msg;
                            break;
                        }
                        // Requeued messages keep their relative order, so seeing firstRequeued
                        // again means every remaining message has been checked once.
                        _queueData.Enqueue( msg );
                        if( firstRequeued != null )
                        {
                            if( ReferenceEquals( firstRequeued, msg ) )
                                break;
                        }
                        else
                        {
                            firstRequeued = msg;
                        }
                    }
                    else
                    {
                        --count;
                    }
                }
            }

            return result;
        }
        
        public string GetMonitorResults( IDictionary<string,string> parameters, IMonitorQueryResponseContext responseContext )
        {
            var 
                writer = new HtmlWriter();
            var
                format = MonitorFormat.None;
            long
                counter = SendCounter;
            long 
                counterSucccess = SendCounterSuccess;
            double
                percent = MathUtility.GetPercentage( counterSucccess, counter );

            writer.Append( MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName) );

            writer.Table();

            writer.TableKeyValueHeader();
            writer.TableKeyValueRecord( "Send-Counter"                        , counter                                  .ToString( "n0", CultureInfo.InvariantCulture ) );
            writer.TableKeyValueRecord( "Send-Counter-Success"                , counterSucccess                          .ToString( "n0", CultureInfo.InvariantCulture ) );
            writer.TableKeyValueRecord( "Send-Success-%"                      , percent                                  .ToString( "f2", CultureInfo.InvariantCulture ) );
            writer.TableKeyValueRecord( "Cached-Count"                        , this.CountQueue                          .ToString( "n0", CultureInfo.InvariantCulture ) );
            writer.TableKeyValueRecord( "Count-Pending-Messages"              , this.CountPendingMessages                                                                );
            writer.TableKeyValueRecord( "Count-Historical-Message-Timestamps" , $"{this.CountHistoricalMessagesTimestamps:n0}"                                            );
            writer.TableEnd().BodyEndHtmlEnd();

            return writer.ToString();
        }
        
        public override bool Enqueue( EmailMessage item, bool doResume )
        {
            if( item == null )
                return false;

            lock( _lockQueue )
            {
                // A message coming back into the queue stops counting as pending, so it no longer
                // blocks itself or same-key messages through the pending set.
                if( item.HasMessageKey ) _setPendingMessages.Remove( item );
            }

            return base.Enqueue( item, doResume );
        }
        
        /// <summary>
        /// Runs the time-limited pending cleanup on each work cycle before the base processing.
        /// </summary>
        protected override void DoWork()
        {
            CleanupPendingMessages( DateTime.UtcNow );

            base.DoWork();
        }

        /// <summary>
        /// Jobs are created once for MaxParallelJobs, all with the pool's host and port. The pool's
        /// event handlers are copied onto each job here, so handlers attached to OnAfterSend or
        /// OnBeforeSend after Initialize never reach the jobs.
        /// </summary>
        protected override void Initialize()
        {
            EmailJob
                job;
            int
                count = MaxParallelJobs;

            for( int i = 0; i < count; ++i )
            {
                job = new EmailJob( _host, _port, null );
                // The pool's own handler keeps the counters and the pending set in step with each
                // send.
                job.OnAfterSend += job_OnAfterSend;
                if( OnAfterSend  != null ) job.OnAfterSend  += OnAfterSend;
                if( OnBeforeSend != null ) job.OnBeforeSend += OnBeforeSend;

                AddProtected( job );
            }

            // After base initialization, the queued messages are scanned so that new order numbers
            // continue above the highest existing keyed order. For example, if the queue holds
            // orders 3 and 7, the next GetNextOrderNumber returns 8.
            base.Initialize();

            lock( _lockQueue )
            {
                foreach( var o in _queueData )
                {
                    if( o.HasMessageKey && 0 < o.MessageOrder )
                    {
                        if( _queueOrderNumber < o.MessageOrder )
                        {
                            _queueOrderNumber = o.MessageOrder;
                        }
                    }
                }
            }
        }

        /// <summary> Sends email message using the default values from EmailUtility. </summary>
        public void Send( string subject, string body )
        {
            Send( EmailUtility.From, EmailUtility.To, null, null, subject, body, false, null, MailPriority.Normal );
        }

        /// <summary> Sends email message using the default 'From' email address. </summary>
        public void Send( string to, string subject, string body )
        {
            Send( EmailUtility.From, to, null, null, subject, body, false, null, MailPriority.Normal );
        }

        /// <summary> Sends email message as a non-HTML email where the 'To' email address is NOT already known. </summary>
        public void Send( string from, string to, string subject, string body )
        {
            Send( from, to, null, null, subject, body, false, null, MailPriority.Normal );
        }

        /// <summary> Sends email message where the 'To' email address is NOT already known. </summary>
        public void Send( string from, string to, string subject, string body, bool isBodyHtml )
        {
            Send( from, to, null, null, subject, body, isBodyHtml, null, MailPriority.Normal );
        }

        public void Send( string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml )
        {
            Send( from, to, cc, bcc, subject, body, isBodyHtml, null, MailPriority.Normal );
        }

        public void Send( string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml, MailPriority priority )
        {
            Send( from, to, cc, bcc, subject, body, isBodyHtml, null, priority );
        }

        /// <summary>
        /// Builds an EmailMessage from the fields and passes it on; the shorter overloads fill in
        /// defaults such as normal priority and null cc, bcc and bodyHtml.
        /// </summary>
        public void Send( string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml, string bodyHtml, MailPriority priority )
        {
            var
                entry = new EmailMessage( from,
                                          to,
                                          cc,
                                          bcc,
                                          subject,
                                          body,
                                          isBodyHtml,
                                          bodyHtml,
                                          priority
                                         );

            Send( entry );
        }

        /// <summary>
        /// Throws for a null message or an uninitialized pool; otherwise enqueues with doResume set
        /// to true.
        /// </summary>
        public void Send( EmailMessage msg )
        {
            if( msg == null )
                throw new ArgumentNullException( nameof(msg) );
            if( ! IsInitialized ) 
                throw new InvalidOperationException( $"The '{nameof(EmailJobPool)}' must be initialized in order to 'Send' messages." );

            Enqueue( msg, true );
        }
        
        /// <summary>
        /// Safe to call from any thread; each call returns a distinct, increasing value.
        /// </summary>
        public long GetNextOrderNumber() => Interlocked.Increment( ref _queueOrderNumber );

        /// <summary> Removes the message from the list of pending messages; assuming it already exists in the list. </summary>
        public bool RemoveFromPendingMessages( EmailMessage msg, bool isSuccess )
        {
            // Keyless or null messages are never tracked, so they return false at once.
            if( ! (msg?.HasMessageKey == true) )
                return false;

            lock( _lockQueue )
            {
                // The success timestamp is written even when the message was no longer in the
                // pending set; the return value only reports whether it was removed from the set.
                if( isSuccess )
                    _dictionaryHistoricalMessageTimestamps[ msg.MessageKey ] = DateTime.UtcNow;
                return _setPendingMessages.Remove( msg );
            }
        }

        #endregion


        #region [ Event Handlers       ]
        
        /// <summary>
        /// Counts every send attempt. A failed message is left in the pending set until Enqueue or
        /// the cleanup removes it.
        /// </summary>
        private void job_OnAfterSend( object sender, EmailEventArgs e )
        {
            bool
                success = e.Success;

            this.IncrementSendCounter( success );

            if( success )
            {
                RemoveFromPendingMessages( e.Message, true );
            }
        }

        #endregion
                
        
        #region [ Support              ]
        
        private void IncrementSendCounter( bool success )
        {
            Interlocked.Increment( ref _sendCounter );
            if( success )
                Interlocked.Increment( ref _sendCounterSuccess );
        }

        /// <summary>
        /// Runs at most once per half of PendingMessagesTimeoutSecs. For example, with a 600 second
        /// timeout, calls within 300 seconds of the last run return at once. Each run removes
        /// pending messages dequeued more than the full timeout ago, so a send that never reports
        /// back stops blocking its key.
        /// </summary>
        private void CleanupPendingMessages( DateTime utcNow )
        {
            lock( _lockQueue )
            {
                //  Self adjust or postpone
                if( PreviousPendingCleanup > utcNow.AddSeconds( -EmailUtility.PendingMessagesTimeoutSecs / 2 ) ) 
                    return;

                //  Update time
                PreviousPendingCleanup = utcNow;

                //  Quick check for empty
                if( 0 == CountPendingMessages )
                    return;

                // Anything dequeued before this instant counts as abandoned.
                DateTime
                    utcTimeout = utcNow.AddSeconds( - EmailUtility.PendingMessagesTimeoutSecs );
                List<EmailMessage> 
                    listRemove = null;

                // Matches are collected first because removing from a HashSet while enumerating it
                // throws.
                foreach( var o in _setPendingMessages )
                {
                    if( o.DequeuedTimestampUtc < utcTimeout )
                    {
                        if( listRemove == null )
                            listRemove = new List<EmailMessage>();
                        listRemove.Add( o );
                    }
                }

                if( listRemove != null )
                {
                    foreach( var o in listRemove )
                        _setPendingMessages.Remove( o );
                }
            }
        }

        /// <summary>
        /// A message is sendable only if its failure back-off has passed and no earlier message
        /// with the same key must go first.
        /// </summary>
        private bool ShouldSendMessage( EmailMessage msg, DateTime utcNow )
        {
            return msg.IsNotSleeping( utcNow, _spanMinSleepSecBetweenFailures )
                && ! HasOlderMessage( msg, utcNow )
                 ;
        }

        /// <summary>
        /// Holds a keyed message back in two cases. The first is when the same key was sent
        /// successfully less than PendingMessagesDelayFactorMSec ago. The second is when a
        /// lower-ordered message with the same key and no failures is still pending or queued.
        /// Keyless messages are never held back.
        /// </summary>
        private bool HasOlderMessage( EmailMessage msg, DateTime utcNow )
        {
            if( ! msg.HasMessageKey )
                return false;

            var
                key = msg.MessageKey;

            //  Check timestamp of previously processed
            if( _dictionaryHistoricalMessageTimestamps.TryGetValue( key, out DateTime dt ) )
            {
                var
                    delta = ( utcNow - dt ).TotalMilliseconds;

                // A negative delta, where the recorded time is later than utcNow, does not block
                // the message.
                if( 0 <= delta && delta < EmailUtility.PendingMessagesDelayFactorMSec )
                    return true;
            }

            var 
                order = msg.MessageOrder;

            // Pending and queued messages are both checked, so the older message holds back this
            // one whether it is waiting in the queue or being sent. Messages with failures do not
            // block, so a failing message cannot stall later ones with its key.
            foreach( var o in _setPendingMessages )
            {
                if( key == o.MessageKey && o.MessageOrder < order && 0 == o.CountFailures ) 
                    return true;
            }

            foreach( var o in _queueData )
            {
                if( key == o.MessageKey && o.MessageOrder < order && 0 == o.CountFailures ) 
                    return true;
            }
            
            return false;
        }

        #endregion
    }
}

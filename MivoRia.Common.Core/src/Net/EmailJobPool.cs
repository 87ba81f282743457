/*
 * Queues email messages and hands them out to a fixed set of EmailJob workers that deliver them
 * through one SMTP host and port. Dequeue drops messages that are too old or have failed too
 * often, and defers messages that are sleeping after a failure or that must wait for an earlier
 * message with the same key. Keyed messages that have been handed out stay in a pending set until
 * a successful send, a re-enqueue or a timeout cleanup removes them. The time of each successful
 * keyed send is kept so that the next message with that key can be held back. The queue, pending
 * set and timestamps are guarded by _lockQueue, and Initialize must run before Send accepts
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Mail;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Net
{
    public class EmailJobPool : QueueJobPool<EmailMessage, EmailJob>, IMonitorQuery
    {
        public const string ClassName = "EmailJobPool";
        /// <summary>
        /// Passed to the base pool and compared in GetVersionParameters; only this version gets the
        /// priority parameter zeroed.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        private const string CacheFileName = "email_message_list_job_cache.dat.gz";
        private const string HostDefault = "mail.example";

        private string _host = HostDefault;
        private int _port = EmailUtility.ParameterPortLimits.DefaultInt;
        /// <summary>
        /// Maps a message key to the UTC time of its last successful send; entries are only added
        /// or overwritten in this class, so the count grows with each distinct key.
        /// </summary>
        private Dictionary<string, DateTime> _dictionaryHistoricalMessageTimestamps = new Dictionary<string, DateTime>();
        /// <summary>
        /// Highest order number issued so far; Initialize raises it to match cached messages and
        /// GetNextOrderNumber increments it.
        /// </summary>
        private long _queueOrderNumber = 0;
        /// <summary>
        /// Keyed messages returned by Dequeue and not yet confirmed; membership relies on
        /// EmailMessage equality because this is a HashSet.
        /// </summary>
        private HashSet<EmailMessage> _setPendingMessages = new HashSet<EmailMessage>();

        /// <summary>
        /// Both counters change only through Interlocked, so concurrent job callbacks never lose an
        /// increment.
        /// </summary>
        private long _sendCounter;
        private long _sendCounterSuccess;

        /// <summary>
        /// Both spans are built from whole seconds in the constructor and are not changed
        /// afterwards.
        /// </summary>
        private TimeSpan _spanMinMessageAgeSecToRemove;
        private TimeSpan _spanMinSleepSecBetweenFailures;

        public event EventHandler<EmailEventArgs> OnAfterSend;
        public event EventHandler<EmailEventArgs> OnBeforeSend;

        public int CountHistoricalMessagesTimestamps
        {
            get
            {
                // The lock is needed because the dictionary is written under _lockQueue from job
                // callbacks.
                lock (_lockQueue)
                {
                    return _dictionaryHistoricalMessageTimestamps.Count;
                }
            }
        }

        public int CountPendingMessages
        {
            get
            {
                lock (_lockQueue)
                {
                    return _setPendingMessages.Count;
                }
            }
        }

        public string Host
        {
            get { return _host; }
            protected set
            {
                // Null or whitespace-only input falls back to HostDefault; other values are stored
                // untrimmed.
                if (value != null && 0 < value.Trim().Length)
                {
                    _host = value;
                }
                else
                {
                    _host = HostDefault;
                }
            }
        }

        public bool IsRunning
        {
            get { return IsInitialized; }
        }

        public int Port
        {
            get { return _port; }
            protected set { _port = EmailUtility.ParameterPortLimits.Validate(value); }
        }

        public DateTime PreviousPendingCleanup { get; private set; }

        public long SendCounter
        {
            // Adding zero returns the current value atomically, which a plain read of a long does
            // not guarantee on 32-bit platforms.
            get { return Interlocked.Add(ref _sendCounter, 0); }
        }

        public long SendCounterSuccess
        {
            get { return Interlocked.Add(ref _sendCounterSuccess, 0); }
        }

        /// <summary>
        /// When set, only Dequeue uses it; DoWork and RemoveFromPendingMessages still read the real
        /// clock.
        /// </summary>
        public DateTime? UtcNowOverride { get; set; }

        #region IMonitorQuery Members

        private string _monitorName = "email";
        private string _monitorDescription = "Displays the email stats for the given application.";

        public virtual string MonitorName
        {
            get { return _monitorName; }
            set
            {
                // Both monitor settings may change only before initialization; afterwards the
                // setter throws. The name is limited to 64 characters and lowercased.
                if (!IsInitialized)
                {
                    ConfigParameter.SetMember(
                        ref _monitorName,
                        value,
                        64,
                        "EmailJobPool.MonitorName",
                        ConfigParameter.SetMemberOptions.Log | ConfigParameter.SetMemberOptions.ForceToLower
                        );
                }
                else
                {
                    throw new InvalidOperationException("The 'EmailJobPool.MonitorName' cannot be set while the job-pool is running.");
                }
            }
        }

        public virtual string MonitorDescription
        {
            get { return _monitorDescription; }
            set
            {
                if (!IsInitialized)
                {
                    ConfigParameter.SetMember(
                        ref _monitorDescription,
                        value,
                        1024,
                        "EmailJobPool.MonitorDescription",
                        ConfigParameter.SetMemberOptions.Log
                        );
                }
                else
                {
                    throw new InvalidOperationException("The 'EmailJobPool.MonitorDescription' cannot be set while the job-pool is running.");
                }
            }
        }

        #endregion IMonitorQuery Members


        public EmailJobPool()
            : this(EmailUtility.Host, EmailUtility.Port, 1, CacheFileName)
        {
        }

        public EmailJobPool(string host)
            : this(host, EmailUtility.Port, 1, CacheFileName)
        {
        }

        public EmailJobPool(string host, int port)
            : this(host, port, 1, CacheFileName)
        {
        }

        public EmailJobPool(string host, int port, int maxParallelJobs)
            : this(host, port, maxParallelJobs, CacheFileName)
        {
        }

        /// <summary>
        /// A null cache file name falls back to the default; host and port go through their setters
        /// so empty or out-of-range input is replaced or validated.
        /// </summary>
        public EmailJobPool(string host, int port, int maxParallelJobs, string cacheFileName)
            : base(CurrentVersionValue, cacheFileName ?? CacheFileName, FileUtility.DirectoryCache, maxParallelJobs)
        {
            Host = host;
            Port = port;
            // TimeSpan(days, hours, minutes, seconds), so the EmailUtility values are read as
            // seconds.
            _spanMinMessageAgeSecToRemove = new TimeSpan(0, 0, 0, EmailUtility.MinMessageAgeSecOldToRemove);
            _spanMinSleepSecBetweenFailures = new TimeSpan(0, 0, 0, EmailUtility.MinSleepSecBetweenFailures);
            MaxQueueSize = EmailUtility.MaxCacheSize;
        }

        /// <summary>
        /// Provides the augmented parameter dictionary that is usd in creating the unique id.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // A null argument yields a new dictionary; otherwise the caller's dictionary is
            // modified in place and returned.
            var d = parameters ?? new Dictionary<string, RandomizeParameter>();
            if (CurrentVersionValue == version)
            {
                d["EmailMessage.Priority"] = ZeroedRandomizeParameter.Instance;
            }
            return d;
        }

        /// <summary>
        /// Rotates the queue: expired or failed messages are discarded, deferred ones go to the
        /// back, and the first sendable one is returned. Example: queue [A sleeping, B expired, C
        /// ready] requeues A, drops B and returns C. Queue [A sleeping, D blocked] requeues both,
        /// meets A again and returns null. countInitial only falls when a message is dropped, so
        /// the loop ends by break or by draining every message.
        /// </summary>
        public override EmailMessage Dequeue()
        {
            EmailMessage rslt = null;
            var now = UtcNowOverride ?? DateTime.UtcNow;
            var countInitial = 0;
            EmailMessage msg;
            EmailMessage msgFirstInvalid = null;
            lock (_lockQueue)
            {
                countInitial = _queueData.Count;
                while (0 < countInitial)
                {
                    msg = _queueData.Dequeue();
                    // Such messages are removed permanently and never re-enqueued.
                    if (!msg.IsNotTooOld(now, _spanMinMessageAgeSecToRemove) || msg.HasTooManyFailures)
                    {
                        --countInitial;
                        continue;
                    }
                    if (ShouldSendMessage(msg, now))
                    {
                        // This timestamp is what CleanupPendingMessages compares against its
                        // timeout.
                        msg.DequeuedTimestampUtc = now;
                        if (msg.HasMessageKey)
                        {
                            _setPendingMessages.Add(msg);
                        }
                        rslt = msg;
                        break;
                    }

                    // Requeuing at the back keeps rotation going; msgFirstInvalid marks where one
                    // full pass ends.
                    _queueData.Enqueue(msg);
                    if (null != msgFirstInvalid)
                    {
                        if (object.ReferenceEquals(msgFirstInvalid, msg))
                        {
                            break;
                        }
                        continue;
                    }
                    msgFirstInvalid = msg;
                }
            }
            return rslt;
        }

        public string GetMonitorResults(
            IDictionary<string, string> parameters,
            IMonitorQueryResponseContext responseContext)
        {
            var html = new HtmlWriter();

            MonitorFormat monitorFormat = default(MonitorFormat);
            {
                // Counters are read once so the percentage matches the two figures shown.
                var send = SendCounter;
                var sendSuccess = SendCounterSuccess;
                var successPercent = MathUtility.GetPercentage(sendSuccess, send);


                #region Add title

                html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));

                #endregion Add title

                #region Table

                html.Table(); // table

                {
                    html.TableKeyValueHeader();
                    html.TableKeyValueRecord("Send-Counter", send.ToString("n0", CultureInfo.InvariantCulture));
                    html.TableKeyValueRecord("Send-Counter-Success", sendSuccess.ToString("n0", CultureInfo.InvariantCulture));
                    html.TableKeyValueRecord("Send-Success-%", successPercent.ToString("f2", CultureInfo.InvariantCulture));
                    html.TableKeyValueRecord("Cached-Count", CountQueue.ToString("n0", CultureInfo.InvariantCulture));
                    html.TableKeyValueRecord("Count-Pending-Messages", CountPendingMessages);
                    html.TableKeyValueRecord("Count-Historical-Message-Timestamps", string.Format("{0:n0}", CountHistoricalMessagesTimestamps));
                }

                html.TableEnd(); // table

                #endregion Table
            }

            html.BodyEndHtmlEnd();
            return html.ToString();
        }

        public override bool Enqueue(EmailMessage item, bool doResume)
        {
            // Null items are rejected without touching the queue or the pending set.
            if (null == item)
            {
                return false;
            }
            lock (_lockQueue)
            {
                // A message going back into the queue is no longer pending; Dequeue adds it again
                // when it is handed out.
                if (item.HasMessageKey)
                {
                    _setPendingMessages.Remove(item);
                }
            }
            return base.Enqueue(item, doResume);
        }

        protected override void DoWork()
        {
            // Runs on every work cycle, but CleanupPendingMessages limits itself to one scan per
            // half timeout.
            this.CleanupPendingMessages(DateTime.UtcNow);
            base.DoWork();
        }

        /// <summary>
        /// Creates MaxParallelJobs workers with the host and port current at this moment. Public
        /// event handlers are copied onto each job here, so subscribers added after Initialize
        /// never reach the jobs. The internal handler is subscribed first, so counters and the
        /// pending set update before external handlers run.
        /// </summary>
        protected override void Initialize()
        {
            {
                int count = this.MaxParallelJobs;
                EmailJob job;
                for (int i = 0; i < count; ++i)
                {
                    job = new EmailJob(_host, _port);
                    job.OnAfterSend += new EventHandler<EmailEventArgs>(job_OnAfterSend);
                    if (null != this.OnAfterSend)
                    {
                        job.OnAfterSend += this.OnAfterSend;
                    }
                    if (null != this.OnBeforeSend)
                    {
                        job.OnBeforeSend += this.OnBeforeSend;
                    }
                    base.AddProtected(job);
                }
            }
            // After base initialization the queue is scanned so that numbering resumes above the
            // cached keyed messages. Example: orders 3, 7 and 5 set the counter to 7, so the next
            // number is 8.
            base.Initialize();
            lock (_lockQueue)
            {
                foreach (var msg in _queueData)
                {
                    if (msg.HasMessageKey && msg.MessageOrder > _queueOrderNumber)
                    {
                        _queueOrderNumber = msg.MessageOrder;
                    }
                }
            }
        }

        public void Send(string subject, string body)
        {
            // Each short overload fills defaults (EmailUtility sender or recipient, no cc or bcc,
            // no separate HTML body, normal priority) and funnels into the nine-argument form.
            Send(EmailUtility.From, EmailUtility.To, null, null, subject, body, false, null, MailPriority.Normal);
        }

        public void Send(string to,
                         string subject,
                         string body)
        {
            Send(EmailUtility.From, to, null, null, subject, body, false, null, MailPriority.Normal);
        }

        public void Send(string from,
                         string to,
                         string subject,
                         string body)
        {
            Send(from, to, null, null, subject, body, false, null, MailPriority.Normal);
        }

        public void Send(string from,
                         string to,
                         string subject,
                         string body,
                         bool isBodyHtml)
        {
            Send(from, to, null, null, subject, body, isBodyHtml, null, MailPriority.Normal);
        }

        public void Send(string from,
                         string to,
                         string cc,
                         string bcc,
                         string subject,
                         string body,
                         bool isBodyHtml)
        {
            Send(from, to, cc, bcc, subject, body, isBodyHtml, null, MailPriority.Normal);
        }

        public void Send(string from,
                         string to,
                         string cc,
                         string bcc,
                         string subject,
                         string body,
                         bool isBodyHtml,
                         MailPriority priority)
        {
            Send(from, to, cc, bcc, subject, body, isBodyHtml, null, priority);
        }

        public void Send(string from,
                         string to,
                         string cc,
                         string bcc,
                         string subject,
                         string body,
                         bool isBodyHtml,
                         string bodyHtml,
                         MailPriority priority)
        {
            var msg = new EmailMessage(
                from,
                to,
                cc,
                bcc,
                subject,
                body,
                isBodyHtml,
                bodyHtml,
                priority);

            Send(msg);
        }

        /// <summary>
        /// Rejects null and refuses to queue before initialization; otherwise enqueues with resume
        /// requested.
        /// </summary>
        public void Send(EmailMessage msg)
        {
            if (null == msg)
            {
                throw new ArgumentNullException("msg");
            }
            if (!IsInitialized)
            {
                throw new InvalidOperationException("The 'EmailJobPool' must be initialized in order to 'Send' messages.");
            }
            this.Enqueue(msg, true);
        }

        /// <summary>
        /// Returns the next sequential number for the queue.
        /// </summary>
        /// <returns></returns>
        public long GetNextOrderNumber()
        {
            // Interlocked gives each caller a distinct, increasing number without taking
            // _lockQueue.
            return Interlocked.Increment(ref _queueOrderNumber);
        }

        /// <summary>
        /// Attempts to remove a message from pending-messages and/or historical-message-timestamps.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="isSuccess"></param>
        /// <returns></returns>
        public bool RemoveFromPendingMessages(EmailMessage msg, bool isSuccess)
        {
            // Covers both a null message and one without a key, since the null-conditional yields
            // null, which is not equal to true.
            if (true != msg?.HasMessageKey)
            {
                return false;
            }
            lock (_lockQueue)
            {
                if (isSuccess)
                {
                    // The success time is stored under the key so that HasOlderMessage holds back
                    // the next message with that key for a while.
                    _dictionaryHistoricalMessageTimestamps[msg.MessageKey] = DateTime.UtcNow;
                }
                return _setPendingMessages.Remove(msg);
            }
        }

        /// <summary>
        /// Every reported attempt is counted, but only success clears the pending entry; a failed
        /// message stays pending until it is re-enqueued or times out.
        /// </summary>
        private void job_OnAfterSend(object sender, EmailEventArgs e)
        {
            bool success = e.Success;
            IncrementSendCounter(success);
            if (success)
            {
                RemoveFromPendingMessages(e.Message, true);
            }
        }

        private void IncrementSendCounter(bool success)
        {
            Interlocked.Increment(ref _sendCounter);
            if (success)
            {
                Interlocked.Increment(ref _sendCounterSuccess);
            }
        }

        private void CleanupPendingMessages(DateTime utcNow)
        {
            lock (_lockQueue)
            {
                // Scans at most once per half timeout. Example: with a 600-second timeout a scan
                // runs at most every 300 seconds and drops entries dequeued more than 600 seconds
                // earlier.
                if (this.PreviousPendingCleanup > utcNow.AddSeconds(-EmailUtility.PendingMessagesTimeoutSecs / 2))
                {
                    return;
                }
                this.PreviousPendingCleanup = utcNow;
                // CountPendingMessages takes _lockQueue again, which is allowed because Monitor
                // locks are reentrant.
                if (0 == this.CountPendingMessages)
                {
                    return;
                }
                var min = utcNow.AddSeconds(-EmailUtility.PendingMessagesTimeoutSecs);
                List<EmailMessage> msgs = null;
                // Matches are collected first, because removing from a HashSet while enumerating
                // it throws.
                foreach (var item in _setPendingMessages)
                {
                    if (item.DequeuedTimestampUtc < min)
                    {
                        if (null == msgs)
                        {
                            msgs = new List<EmailMessage>();
                        }
                        msgs.Add(item);
                    }
                }
                if (null != msgs)
                {
                    foreach (var item in msgs)
                    {
                        _setPendingMessages.Remove(item);
                    }
                }
            }
        }

        private bool ShouldSendMessage(EmailMessage msg, DateTime utcNow)
        {
            // A message is sendable only if its failure back-off has passed and no earlier message
            // with its key is outstanding.
            return msg.IsNotSleeping(utcNow, _spanMinSleepSecBetweenFailures)
                && !this.HasOlderMessage(msg, utcNow);
        }

        /// <summary>
        /// Checks pending-messages and queue for the same "message-key" and lower "message-sequence". (Method should be called from a lock section.)
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool HasOlderMessage(EmailMessage msg, DateTime utcNow)
        {
            // Unkeyed messages have no ordering constraint and are never held back.
            if (!msg.HasMessageKey)
            {
                return false;
            }
            string key = msg.MessageKey;
            long msgSequence = msg.MessageOrder;
            {
                // lookup timestamps of past sends, and check for delays inside pending...
                DateTime utcWhen;
                if (_dictionaryHistoricalMessageTimestamps.TryGetValue(key, out utcWhen))
                {
                    // A recent success blocks the key for the delay factor. Example: with 2000 ms,
                    // a success 1500 ms ago blocks and one 2500 ms ago does not. A negative delta,
                    // such as an override earlier than the recorded time, does not block.
                    double deltaMsec = (utcNow - utcWhen).TotalMilliseconds;
                    if ((0 <= deltaMsec) && (deltaMsec < EmailUtility.PendingMessagesDelayFactorMSec))
                    {
                        return true;
                    }
                }
            }
            // An earlier-ordered message with the same key that has no failures blocks this one,
            // whether it is pending or still queued; messages that have failed do not block later
            // ones. When called from Dequeue the message has already left the queue, and its own
            // order is never lower than itself.
            foreach (var item in _setPendingMessages)
            {
                if ((key == item.MessageKey) && (item.MessageOrder < msgSequence) && (0 == item.CountFailures))
                {
                    return true;
                }
            }
            foreach (var item in _queueData)
            {
                if ((key == item.MessageKey) && (item.MessageOrder < msgSequence) && (0 == item.CountFailures))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

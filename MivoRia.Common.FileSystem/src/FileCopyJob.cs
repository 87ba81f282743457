/*
 * Drains a copy queue held by the controlling job pool and copies each parameter set whose retry
 * delay has passed, following its NextCopy chain after a success. An item is dropped if it is too
 * old, or if it sends to remote and its local file is gone. A failed copy goes back to the pool
 * with a higher attempt count, unless the limit is reached or the error was FileNotFoundException.
 * Items that are not yet ready return to the queue, and the first one marks the end of a full
 * pass. Initialize calls Prepare, which sets the queue and time spans that DoWork needs.
 */
using System;
using System.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Threading;

namespace MivoRia.Common.FileSystem
{
    public class FileCopyJob : Job
    {
        #region Private fields

        /// <summary>
        /// Set from Controller in Prepare; DoWork dequeues, re-enqueues and reports results through
        /// it.
        /// </summary>
        private FileCopyQueueJobPool _queue;

        private TimeSpan _spanSleep;
        private TimeSpan _spanTooOld;

        #endregion

        #region Constructors

        public FileCopyJob()
        {
            RunFrequencySec = FileCopyQueueJobPool.ParameterRetrySleepSecLimits.MinInt;
        }

        #endregion

        #region Overrides

        public override bool DoWork()
        {
            FileCopyParameters prev = null;
            // Marks the first item put back as not ready; meeting it again still unready ends the
            // pass.
            FileCopyParameters pr2  = null;

            FileResponse fr;
            var dlog     = Log;
            var tnow     = DateTime.UtcNow;
            var maxRetry = FileCopyQueueJobPool.MaxRetry;

            while(true)
            {
                if(prev!=null)
                {
                    // prev is kept after a successful copy, so the chained copy is tried next.
                    prev=prev.NextCopy;
                }
                if(prev==null)
                {
                    prev=_queue.Dequeue();
                    if(prev==null)
                    {
                        break;
                    }
                }
                if(prev.SendToRemote && !File.Exists(prev.FilePathLocal))
                {
                    // The marker is cleared when its item is dropped, since that item will not
                    // come round again to end the pass.
                    if(prev==pr2)
                    {
                        pr2=null;
                    }
                    prev=null;
                    continue;
                }
                tnow=DateTime.UtcNow;
                if(prev.IsTooOld(tnow, _spanTooOld))
                {
                    if(prev==pr2)
                    {
                        pr2=null;
                    }
                    prev=null;
                    continue;
                } // *************** IsTooOld
                if(prev.IsReady(tnow, _spanSleep))
                {
                    fr=FileSystemUtility.Copy(prev, dlog);
                    if(!fr.IsOk)
                    {
                        // At MaxRetry attempts, or on FileNotFoundException, the item is not
                        // handed to FailedCopy and leaves the queue.
                        if(prev.AttemptCount<maxRetry)
                        {
                            if(fr.ExceptionTypeName==null || !fr.ExceptionTypeName.Equals("FileNotFoundException"))
                            {
                                ++prev.AttemptCount;
                                prev.PreviousAttemptTime=tnow;
                                _queue.FailedCopy(prev);
                            }
                        }
                        if(prev==pr2)
                        {
                            pr2=null;
                        }
                        // Nulling prev also skips any NextCopy chained after the failed item; the
                        // next item is dequeued instead.
                        prev=null;
                        continue;
                    } // *************** !IsOk
                    _queue.SuccessfulCopy(prev, DateTime.UtcNow);
                    if(pr2!=null)
                    {
                        if(prev==pr2)
                        {
                            pr2=null;
                        }
                    }
                    continue;
                } // *************** IsReady
                // Example: with A and B both unready, A is re-queued and marked, B is re-queued,
                // then A comes back unready and the loop breaks.
                _queue.Enqueue(prev, false);
                if(pr2!=null)
                {
                    if(prev!=pr2)
                    {
                        prev=null;
                        continue;
                    }
                    break;
                } // *************** InfiniteLoopInTesting
                pr2=prev;
                prev=null;
            }
            return true;
        } // *************** DoWork

        #endregion

        #region Public methods

        public void Prepare()
        {
            _queue=(FileCopyQueueJobPool)Controller;
            _spanSleep=new TimeSpan(0, 0, FileCopyQueueJobPool.RetrySleepSec);
            _spanTooOld=new TimeSpan(0, 0, FileCopyQueueJobPool.MaxTooOldSec);
        }

        #endregion

        #region Protected methods

        protected override void Initialize()
        {
            Prepare();
            base.Initialize();
        }
        
        #endregion
    }
}

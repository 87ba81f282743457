/*
 * Job that drains the FileCopyQueueJobPool acting as its controller. It copies each ready entry
 * and then walks that entry's NextCopy chain. Entries that are not yet ready go back on the queue.
 * Failed copies get a retry unless the failure was FileNotFoundException. Prepare, called from
 * Initialize, must run before DoWork because it sets the pool and the retry delay.
 */
using System;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem{
    public class FileCopyJob : Job{
        private FileCopyQueueJobPool _queue;
        private TimeSpan _spanSleep;
        public FileCopyJob()
            : base(){
            // The job's run frequency starts at the pool's minimum retry-sleep limit.
            RunFrequencySec = FileCopyQueueJobPool.ParameterRetrySleepSecLimits.MinInt;
        }

        public override bool DoWork(){
            FileCopyParameters parm = null;
            FileResponse res;
            ILogger log = base.Log;
            DateTime nowUtc;

            int maxRetry = FileCopyQueueJobPool.MaxRetry;
            int attempts = 0;
            // Caps the pass at twice the queue size seen at the start, so re-enqueued entries
            // cannot loop forever; with 3 queued, at most 6 iterations run.
            int maxAttemptsV = 2 * _queue.CountQueue;
            while (attempts++ < maxAttemptsV){
                // parm is still set only after a successful copy, so the chain continues to
                // NextCopy; failures and requeues null it so a fresh entry is dequeued.
                if (parm != null){
                    parm = parm.NextCopy;
                }
                nowUtc = DateTime.UtcNow;
                if (parm == null){
                    parm = _queue.Dequeue(nowUtc);
                    if (parm == null)
                        break;
                } else
                    if (_queue.IsRemovable(parm, nowUtc)){
                    _queue.RemoveFromActiveRequests(parm, false);
                    parm = null;
                    continue;
                }
                if (parm.IsReady(nowUtc, _spanSleep)){
                    res = FileSystemUtility.Copy(parm, log);

                    _queue.RemoveFromActiveRequests(parm, res.IsOk);
                    if (!res.IsOk){
                        // A null ExceptionTypeName is treated as a non-FileNotFound failure, so it
                        // is still retried.
                        if (res.ExceptionTypeName?.Equals("FileNotFoundException") != true){
                            _queue.AddApplicationCheckForInaccessibleMachine(parm, false);
                            // With maxRetry 3, entries at AttemptCount 0, 1 or 2 are retried, and
                            // at 3 they are dropped.
                            if (parm.AttemptCount < maxRetry){
                                parm.AttemptCount++;
                                parm.PreviousAttemptTime = nowUtc;
                                _queue.FailedCopy(parm);
                            }
                        }
                        parm = null;
                    } else{
                        _queue.AddApplicationCheckForInaccessibleMachine(parm, true);
                        _queue.SuccessfulCopy(parm, nowUtc);
                    }
                } else{
                    // An entry that is not ready is released from the active set before being
                    // re-enqueued.
                    _queue.RemoveFromActiveRequests(parm, false);
                    _queue.Enqueue(parm, false);
                    parm = null;
                }
            }

            return (true);
        }

        public void Prepare(){
            _queue = (FileCopyQueueJobPool)Controller;
            _spanSleep = new TimeSpan(0, 0, FileCopyQueueJobPool.RetrySleepSec);
        }

        protected override void Initialize(){
            Prepare();
            base.Initialize();
        }
    }
}

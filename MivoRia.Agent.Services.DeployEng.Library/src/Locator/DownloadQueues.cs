/*
 * Tracks download requests in the order they were made and signals when all of them have arrived.
 * Enqueue adds a pending context; DownloadArrived records the file path for the matching message
 * id, and entries leave the pending queue only in request order, so a download that arrives early
 * waits until every earlier one is done. When the pending queue empties, DownloadsCompleted
 * becomes true and the completed queue is cleared.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator;
    /// <inheritdoc />
    internal class DownloadQueues : IDownloadQueues
    {
        /// <summary>
        /// A queue of <see cref="IDownloadPendingContext"/> items that are pending.
        /// </summary>
        protected virtual ConcurrentQueue<IDownloadPendingContext> PendingQueue { get; } = new ConcurrentQueue<IDownloadPendingContext>();

        /// <summary>
        /// A queue of <see cref="IDownloadPendingContext"/> items that are completed.
        /// </summary>
        protected virtual ConcurrentQueue<IDownloadPendingContext> CompletedQueue { get; } = new ConcurrentQueue<IDownloadPendingContext>();

        /// <inheritdoc />
        public virtual bool DownloadsCompleted { get; internal set; }

        /// <inheritdoc />
        public virtual void Enqueue(IDownloadPendingContext downloadPending)
        {
            if (downloadPending is null) { throw new ArgumentNullException(nameof(downloadPending)); }
            PendingQueue.Enqueue(downloadPending);
            // Any new request resets the completed flag, even if every earlier download had
            // finished.
            DownloadsCompleted = false;
        }

        /// <inheritdoc />
        public virtual void DownloadArrived(UniqueMessageId messageId, string downloadedFilePath)
        {
            if (messageId == UniqueMessageId.Invalid) { throw new ArgumentException("The value is invalid.", nameof(messageId)); }
            if (downloadedFilePath is null) { throw new ArgumentNullException(nameof(downloadedFilePath)); }
            if (string.IsNullOrWhiteSpace(downloadedFilePath)) 
            {
                throw new ArgumentException("Must contain a path name.", nameof(downloadedFilePath));
            }

            if(PendingQueue.TryPeek(out var downloadPending))
            {
                // The arrival is for the oldest request, so it completes at once and any
                // already-arrived requests behind it are drained too.
                if(downloadPending.MessageId == messageId)
                {
                    downloadPending.SetDownloadedFilePath(downloadedFilePath);
                    MoveFromPendingQueueToCompletedQueue(downloadPending);
                    return;
                }

                // An out-of-order arrival only records its path here and stays queued; it moves
                // once everything ahead of it has arrived.
                downloadPending = PendingQueue.FirstOrDefault(p => p.MessageId == messageId);
                if (downloadPending is null)
                {
                    // This always throws, so the path below is set only on a context that was
                    // found.
                    InvalidMessageIdReceived(messageId);
                }

                downloadPending.SetDownloadedFilePath(downloadedFilePath);
            }
            else
            {
                throw new NotSupportedException($"Unable to peek into the {nameof(PendingQueue)}");
            }
        }

        /// <inheritdoc />
        public virtual void ClearQueues()
        {
            PendingQueue.Clear();
            CompletedQueue.Clear();
        }

        /// <summary>
        /// An Unknown or unexpected message id has arrived
        /// </summary>
        /// <param name="messageId"></param>
        /// <exception cref="InvalidOperationException">Always thrown.</exception>
        protected virtual void InvalidMessageIdReceived(UniqueMessageId messageId)
        {
            // Tells an id that already completed apart from one never queued; both end in
            // InvalidOperationException.
            if(CompletedQueue.FirstOrDefault(p => p.MessageId == messageId) is not null)
            {
                throw new InvalidOperationException($"The MessageId {messageId} has already been moved to the {nameof(CompletedQueue)}");
            }

            throw new InvalidOperationException($"The MessageId {messageId} was not found in the {nameof(PendingQueue)}");
        }

        /// <summary>
        /// Move the finished download context from <see cref="PendingQueue"/> to <see cref="CompletedQueue"/>
        /// </summary>
        /// <param name="downloadPending"></param>
        protected virtual void MoveFromPendingQueueToCompletedQueue(IDownloadPendingContext downloadPending)
        {
            // The head is dequeued rather than the passed item; both callers invoke this only when
            // the head is that item.
            PendingQueue.TryDequeue(out downloadPending);
            CompletedQueue.Enqueue(downloadPending);

            // Example: pending A, B, C with B already arrived; when A arrives, A moves, B is
            // drained by the recursive call, and C, still without a path, stops the loop.
            while(!PendingQueue.IsEmpty && PendingQueue.TryPeek(out downloadPending))
            {
                if (string.IsNullOrEmpty(downloadPending.DownloadedFilePath)) 
                { break;}
                MoveFromPendingQueueToCompletedQueue(downloadPending);
            }
            // The flag is set only once every request has arrived; completed entries are then
            // discarded, so they are kept only while some request is still pending.
            if (PendingQueue.IsEmpty && !CompletedQueue.IsEmpty)
            {
                DownloadsCompleted = true;
                CompletedQueue.Clear();
            }
        }
    }

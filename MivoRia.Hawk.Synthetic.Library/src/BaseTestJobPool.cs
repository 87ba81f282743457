using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Persistent queue of <see cref="SyntheticNodeTest"/> items run by TJob workers; reports its
    /// size to the monitor query and hands finished test-mode results to <see cref="OnJobDone"/>.
    /// </summary>
    public abstract class BaseTestJobPool<TJob> : QueueJobPool<SyntheticNodeTest, TJob>, IMonitorQuery where TJob : Job, new()
    {
        public event EventHandler<ResultsEventArgs> OnJobDone;

        protected BaseTestJobPool(byte _version, string fileName, int maxConcurrentJobs)
            : base(_version, fileName, FileUtility.DirectoryCache, maxConcurrentJobs)
        {
        }

        /// <summary>
        /// Free job capacity, clamped at zero: the number of tests worth asking the schedule server for.
        /// </summary>
        public int MaxTestsToRequest
        {
            get { return Math.Max(0, CountJobs - CountQueue); }
        }

        public abstract bool IsEnabled { get; }

        public abstract string MonitorDescription { get; }

        public abstract string MonitorName { get; }

        public virtual string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, IsEnabled ? MonitorName : MonitorName + " (PAUSED)"));
            writer.Table().TableKeyValueHeader();
            writer.TableKeyValueRecord("Max-Queue", MaxQueueSize);
            writer.TableKeyValueRecord("Count-Jobs", CountJobs);
            writer.TableKeyValueRecord("Count-Queue", CountQueue);
            writer.TableEnd().BodyEndHtmlEnd();
            return writer.ToString();
        }

        // In test mode the queue is neither read from nor written to the cache file.
        public override void ReadWrite(bool read)
        {
            if (!BaseJob.IsInTestMode)
                base.ReadWrite(read);
        }

        public void DoOnJobDone(Results results)
        {
            OnJobDone?.Invoke(this, new ResultsEventArgs(results));
        }
    }
}

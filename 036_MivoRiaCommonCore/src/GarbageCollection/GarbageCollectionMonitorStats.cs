using System;
using Microsoft.Diagnostics.Tracing.Parsers.Clr;

namespace MivoRia.Common.Core.GarbageCollection
{
    /// <summary>
    /// Timings of one garbage collection as seen through the runtime's GC events (times in ms relative to the session start).
    /// </summary>
    public class GarbageCollectionMonitorStats : EventArgs
    {
        private double _suspensionStartMSec = double.NaN;
        private double _finalizersStartMSec = double.NaN;

        public GarbageCollectionMonitorStats(int gcCount)
        {
            GcCount = gcCount;
        }

        public int GcCount { get; set; }
        public DateTime GcStartTime { get; set; }
        public DateTime GcEndTime { get; set; }
        public int Generation { get; set; }
        public GCReason Reason { get; set; }
        public GCType Type { get; set; }

        /// <summary>Time the execution engine was suspended before the GC (ms).</summary>
        public double SuspensionMSec { get; private set; }
        /// <summary>Time from the start of suspension until the engine resumed (ms).</summary>
        public double PauseMSec { get; private set; }
        public double FinalizersMSec { get; private set; }
        public int FinalizedObjects { get; private set; }

        public TimeSpan Duration => GcEndTime > GcStartTime ? GcEndTime - GcStartTime : TimeSpan.Zero;

        public void StartSuspension(double timeStampRelativeMSec)
        {
            _suspensionStartMSec = timeStampRelativeMSec;
        }

        public void SuspensionDone(double timeStampRelativeMSec)
        {
            if (!double.IsNaN(_suspensionStartMSec))
            {
                SuspensionMSec = timeStampRelativeMSec - _suspensionStartMSec;
            }
        }

        public void ResumeExecutingEngine(double timeStampRelativeMSec)
        {
            if (!double.IsNaN(_suspensionStartMSec))
            {
                PauseMSec = timeStampRelativeMSec - _suspensionStartMSec;
            }
        }

        /// <summary>
        /// Takes the suspension timing recorded separately (background GCs suspend outside their own start/end events).
        /// </summary>
        public void MergeSuspensionTimings(GarbageCollectionMonitorStats suspension)
        {
            if (null == suspension)
            {
                return;
            }
            _suspensionStartMSec = suspension._suspensionStartMSec;
            SuspensionMSec = suspension.SuspensionMSec;
            PauseMSec = Math.Max(PauseMSec, suspension.PauseMSec);
        }

        public void StartFinalizers(double timeStampRelativeMSec)
        {
            _finalizersStartMSec = timeStampRelativeMSec;
        }

        public void StopFinalizers(double timeStampRelativeMSec, int count)
        {
            if (!double.IsNaN(_finalizersStartMSec))
            {
                FinalizersMSec = timeStampRelativeMSec - _finalizersStartMSec;
            }
            FinalizedObjects = count;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public static class CriticalPathUtility
    {
        /// <summary>
        /// Calculates and sets "IsCriticalPath" property values in listMetrics.
        /// Assumes: tree of activities.
        /// When docCompleteOrTotalTimeMSec is positive, only the activities with start time not greater than that value are used for determining the critical path.
        /// </summary>
        public static void Calculate(IList<SyntheticNodeWaterfallMetric> listMetrics, ILogger log, int? transactionStepIndex, int docCompleteOrTotalTimeMSec)
        {
            IList<Activity> listActivity = GetActivities(listMetrics, docCompleteOrTotalTimeMSec);
            // With nothing left after filtering, nothing is logged and no IsCriticalPath flag is
            // changed.
            if (0 == listActivity.Count) return;
            StringBuilder info = new StringBuilder();
            StringBuilder infoWaterfallIndex = new StringBuilder();
            int count = CriticalPathSimple(listActivity, infoWaterfallIndex);
            if (null != log)
            {
                info.Append("CriticalPathUtility.Calculate - ");
                // Step numbers are logged one-based.
                if (transactionStepIndex.HasValue) info.AppendFormat(CultureInfo.InvariantCulture, "step-#{0}, ", transactionStepIndex.Value + 1);
                info.AppendFormat(CultureInfo.InvariantCulture, "count={0}, ", count);
                // The index list is passed as a format string; a brace in it would make
                // AppendFormat throw.
                info.AppendFormat(infoWaterfallIndex.ToString());
                log.Info(info.ToString());
            }
        } // Calculate

        /// <summary>
        /// Builds the activities from the source metrics, prior to performing the critical path calculations:
        /// 
        /// Cancelled resources, and resources starting after the bounding time, are skipped; redirects are expanded.
        /// The predecessor is the initiator (xhr initiator type) if present, otherwise the parent; the root is used when neither is found.
        /// </summary>
        private static IList<Activity> GetActivities(IList<SyntheticNodeWaterfallMetric> listMetrics, int docCompleteOrTotalTimeMSec)
        {
            int count = listMetrics.Count;
            int i;
            List<Activity> listActivity = new List<Activity>(count);
            SyntheticNodeWaterfallMetric metricSource;
            Activity activity, activityPredecessor;
            Activity activityRoot = null;
            Dictionary<ushort, Activity> dictWaterfallIndexToActivity = new Dictionary<ushort, Activity>(1 + 2 * count);
            ushort waterfallIndexPredecessor = 0;
            // Zero or a negative bound disables the start-time filter.
            bool isBoundedByMeasurements = (0 < docCompleteOrTotalTimeMSec);
            for (i = 0; i < count; i++)
            {
                metricSource = listMetrics[i];
                if (metricSource.IsCancelledErrorAny
                    || (isBoundedByMeasurements && metricSource.GetFinalMetric().StartTimeMSec > docCompleteOrTotalTimeMSec)
                )
                {
                    continue;
                }
                // A redirect chain expands into one activity per hop. Its first hop can precede
                // the bounding time even when the final hop does not, since the bound is tested on
                // the final metric only.
                for (; null != metricSource; metricSource = metricSource.MetricRedirect)
                {
                    activity = new Activity(metricSource);
                    listActivity.Add(activity);
                    // A repeated waterfall index overwrites the earlier entry, so predecessor
                    // lookups resolve to the last activity added with that index.
                    dictWaterfallIndexToActivity[metricSource.WaterfallIndex] = activity;
                }
            }
            count = listActivity.Count;
            if (1 < count)
            {
                // The root is assumed to be the final redirect hop of the first metric. If that
                // metric was skipped, the lookup fails, activityRoot stays null and unresolved
                // predecessors stay null.
                metricSource = listMetrics[0].GetFinalMetric(); // the root is the final node in the metric
                dictWaterfallIndexToActivity.TryGetValue(metricSource.WaterfallIndex, out activityRoot);
                // Default predecessor:
                for (i = 1; i < count; i++)
                {
                    activity = listActivity[i];
                    metricSource = activity.Metric;
                    // An initiator takes priority over the parent, so an xhr resource hangs off
                    // the resource that started it.
                    if (metricSource.WaterfallIndexInitiator.HasValue) // xhr initiator type
                    {
                        waterfallIndexPredecessor = (ushort)(metricSource.WaterfallIndexInitiator.Value);
                        if (dictWaterfallIndexToActivity.TryGetValue(waterfallIndexPredecessor, out activityPredecessor))
                        {
                            activity.Predecessor = activityPredecessor;
                        }
                        else if (null != activityRoot) // Defensive code to apply the root default
                        {
                            activity.Predecessor = activityRoot;
                        }
                    }
                    else if (metricSource.HasParentWaterfallIndex)
                    {
                        waterfallIndexPredecessor = (ushort)(metricSource.WaterfallIndexParent);
                        if (dictWaterfallIndexToActivity.TryGetValue(waterfallIndexPredecessor, out activityPredecessor))
                        {
                            activity.Predecessor = activityPredecessor;
                        }
                        else if (null != activityRoot) // Defensive code to apply the root default
                        {
                            activity.Predecessor = activityRoot;
                        }
                    }
                    else if (null != activityRoot) // The "defensive root" default predecessor
                    {
                        activity.Predecessor = activityRoot;
                    }
                } // for i
            } // 1 < count
            return listActivity;
        } // GetActivities

        /// <summary>
        /// Simple critical path that does not use a line segment tree query structure nor consider hourglass shapes, the longest path of parents to children.
        /// Also, the idea of breaking ties by start time is not used.  Because this is a mostly serial process, critical path for purposes of this project is LoadTime.
        /// </summary>
        private static int CriticalPathSimple(IList<Activity> list, StringBuilder infoWaterfallIndex)
        {
            int count = 0;
            int size = list.Count;
            Activity act;
            Activity best = null;
            int loadTime;
            int maxLoadTime = -1;

            for (int i = 0; i < size; i++) // Could use LINQ or sorting if readability is worth the speed loss
            {
                act = list[i];
                // Every kept activity is reset before the chain is marked, so flags left from an
                // earlier call do not survive. Metrics skipped by GetActivities keep whatever flag
                // they already had.
                act.Metric.IsCriticalPath = false; // Need to reset this for ALL of them
                loadTime = act.LoadTimeMSecMax;
                // Starting maxLoadTime at -1 means the first activity with a non-negative load
                // time always becomes best.
                if (loadTime < maxLoadTime) continue;
                // Equal load times replace the current best only when this activity is the direct
                // child of that best, so the path reaches deeper into the tree; any other tie
                // keeps the earlier activity.
                if (loadTime > maxLoadTime || (null != best && act.Metric.WaterfallIndexParent == best.Metric.WaterfallIndex)) // ties go to the child of the current best
                {
                    best = act; maxLoadTime = loadTime;
                }
            }

            act = best;
            // The walk runs from the chosen leaf back to the root, so each index is inserted at
            // the front to log the chain in root-to-leaf order.
            for (; null != act; act = act.Predecessor)
            {
                act.Metric.IsCriticalPath = true;

                // Diagnostic information
                if (0 < count++) infoWaterfallIndex.Insert(0, ", ");
                infoWaterfallIndex.Insert(0, act.Metric.WaterfallIndex);
            }
            infoWaterfallIndex.Insert(0, "indexes: ");
            return count;
        } // CriticalPathSimple

        #region - - - classes and structures - - - - -

        /// <summary>
        /// Substitutes for SyntheticNodeWaterfallMetric.
        /// </summary>
        internal class Activity
        {
            private SyntheticNodeWaterfallMetric _metric;
            private Activity _predecessor; // references to a Activity instance
            public SyntheticNodeWaterfallMetric Metric { get { return _metric; } }
            /// <summary>
            /// Cumulative time (in milliseconds) of this activity and all direct predecessors of this activity.
            /// </summary>
            public int LoadTimeMSecMax
            {
                get
                {
                    // Recursive sum along the predecessor chain, e.g. normalized times 120, 80 and
                    // 30 on a three-level chain give 230 at the leaf. Depth equals chain length,
                    // and nothing guards the sum against int overflow.
                    int availableValue = _metric.LoadTimeMSecNormalized;
                    if (null != _predecessor) availableValue += _predecessor.LoadTimeMSecMax;
                    return availableValue;
                }
            }
            /// <summary>
            /// Maximum total time (in milliseconds) of this activity and all direct/indirect predecessors of this activity.
            /// </summary>
            public int TotalTimeMSecMax
            {
                get
                {
                    int availableValue = _metric.TotalTimeMSec;
                    if (null != _predecessor) availableValue = Math.Max(availableValue, _predecessor.TotalTimeMSecMax);
                    return availableValue;
                }
            }
            public Activity Predecessor
            {
                get { return _predecessor; }
                set
                {
                    Activity sample = value;
                    // A predecessor must have a strictly lower waterfall index, otherwise the link
                    // is dropped. This keeps every chain acyclic, so the recursive LoadTimeMSecMax
                    // and TotalTimeMSecMax getters and the marking loop always end; a self link or
                    // an equal index also becomes null.
                    if (null != sample && !(sample._metric.WaterfallIndex < _metric.WaterfallIndex))
                    {
                        sample = null; // internal verification that the topological sort of listActivity can be achieved
                    }
                    _predecessor = sample;
                } // set
            } // Predecessor
            public Activity(SyntheticNodeWaterfallMetric metric)
            {
                _metric = metric;
            }
        } // class Activity
        #endregion // - - - classes and structures - - - - -
    } // class CriticalPathUtility  
}

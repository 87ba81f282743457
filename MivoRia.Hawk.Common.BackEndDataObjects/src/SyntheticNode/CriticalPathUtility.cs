/*
 * Picks the critical path out of a page-load waterfall and flags the metrics on it. GetActivities
 * wraps each kept metric, and each metric on its redirect chain, in an Activity and links it to a
 * predecessor. CriticalPathSimple then chooses the activity with the largest summed normalized
 * load time back to its root. It sets IsCriticalPath along that chain, and Calculate logs the
 * chosen indexes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public static class CriticalPathUtility
	{
		public static void Calculate(
			IList<SyntheticNodeWaterfallMetric> listMetrics,
			ILogger log,
			int? transactionStepIndex,
			int docCompleteOrTotalTimeMSec)
		{
			// Build chains of "directional" depenedencies,
			// choose the path with max time = sum of all loadTimeNormalized
			// populate metric.IsCriticalPath

			IList<Activity> list = GetActivities(listMetrics, docCompleteOrTotalTimeMSec);
			// When no activities remain, the method returns before any IsCriticalPath flag is
			// reset.
			if (list.Count == 0)
			{
				return;
			}
			StringBuilder info = new StringBuilder();
			StringBuilder infoWaterfallIndex = new StringBuilder();
			// The count is the number of activities on the chosen chain, and infoWaterfallIndex
			// receives text such as "indexes: 1, 3".
			int count = CriticalPathSimple(list, infoWaterfallIndex);
			if (log != null)
			{
				info.Append("CriticalPathUtility.Calculate - ");
				if (transactionStepIndex != null)
				{
					info.AppendFormat(CultureInfo.InvariantCulture, "step-#{0}, ", transactionStepIndex.Value + 1);
				}
				info.AppendFormat(CultureInfo.InvariantCulture, "count={0}, ", count);
				info.AppendFormat(infoWaterfallIndex.ToString());
				log.Info(info.ToString());
			}
		}

		private static IList<Activity> GetActivities(IList<SyntheticNodeWaterfallMetric> listMetrics, int docCompleteOrTotalTimeMSec)
		{
			int count = listMetrics.Count;
			List<Activity> list = new List<Activity>(count);
			Dictionary<ushort, Activity> dict = new Dictionary<ushort, Activity>(1 + 2 * count);

			foreach (SyntheticNodeWaterfallMetric sm in listMetrics)
			{
				if (sm.IsCancelledErrorAny)
				{
					continue;
				}
				// A cutoff of zero or less turns this filter off.
				if (docCompleteOrTotalTimeMSec > 0 && sm.GetFinalMetric().StartTimeMSec > docCompleteOrTotalTimeMSec)
				{
					continue;
				}
				SyntheticNodeWaterfallMetric current = sm;
				// Each redirect target becomes its own activity. An activity found later under the
				// same WaterfallIndex replaces the earlier dictionary entry.
				while (current != null)
				{
					Activity a = new Activity(current);
					list.Add(a);
					dict[current.WaterfallIndex] = a;
					current = current.MetricRedirect;
				}
			}
			count = list.Count;
			if (count > 1)
			{
				// 1st record is typically the initial Get request
				// if "parent" can't be determined fallback to this root activity
				SyntheticNodeWaterfallMetric _smRootDoc = listMetrics[0].GetFinalMetric();
				Activity _actRootDoc = null;
				dict.TryGetValue(_smRootDoc.WaterfallIndex, out _actRootDoc);

				Activity parent;
				ushort waterfallIndexParent = 0;
				// The loop starts at 1, so the first activity always keeps a null predecessor.
				for (int i = 1; i < count; i++)
				{
					Activity a = list[i];
					SyntheticNodeWaterfallMetric sm = a.Metric;
					// The initiator index wins over the parent index. With neither, the activity
					// falls back to the root document.
					if (sm.WaterfallIndexInitiator.HasValue)
					{
						waterfallIndexParent = sm.WaterfallIndexInitiator.Value;
					}
					else if (sm.HasParentWaterfallIndex)
					{
						waterfallIndexParent = sm.WaterfallIndexParent;
					}
					else
					{
						if (_actRootDoc != null)
						{
							a.Predecessor = _actRootDoc;
						}
						continue;
					}
					if (dict.TryGetValue(waterfallIndexParent, out parent))
					{
						a.Predecessor = parent;
					}
					else if (_actRootDoc != null)
					{
						a.Predecessor = _actRootDoc;
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Chooses the end activity in one pass by comparing cumulative load times, then walks
		/// predecessors back to the root.
		/// </summary>
		private static int CriticalPathSimple(IList<Activity> list, StringBuilder infoWaterfallIndex)
		{
			int count = 0;
			int n = list.Count;
			Activity act;
			Activity actDefault = null;
			int loadTimeMSecMax;
			int loadTimeMSecMaxCurrent = -1;
			for (int i = 0; i < n; i++)
			{
				act = list[i];
				// always reset (in case this method is re-run)
				act.Metric.IsCriticalPath = false;
				loadTimeMSecMax = act.LoadTimeMSecMax;
				if (loadTimeMSecMax >= loadTimeMSecMaxCurrent)
				{
					// On a tie, a later activity replaces the current best only if its parent
					// index is the best's own index. This extends the chain through a child that
					// adds no load time.
					if (loadTimeMSecMax > loadTimeMSecMaxCurrent ||
						(actDefault != null && act.Metric.WaterfallIndexParent == actDefault.Metric.WaterfallIndex))
					{
						actDefault = act;
						loadTimeMSecMaxCurrent = loadTimeMSecMax;
					}
				}
			}

			act = actDefault;
			while (act != null)
			{
				act.Metric.IsCriticalPath = true;
				if (count++ > 0)
				{
					infoWaterfallIndex.Insert(0, ", ");
				}
				// Inserting at the front makes the text read from root to end. For example, with
				// A(index 1, load 100) and C(index 3, parent 1, load 200), C sums to 300, giving
				// "indexes: 1, 3" and count 2.
				infoWaterfallIndex.Insert(0, act.Metric.WaterfallIndex);
				act = act.Predecessor;
			}
			infoWaterfallIndex.Insert(0, "indexes: ");

			return count;
		}

		internal class Activity
		{
			SyntheticNodeWaterfallMetric _metric;
			Activity _predecessor;

			public SyntheticNodeWaterfallMetric Metric { get { return _metric; } }

			/// <summary>
			/// This is the recursive sum of LoadTimeMSecNormalized along the predecessor chain. It
			/// ends because predecessors always have smaller indexes.
			/// </summary>
			public int LoadTimeMSecMax
			{
				get
				{
					int msec = _metric.LoadTimeMSecNormalized;
					if (_predecessor != null)
					{
						msec += _predecessor.LoadTimeMSecMax;
					}
					return msec;
				}
			}

			/// <summary>
			/// This is the largest TotalTimeMSec found anywhere on the predecessor chain.
			/// </summary>
			public int TotalTimeMSecMax
			{
				get
				{
					int msec = _metric.TotalTimeMSec;
					if (_predecessor != null)
					{
						msec = Math.Max(msec, _predecessor.TotalTimeMSecMax);
					}
					return msec;
				}
			}

			public Activity Predecessor {
				get { return _predecessor; }
				set
				{
					Activity _predecessorInternal = value;
					// prevent circular dependency
					if (_predecessorInternal != null && _predecessorInternal._metric.WaterfallIndex >= _metric.WaterfallIndex)
					{
						_predecessorInternal = null;
					}
					_predecessor = _predecessorInternal;
				}
			}

			public Activity(SyntheticNodeWaterfallMetric metric)
			{
				_metric = metric;
			}
		}
	}
}

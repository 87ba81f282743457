using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Tools;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
	/// <summary>
	/// The object representing a step results for a given step (tx).
	/// </summary>
	/// <seealso cref="MivoRia.Agent.Monitor.Domain.Entities.IStepResults" />
	/// <idtype />
	public class StepResults: IStepResults
	{
		/// <summary>
		/// The other data store.
		/// </summary>
		protected IDictionary<string, object> OtherDataStore { get; private set; }

		/// <summary>
		/// Gets or sets the error code.
		/// </summary>
		/// <value>The error code.</value>
		public string ErrorCode { get; set; }

		/// <summary>
		/// Gets or sets the error details.
		/// </summary>
		/// <value>The error details.</value>
		public string ErrorDetails { get; set; }
		
		/// <summary>
		/// Gets or sets the insight.metric.overrides.insight.override.indicator.
		/// </summary>
		/// <value>Dictionary of insight indicator overrides.</value>
		public IDictionary<string, double> InsightIndicatorOverrides { get; set; }

		/// <summary>
		/// Gets or sets the insight.metric.overrides.insight.override.tracepoint.
		/// </summary>
		/// <value>Dictionary insight tracepoint overrides.</value>
		public IDictionary<string, string> InsightTracepointOverrides { get; set; }

		/// <summary>
		/// Gets or sets the name of the step.
		/// </summary>
		/// <value>The step name.</value>
		public string StepName { get; set; }
		
		/// <summary>
		/// Gets or sets the duration/timing of the step.
		/// </summary>
		/// <value>The step timing.</value>
		public TimeFrame StepTiming { get; set; }

		/// <summary>
		/// Gets the current metric.
		/// </summary>
		/// <value>(a reference to) The most recently added metric.</value>
		public IMetricItem CurrentMetric
		{
			get
			{
				// Reading the current metric before any AppendMetric throws rather than returning
				// null.
				if (_metrics.Count == 0)
				{
					throw new InvalidOperationException("the metrics collection is empty");
				}

				return _metrics.Last();
			}
		}

		/// <summary>
		/// Gets the additional data/information (read-only dictionary suitable for serialization) to all the metrics and common.
		/// </summary>
		/// <value>The Other Data store.</value>
		public virtual IReadOnlyDictionary<string, object> OtherData
		{
			get
			{
				// Entries are captured on the first read only, so the error, name and timing must
				// be set before anything reads OtherData.
				if (OtherDataStore == null)
				{
					OtherDataStore = new Dictionary<string, object>();
					
					if (!string.IsNullOrEmpty(ErrorCode))
					{
						OtherDataStore["common.results.error-code"] = ErrorCode;
					}

					if (!string.IsNullOrEmpty(ErrorDetails))
					{
						OtherDataStore["common.results.tx.error-details"] = ErrorDetails;
					}
					
					if (!string.IsNullOrEmpty(StepName))
					{
						OtherDataStore["common.results.tx.step-name"] = StepName;
					}

					// The step timing is added only when it is valid.
					if (!StepTiming.IsInvalid)
					{
						OtherDataStore["common.results.metrics.timeframe.step"] = StepTiming;
					}

					if (InsightIndicatorOverrides != null)
					{
						// The overrides dictionary itself is stored, not a copy, so
						// AddInsightIndicatorOverride calls after this read still show up under
						// this key. If the property was assigned a type without
						// IReadOnlyDictionary, the cast yields null and null is stored.
						OtherDataStore["common.results.metrics.insight.insight.override.indicator"] = InsightIndicatorOverrides as IReadOnlyDictionary<string, double>;
					}

					if (InsightTracepointOverrides != null)
					{
						// Same as the indicator overrides: the stored value is the live instance,
						// or null if the cast fails.
						OtherDataStore["common.results.metrics.insight.insight.override.tracepoint"]= InsightTracepointOverrides as IReadOnlyDictionary<string, string>;						
					}
				}
				
			   return OtherDataStore as IReadOnlyDictionary<string, object>; 
			}
		}
		
		/// <summary>
		/// Gets the metrics for the current step.
		/// </summary>
		/// <value>The metrics.</value>
		public virtual IReadOnlyList<IMetricItem> Metrics => _metrics;

		/// <summary>
		/// Gets the page result.
		/// </summary>
		/// <value>The page result.</value>
		public virtual IPageResult PageResult => _pageResult;

		/// <summary>
		/// The metrics
		/// </summary>
		private List<IMetricItem> _metrics = new List<IMetricItem>();
		
		/// <summary>
		/// The page result
		/// </summary>
		private IPageResult _pageResult;

		/// <summary>
		/// Appends the metric.
		/// </summary>
		/// <param name="metricItem">The metric item.</param>
		/// <returns>IStepResults.</returns>
		public StepResults AppendMetric(IMetricItem metricItem)
		{
			// The argument goes through VerifyArgument before it is added, and CurrentMetric
			// returns the last one added.
			ValidationHelper.VerifyArgument(metricItem, nameof(metricItem));
			_metrics.Add(metricItem);
			return this;
		}

		/// <summary>
		/// Sets the page result.
		/// </summary>
		/// <param name="pageResult">The page result.</param>
		/// <returns>IStepResults.</returns>
		public StepResults SetPageResult(IPageResult pageResult)
		{
			// Null is accepted here and simply clears the page result.
			_pageResult = pageResult;
			return this;
		}
		
		/// <summary>
		/// Adds a key/value pair to the dictionary of insight indicator overrides.
		/// </summary>
		/// <param name="id">The key of the pair.</param>
		/// <param name="value">The value of the pair.</param>
		public void AddInsightIndicatorOverride(string id, double value)
		{
			// The dictionary is created on first use. A repeated id overwrites the earlier value
			// instead of throwing.
			if (InsightIndicatorOverrides == null)
			{
				InsightIndicatorOverrides = new Dictionary<string, double> ();
			}
			InsightIndicatorOverrides[id] = value;
		}
		
		/// <summary>
		/// Adds a key/value pair to the dictionary of insight tracepoint overrides.
		/// </summary>
		/// <param name="id">The key of the pair.</param>
		/// <param name="value">The value of the pair.</param>
		public void AddInsightTracepointOverride(string id, string value)
		{
			// Works like the indicator overrides: created lazily, and the last write for an id
			// wins.
			if (InsightTracepointOverrides == null)
			{
				InsightTracepointOverrides = new Dictionary<string, string> ();
			}
			InsightTracepointOverrides[id] = value;
		}
	}
}

/*
 * Collects one step's metrics and extra result data. AddMetric appends a new ImapMetrics, and
 * CurrentMetric returns the most recent one, or null before the first is added.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	internal class StepResults : IStepResults
	{
		#region Fields
		private Dictionary<string, object> _otherData = null;
		private List<IMetricItem> _metrics = new List<IMetricItem>();

		#endregion

		#region Properties
		public IMetricItem CurrentMetric => _metrics.Count > 0 ? _metrics.Last() : null;

		public string ErrorCode { get; set; }
		public TimeFrame StepTiming { get; set; }

		public IReadOnlyDictionary<string, object> OtherData
		{
			get
			{
				// Built on first read and then cached, so StepTiming and ErrorCode must be set
				// before OtherData is first read, because later changes are not reflected. A null
				// or empty ErrorCode leaves the error-code key out.
				if (_otherData == null)
				{
					_otherData = new Dictionary<string, object>();
					_otherData["common.results.metrics.timeframe.step"] = StepTiming;

					// Add API error if been set
					if (!string.IsNullOrEmpty(ErrorCode))
					{
						_otherData["common.results.error-code"] = ErrorCode;
					}
				}

				return _otherData;
			}
		}

		public IReadOnlyList<IMetricItem> Metrics => _metrics;

		public IPageResult PageResult => null;
		#endregion

		public IMetricItem AddMetric()
		{
			IMetricItem metric = new ImapMetrics();
			_metrics.Add(metric);
			return metric;
		}
	}
}

/*
 * Plain data classes for monitor test results that the JSON serializer can build by name from the
 * container. The two aggregate classes expose one backing collection through two interfaces: a
 * read-only view and a mutable view. Both views return the same stored list or dictionary, so a
 * change made through one view is seen by the other. Any assignment, through either view, stores a
 * copy of the value it is given.
 */
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    class InternalMetricItem : IMetricItem
    {
        public IReadOnlyDictionary<string, object> MetricData { get; set; }
    }

    class InternalMonitorTestResults : IMonitorTestResults, IMonitorTestResultsMutable
    {
        protected List<IStepResults> StepResultsMutable { get; private set; }
        protected Dictionary<string, object> OtherDataMutable { get; private set; }

        IList<IStepResults> IMonitorTestResultsMutable.StepResults
        {
            get => StepResultsMutable;
            // The IList given here must also implement IReadOnlyList, which List<T> does, or the
            // cast throws InvalidCastException; the public setter then copies it.
            set => StepResults = (IReadOnlyList<IStepResults>)value;
        }

        IDictionary<string, object> IMonitorTestResultsMutable.OtherData
        {
            get => OtherDataMutable;
            set => OtherData = (IReadOnlyDictionary<string, object>)value;
        }

        public IReadOnlyList<IStepResults> StepResults
        {
            get => StepResultsMutable;
            // ToList copies the value, so later changes to the caller's list are not seen here;
            // assigning null stores null.
            set => StepResultsMutable = value?.ToList();
        }

        public IReadOnlyDictionary<string, object> OtherData
        {
            get => OtherDataMutable;
            // Copies the entries into a new Dictionary, so the stored map is independent of the
            // one the caller passed in.
            set => OtherDataMutable = value?.ToDictionary(kvp_ => kvp_.Key, kvp_ => kvp_.Value);
        }
    }

    class InternalPageResult : IPageResult
    {
        public IReadOnlyDictionary<string, object> PageMetrics { get; set; }
    }

    class InternalStepResults : IStepResults
    {
        public IReadOnlyList<IMetricItem> Metrics { get; set; }
        public IReadOnlyDictionary<string, object> OtherData { get; set; }
        public IPageResult PageResult { get; set; }
    }

    /// <summary>
    /// Follows the same dual-view, copy-on-set pattern as InternalMonitorTestResults, at the level
    /// of the whole test run.
    /// </summary>
    class InternalTestResults : ITestResults, ITestResultsMutable
    {
        protected List<IMonitorTestResults> MonitorResultsMutable { get; private set; }
        protected Dictionary<string, object> OtherDataMutable { get; private set; }

        IList<IMonitorTestResults> ITestResultsMutable.MonitorResults
        {
            get => MonitorResultsMutable;
            set => MonitorResults = (IReadOnlyList<IMonitorTestResults>)value;
        }
        IDictionary<string, object> ITestResultsMutable.OtherData
        {
            get => OtherDataMutable;
            set => OtherData = (IReadOnlyDictionary<string, object>)value;
        }

        public IReadOnlyList<IMonitorTestResults> MonitorResults
        {
            get => MonitorResultsMutable;
            set => MonitorResultsMutable = value?.ToList();
        }

        public IReadOnlyDictionary<string, object> OtherData
        {
            get => OtherDataMutable;
            set => OtherDataMutable = value?.ToDictionary(kvp_ => kvp_.Key, kvp_ => kvp_.Value);
        }
    }
}

/*
 * Carries a test's timing values, identifiers, flags and four collections. Scalar members of the
 * mutable interface forward straight to the public auto-properties. Each collection lives in one
 * protected backing field. The public setters fill that field with a new List or Dictionary copied
 * from the input, and both the public and the mutable getters return the backing instance itself.
 * Explicit mutable setters cast their argument to the read-only interface and route it through the
 * public setter, so they copy as well.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.ValueTypes;

#endregion

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class TestManagement : ITestManagementMutable
    {
        /// <summary>
        /// Null until AlertGroupItems is set, so both views' getters return null on a fresh
        /// instance; the same holds for the other three backing collections.
        /// </summary>
        protected List<IAlertGroupItem> AlertGroupItemsMutable { get; private set; }

        protected List<ICustomDataElement> CustomTestDataElementsMutable { get; private set; }

        protected Dictionary<string, int> DictionaryDivisionInsightIndicatorsMutable { get; private set; }

        protected Dictionary<string, int> DictionaryDivisionInsightTracepointsMutable { get; private set; }

        #region ITestManagementMutable Members

        AvailableApiTransactionScriptType ITestManagementMutable.ApiTransactionScriptType
        {
            get => ApiTransactionScriptType;
            set => ApiTransactionScriptType = value;
        }

        DateTime ITestManagementMutable.ActualRuntime
        {
            get => ActualRuntime;
            set => ActualRuntime = value;
        }

        TimeSpan ITestManagementMutable.ActualRuntimeSpanOffset
        {
            get => ActualRuntimeSpanOffset;
            set => ActualRuntimeSpanOffset = value;
        }

        DateTime ITestManagementMutable.ExpectedRuntime
        {
            get => ExpectedRuntime;
            set => ExpectedRuntime = value;
        }

        int ITestManagementMutable.GroupNumber
        {
            get => GroupNumber;
            set => GroupNumber = value;
        }

        bool ITestManagementMutable.IsUsingCloudStorageOverride
        {
            get => IsUsingCloudStorageOverride;
            set => IsUsingCloudStorageOverride = value;
        }

        IList<ICustomDataElement> ITestManagementMutable.CustomTestDataElements
        {
            get => CustomTestDataElementsMutable;
            // The cast needs the passed list to also implement IReadOnlyList, as List<T> and
            // arrays do; the public setter then copies it, so the caller keeps its own separate
            // list.
            set => CustomTestDataElements = (IReadOnlyList<ICustomDataElement>)value;
        }

        AvailableMonitorTypeFlags ITestManagementMutable.MonitorTypeBitFlags
        {
            get => MonitorTypeBitFlags;
            set => MonitorTypeBitFlags = value;
        }

        DateTime ITestManagementMutable.ReportWindowTime
        {
            get => ReportWindowTime;
            set => ReportWindowTime = value;
        }

        ZoneRegex? ITestManagementMutable.ZoneRegexSettings
        {
            get => ZoneRegexSettings;
            set => ZoneRegexSettings = value;
        }

        LocationId ITestManagementMutable.NodeLocationId
        {
            get => NodeLocationId;
            set => NodeLocationId = value;
        }

        AvailableTestType ITestManagementMutable.TestTypeId
        {
            get => TestTypeId;
            set => TestTypeId = value;
        }

        DivisionId ITestManagementMutable.DivisionId
        {
            get => DivisionId;
            set => DivisionId = value;
        }

        IList<IAlertGroupItem> ITestManagementMutable.AlertGroupItems
        {
            get => AlertGroupItemsMutable;
            // Same cast-then-copy path as the custom data elements, so edits to the caller's list
            // after this call do not reach the stored items.
            set => AlertGroupItems = (IReadOnlyList<IAlertGroupItem>)value;
        }

        IDictionary<string, int> ITestManagementMutable.DictionaryDivisionInsightIndicators
        {
            get => DictionaryDivisionInsightIndicatorsMutable;
            // Casts to IReadOnlyDictionary, which Dictionary<TKey,TValue> implements, then copies
            // the pairs through the public setter.
            set => DictionaryDivisionInsightIndicators = (IReadOnlyDictionary<string, int>)value;
        }

        IDictionary<string, int> ITestManagementMutable.DictionaryDivisionInsightTracepoints
        {
            get => DictionaryDivisionInsightTracepointsMutable;
            set => DictionaryDivisionInsightTracepoints = (IReadOnlyDictionary<string, int>)value;
        }

        public AvailableApiTransactionScriptType ApiTransactionScriptType { get; set; }

        /// <summary>
        /// Reads DateTime.MinValue until assigned, as do ExpectedRuntime and ReportWindowTime.
        /// </summary>
        public DateTime ActualRuntime { get; set; }

        public TimeSpan ActualRuntimeSpanOffset { get; set; }

        public DateTime ExpectedRuntime { get; set; }

        public int GroupNumber { get; set; }

        public bool IsUsingCloudStorageOverride { get; set; }

        public IReadOnlyList<ICustomDataElement> CustomTestDataElements
        {
            get => CustomTestDataElementsMutable;
            // ToList takes a snapshot, so items added to the source list afterwards do not appear
            // here; a null value throws.
            set => CustomTestDataElementsMutable = value.ToList();
        }

        public AvailableMonitorTypeFlags MonitorTypeBitFlags { get; set; }

        public DateTime ReportWindowTime { get; set; }

        /// <summary>
        /// Nullable struct, so it reads null until a value is assigned.
        /// </summary>
        public ZoneRegex? ZoneRegexSettings { get; set; }

        public LocationId NodeLocationId { get; set; }

        public AvailableTestType TestTypeId { get; set; }

        public DivisionId DivisionId { get; set; }

        public IReadOnlyList<IAlertGroupItem> AlertGroupItems
        {
            get => AlertGroupItemsMutable;
            set => AlertGroupItemsMutable = value.ToList();
        }

        public IReadOnlyDictionary<string, int> DictionaryDivisionInsightIndicators
        {
            get => DictionaryDivisionInsightIndicatorsMutable;
            // ToDictionary builds the copy with the default string comparer. A case-insensitive
            // source holding key "abc" therefore yields a copy in which looking up "ABC" finds
            // nothing.
            set => DictionaryDivisionInsightIndicatorsMutable = value.ToDictionary(pair => pair.Key,
                                                                                   pair => pair.Value);
        }

        public IReadOnlyDictionary<string, int> DictionaryDivisionInsightTracepoints
        {
            get => DictionaryDivisionInsightTracepointsMutable;
            // Built the same way as the indicators copy, so any custom key comparer on the source
            // is dropped here too.
            set => DictionaryDivisionInsightTracepointsMutable = value.ToDictionary(pair => pair.Key,
                                                                                    pair => pair.Value);
        }

        #endregion
    }
}

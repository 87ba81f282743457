/*
 * Holds the result record of one synthetic node test run: timings, location and machine
 * identifiers, certificate details, alert group items, service lists, global variables and raw
 * JSON. One set of public auto-properties backs two explicit interface views, a read-only one and
 * a mutable one. A value written through the mutable view or the public property is read back
 * unchanged through the read-only view. The class does no validation or computation; it only
 * stores and forwards values. Collection properties reach readers by casting the stored list, not
 * by copying it.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Container;


namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// Each member below is implemented twice explicitly: the read-only interface gets a getter,
    /// and the mutable interface gets a getter and setter. Both forward to the same public
    /// auto-property, so there is one stored value per member.
    /// </summary>
    [EntityComponentFor(typeof(IPrimaryBaseSyntheticNodeTestResultsData))]
    internal class PrimaryBaseSyntheticNodeTestResultsData : IPrimaryBaseSyntheticNodeTestResultsData, IPrimaryBaseSyntheticNodeTestResultsDataMutable
    {
        /// <summary>
        /// Sets nothing: until populated, string and list properties are null, DateTime ones read
        /// DateTime.MinValue, numbers read 0 and nullable ones read null.
        /// </summary>
        public PrimaryBaseSyntheticNodeTestResultsData()
        {
        }

        DateTime IPrimaryBaseSyntheticNodeTestResultsData.ActualRuntime => ActualRuntime;
        DateTime IPrimaryBaseSyntheticNodeTestResultsDataMutable.ActualRuntime { get => ActualRuntime; set => ActualRuntime = value; }

        /// <summary>
        /// Non-nullable, unlike ExpectedRuntime, so an unset run time reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime ActualRuntime { get; set; }
        AvailableSyntheticNodeCaptureDataFlags IPrimaryBaseSyntheticNodeTestResultsData.CaptureDataFlags => CaptureDataFlags;
        AvailableSyntheticNodeCaptureDataFlags IPrimaryBaseSyntheticNodeTestResultsDataMutable.CaptureDataFlags { get => CaptureDataFlags; set => CaptureDataFlags = value; }

        public AvailableSyntheticNodeCaptureDataFlags CaptureDataFlags { get; set; }
        /// <summary>
        /// The read-only view is a cast of the stored list, not a wrapper. A List&lt;T&gt; or array
        /// passes, and the caller gets the same object. A stored IList that does not also implement
        /// IReadOnlyList&lt;T&gt; makes this getter throw InvalidCastException, and a null list
        /// comes back as null.
        /// </summary>
        IReadOnlyList<ISyntheticNodeTriggeredAlertGroupItemData> IPrimaryBaseSyntheticNodeTestResultsData.DictionaryTriggeredAlertGroupItems => (IReadOnlyList<ISyntheticNodeTriggeredAlertGroupItemData>)DictionaryTriggeredAlertGroupItems;
        IList<ISyntheticNodeTriggeredAlertGroupItemData> IPrimaryBaseSyntheticNodeTestResultsDataMutable.DictionaryTriggeredAlertGroupItems { get => DictionaryTriggeredAlertGroupItems; set => DictionaryTriggeredAlertGroupItems = value; }

        /// <summary>
        /// Assigning through the mutable interface replaces the list reference. Items added to it
        /// later show through the read-only view, because both views share the one object.
        /// </summary>
        public IList<ISyntheticNodeTriggeredAlertGroupItemData> DictionaryTriggeredAlertGroupItems { get; set; }
        string? IPrimaryBaseSyntheticNodeTestResultsData.ErrorMessage => ErrorMessage;
        string? IPrimaryBaseSyntheticNodeTestResultsDataMutable.ErrorMessage { get => ErrorMessage; set => ErrorMessage = value; }

        public string? ErrorMessage { get; set; }
        DateTime? IPrimaryBaseSyntheticNodeTestResultsData.ExpectedRuntime => ExpectedRuntime;
        DateTime? IPrimaryBaseSyntheticNodeTestResultsDataMutable.ExpectedRuntime { get => ExpectedRuntime; set => ExpectedRuntime = value; }

        public DateTime? ExpectedRuntime { get; set; }
        byte? IPrimaryBaseSyntheticNodeTestResultsData.GroupNumber => GroupNumber;
        byte? IPrimaryBaseSyntheticNodeTestResultsDataMutable.GroupNumber { get => GroupNumber; set => GroupNumber = value; }

        public byte? GroupNumber { get; set; }
        /// <summary>
        /// Same cast rule as DictionaryTriggeredAlertGroupItems: the stored list must also
        /// implement IReadOnlyList&lt;short&gt; for this getter to succeed.
        /// </summary>
        IReadOnlyList<short> IPrimaryBaseSyntheticNodeTestResultsData.InternetServicesUsed => (IReadOnlyList<short>)InternetServicesUsed;
        IList<short> IPrimaryBaseSyntheticNodeTestResultsDataMutable.InternetServicesUsed { get => InternetServicesUsed; set => InternetServicesUsed = value; }

        public IList<short> InternetServicesUsed { get; set; }
        string IPrimaryBaseSyntheticNodeTestResultsData.JsonDataString => JsonDataString;
        string IPrimaryBaseSyntheticNodeTestResultsDataMutable.JsonDataString { get => JsonDataString; set => JsonDataString = value; }

        public string JsonDataString { get; set; }
        /// <summary>
        /// The mutable side allows null here while the read-only type is not marked nullable;
        /// casting a null list yields null, so readers can still receive null.
        /// </summary>
        IReadOnlyList<IGlobalVariableDataContract> IPrimaryBaseSyntheticNodeTestResultsData.ListGlobalVariablesLightweight => (IReadOnlyList<IGlobalVariableDataContract>)ListGlobalVariablesLightweight;
        IList<IGlobalVariableDataContract>? IPrimaryBaseSyntheticNodeTestResultsDataMutable.ListGlobalVariablesLightweight { get => ListGlobalVariablesLightweight; set => ListGlobalVariablesLightweight = value; }

        public IList<IGlobalVariableDataContract>? ListGlobalVariablesLightweight { get; set; }
        string IPrimaryBaseSyntheticNodeTestResultsData.MonitorVersion => MonitorVersion;
        string IPrimaryBaseSyntheticNodeTestResultsDataMutable.MonitorVersion { get => MonitorVersion; set => MonitorVersion = value; }

        public string MonitorVersion { get; set; }
        /// <summary>
        /// Stored as given; nothing ties NodeProcessingTimeMSec to TotalTimeMSec or checks either
        /// for negative values.
        /// </summary>
        int IPrimaryBaseSyntheticNodeTestResultsData.NodeProcessingTimeMSec => NodeProcessingTimeMSec;
        int IPrimaryBaseSyntheticNodeTestResultsDataMutable.NodeProcessingTimeMSec { get => NodeProcessingTimeMSec; set => NodeProcessingTimeMSec = value; }

        public int NodeProcessingTimeMSec { get; set; }
        DateTime? IPrimaryBaseSyntheticNodeTestResultsData.NoSqlProcessingTime => NoSqlProcessingTime;
        DateTime? IPrimaryBaseSyntheticNodeTestResultsDataMutable.NoSqlProcessingTime { get => NoSqlProcessingTime; set => NoSqlProcessingTime = value; }

        public DateTime? NoSqlProcessingTime { get; set; }
        DateTime? IPrimaryBaseSyntheticNodeTestResultsData.RealTimeProcessingTime => RealTimeProcessingTime;
        DateTime? IPrimaryBaseSyntheticNodeTestResultsDataMutable.RealTimeProcessingTime { get => RealTimeProcessingTime; set => RealTimeProcessingTime = value; }

        public DateTime? RealTimeProcessingTime { get; set; }
        DateTime IPrimaryBaseSyntheticNodeTestResultsData.ReportWindowTime => ReportWindowTime;
        DateTime IPrimaryBaseSyntheticNodeTestResultsDataMutable.ReportWindowTime { get => ReportWindowTime; set => ReportWindowTime = value; }

        public DateTime ReportWindowTime { get; set; }
        string? IPrimaryBaseSyntheticNodeTestResultsData.SslCertificateIssuer => SslCertificateIssuer;
        string? IPrimaryBaseSyntheticNodeTestResultsDataMutable.SslCertificateIssuer { get => SslCertificateIssuer; set => SslCertificateIssuer = value; }

        public string? SslCertificateIssuer { get; set; }
        /// <summary>
        /// Non-nullable while SslCertificateIssuer is nullable, so a result without certificate
        /// data still carries a date, DateTime.MinValue if never set.
        /// </summary>
        DateTime IPrimaryBaseSyntheticNodeTestResultsData.SslCertificateValidTo => SslCertificateValidTo;
        DateTime IPrimaryBaseSyntheticNodeTestResultsDataMutable.SslCertificateValidTo { get => SslCertificateValidTo; set => SslCertificateValidTo = value; }

        public DateTime SslCertificateValidTo { get; set; }
        /// <summary>
        /// Same cast rule as the other list views, here requiring IReadOnlyList&lt;int&gt;.
        /// </summary>
        IReadOnlyList<int> IPrimaryBaseSyntheticNodeTestResultsData.StackMapServicesUsed => (IReadOnlyList<int>)StackMapServicesUsed;
        IList<int> IPrimaryBaseSyntheticNodeTestResultsDataMutable.StackMapServicesUsed { get => StackMapServicesUsed; set => StackMapServicesUsed = value; }

        public IList<int> StackMapServicesUsed { get; set; }
        int IPrimaryBaseSyntheticNodeTestResultsData.SyntheticLocationDestinationId => SyntheticLocationDestinationId;
        int IPrimaryBaseSyntheticNodeTestResultsDataMutable.SyntheticLocationDestinationId { get => SyntheticLocationDestinationId; set => SyntheticLocationDestinationId = value; }

        public int SyntheticLocationDestinationId { get; set; }
        int IPrimaryBaseSyntheticNodeTestResultsData.SyntheticLocationId => SyntheticLocationId;
        int IPrimaryBaseSyntheticNodeTestResultsDataMutable.SyntheticLocationId { get => SyntheticLocationId; set => SyntheticLocationId = value; }

        public int SyntheticLocationId { get; set; }
        string IPrimaryBaseSyntheticNodeTestResultsData.SyntheticMachineName => SyntheticMachineName;
        string IPrimaryBaseSyntheticNodeTestResultsDataMutable.SyntheticMachineName { get => SyntheticMachineName; set => SyntheticMachineName = value; }

        public string SyntheticMachineName { get; set; }
        int IPrimaryBaseSyntheticNodeTestResultsData.TotalTimeMSec => TotalTimeMSec;
        int IPrimaryBaseSyntheticNodeTestResultsDataMutable.TotalTimeMSec { get => TotalTimeMSec; set => TotalTimeMSec = value; }

        public int TotalTimeMSec { get; set; }
        string IPrimaryBaseSyntheticNodeTestResultsData.TracingId => TracingId;
        string IPrimaryBaseSyntheticNodeTestResultsDataMutable.TracingId { get => TracingId; set => TracingId = value; }

        public string TracingId { get; set; }
        /// <summary>
        /// Version is a byte, so it holds 0 to 255; this class neither sets nor checks it.
        /// </summary>
        byte IPrimaryBaseSyntheticNodeTestResultsData.Version => Version;
        byte IPrimaryBaseSyntheticNodeTestResultsDataMutable.Version { get => Version; set => Version = value; }

        public byte Version { get; set; }
        /// <summary>
        /// Optional: readers of either view must handle a null Wifi.
        /// </summary>
        IWifiData? IPrimaryBaseSyntheticNodeTestResultsData.Wifi => Wifi;
        IWifiData? IPrimaryBaseSyntheticNodeTestResultsDataMutable.Wifi { get => Wifi; set => Wifi = value; }

        public IWifiData? Wifi { get; set; }
    }
}

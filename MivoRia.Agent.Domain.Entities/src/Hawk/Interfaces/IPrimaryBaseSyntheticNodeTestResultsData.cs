/*
 * Holds the core fields of a synthetic node test result. These cover actual, expected and
 * report-window times, processing timings, capture flags, location ids and machine name. They also
 * include SSL certificate details, a tracing id, an error message, a JSON string and optional
 * Wi-Fi data. Four lists complete it: triggered alert groups, internet services, global variables
 * and stack-map services. The read-only interface exposes those lists as IReadOnlyList and the
 * settable one as IList, and each list sits in a serialization group named after its own property.
 * The settable side declares version 35 and a NodeProcessingTimeMSec default of -1.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System;
    using System.Collections.Generic;

    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IPrimaryBaseSyntheticNodeTestResultsData
    {
        /// <summary>
        /// ActualRuntime, ReportWindowTime and SslCertificateValidTo are non-nullable DateTime
        /// values, unlike ExpectedRuntime and the two processing times.
        /// </summary>
        [FromSerialization(Name = "ar")]
        DateTime ActualRuntime { get; }

        [FromSerialization(Name = "cdf")]
        AvailableSyntheticNodeCaptureDataFlags CaptureDataFlags { get; }

        /// <summary>
        /// Named Dictionary but typed as a list. The group name comes from nameof, so renaming the
        /// property also renames the group string.
        /// </summary>
        [FromSerialization(Name = "tdi", CanOmitInIString = true)]
        [FromSerializationGroup(Name = nameof(DictionaryTriggeredAlertGroupItems))]
        IReadOnlyList<ISyntheticNodeTriggeredAlertGroupItemData>? DictionaryTriggeredAlertGroupItems { get; }

        [FromSerialization(Name = "msg", CanOmitInIString = true)]
        string? ErrorMessage { get; }

        [FromSerialization(Name = "er", CanOmitInIString = true)]
        DateTime? ExpectedRuntime { get; }

        [FromSerialization(Name = "grn", CanOmitInIString = true)]
        byte? GroupNumber { get; }

        [FromSerialization(Name = "isu", CanOmitInIString = true)]
        [FromSerializationGroup(Name = nameof(InternetServicesUsed))]
        IReadOnlyList<short>? InternetServicesUsed { get; }

        [FromSerialization(Name = "jds", CanOmitInIString = true)]
        string? JsonDataString { get; }

        /// <summary>
        /// Reuses IGlobalVariableDataContract, whose members carry no serialization attributes of
        /// their own.
        /// </summary>
        [FromSerialization(Name = "lgv", CanOmitInIString = true)]
        [FromSerializationGroup(Name = nameof(ListGlobalVariablesLightweight))]
        IReadOnlyList<IGlobalVariableDataContract>? ListGlobalVariablesLightweight { get; }

        [FromSerialization(Name = "mv", CanOmitInIString = true)]
        string? MonitorVersion { get; }

        /// <summary>
        /// NodeProcessingTimeMSec and TotalTimeMSec are ints, so each can reach 2,147,483,647 ms,
        /// about 24.8 days.
        /// </summary>
        [FromSerialization(Name = "npt")]
        int NodeProcessingTimeMSec { get; }

        [FromSerialization(Name = "ns", CanOmitInIString = true)]
        DateTime? NoSqlProcessingTime { get; }

        [FromSerialization(Name = "rtp", CanOmitInIString = true)]
        DateTime? RealTimeProcessingTime { get; }

        [FromSerialization(Name = "rw")]
        DateTime ReportWindowTime { get; }

        [FromSerialization(Name = "sci", CanOmitInIString = true)]
        string? SslCertificateIssuer { get; }

        /// <summary>
        /// Has no omit flag on the read side, while SslCertificateIssuer is flagged
        /// CanOmitInIString.
        /// </summary>
        [FromSerialization(Name = "scv")]
        DateTime SslCertificateValidTo { get; }

        [FromSerialization(Name = "sm", CanOmitInIString = true)]
        [FromSerializationGroup(Name = nameof(StackMapServicesUsed))]
        IReadOnlyList<int>? StackMapServicesUsed { get; }

        /// <summary>
        /// Two separate location ids, 'sl' and 'li', both plain ints with no declared default.
        /// </summary>
        [FromSerialization(Name = "sl")]
        int SyntheticLocationDestinationId { get; }

        [FromSerialization(Name = "li")]
        int SyntheticLocationId { get; }

        [FromSerialization(Name = "mn", CanOmitInIString = true)]
        string? SyntheticMachineName { get; }

        [FromSerialization(Name = "tp")]
        int TotalTimeMSec { get; }

        [FromSerialization(Name = "ti", CanOmitInIString = true)]
        string? TracingId { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }

        [FromSerialization(Name = "wd", CanOmitInIString = true)]
        IWifiData? Wifi { get; }
    }

    public interface IPrimaryBaseSyntheticNodeTestResultsDataMutable
    {
        [FromMutableSerialization(Name = "ar")]
        DateTime ActualRuntime { get; set; }

        /// <summary>
        /// Defaults to None and names CaptureDataFlagsCast as its cast property.
        /// </summary>
        [FromMutableSerialization(Name = "cdf", Default = AvailableSyntheticNodeCaptureDataFlags.None, CastProperty = "CaptureDataFlagsCast")]
        AvailableSyntheticNodeCaptureDataFlags CaptureDataFlags { get; set; }

        /// <summary>
        /// Each list member here stacks three attributes: its key, a group named by nameof, and
        /// FromMutableSerializationAddMethodWithCollection. The read-only twin carries the matching
        /// key and group.
        /// </summary>
        [FromMutableSerialization(Name = "tdi", CanOmitInIString = true)]
        [FromMutableSerializationGroup(Name = nameof(DictionaryTriggeredAlertGroupItems))]
        [FromMutableSerializationAddMethodWithCollection]
        IList<ISyntheticNodeTriggeredAlertGroupItemData>? DictionaryTriggeredAlertGroupItems { get; set; }

        [FromMutableSerialization(Name = "msg", CanOmitInIString = true)]
        string? ErrorMessage { get; set; }

        [FromMutableSerialization(Name = "er", CanOmitInIString = true)]
        DateTime? ExpectedRuntime { get; set; }

        [FromMutableSerialization(Name = "grn", CanOmitInIString = true)]
        byte? GroupNumber { get; set; }

        [FromMutableSerialization(Name = "isu", CanOmitInIString = true)]
        [FromMutableSerializationGroup(Name = nameof(InternetServicesUsed))]
        [FromMutableSerializationAddMethodWithCollection]
        IList<short>? InternetServicesUsed { get; set; }

        [FromMutableSerialization(Name = "jds", CanOmitInIString = true)]
        string? JsonDataString { get; set; }

        [FromMutableSerialization(Name = "lgv", CanOmitInIString = true)]
        [FromMutableSerializationGroup(Name = nameof(ListGlobalVariablesLightweight))]
        [FromMutableSerializationAddMethodWithCollection]
        IList<IGlobalVariableDataContract>? ListGlobalVariablesLightweight { get; set; }

        [FromMutableSerialization(Name = "mv", CanOmitInIString = true)]
        string? MonitorVersion { get; set; }

        /// <summary>
        /// Defaults to -1, so a fresh record reads -1 rather than 0 until a processing time is set.
        /// </summary>
        [FromMutableSerialization(Name = "npt", Default = -1)]
        int NodeProcessingTimeMSec { get; set; }

        [FromMutableSerialization(Name = "ns", CanOmitInIString = true)]
        DateTime? NoSqlProcessingTime { get; set; }

        [FromMutableSerialization(Name = "rtp", CanOmitInIString = true)]
        DateTime? RealTimeProcessingTime { get; set; }

        [FromMutableSerialization(Name = "rw")]
        DateTime ReportWindowTime { get; set; }

        [FromMutableSerialization(Name = "sci", CanOmitInIString = true)]
        string? SslCertificateIssuer { get; set; }

        [FromMutableSerialization(Name = "scv")]
        DateTime SslCertificateValidTo { get; set; }

        [FromMutableSerialization(Name = "sm", CanOmitInIString = true)]
        [FromMutableSerializationGroup(Name = nameof(StackMapServicesUsed))]
        [FromMutableSerializationAddMethodWithCollection]
        IList<int>? StackMapServicesUsed { get; set; }

        [FromMutableSerialization(Name = "sl")]
        int SyntheticLocationDestinationId { get; set; }

        [FromMutableSerialization(Name = "li")]
        int SyntheticLocationId { get; set; }

        [FromMutableSerialization(Name = "mn", CanOmitInIString = true)]
        string? SyntheticMachineName { get; set; }

        [FromMutableSerialization(Name = "tp")]
        int TotalTimeMSec { get; set; }

        [FromMutableSerialization(Name = "ti", CanOmitInIString = true)]
        string? TracingId { get; set; }

        /// <summary>
        /// Default version 35, the highest default version declared among these interfaces.
        /// </summary>
        [FromMutableSerialization(Name = "v", Default = (byte) 35)]
        byte Version { get; set; }

        [FromMutableSerialization(Name = "wd", CanOmitInIString = true)]
        IWifiData? Wifi { get; set; }
    }
}

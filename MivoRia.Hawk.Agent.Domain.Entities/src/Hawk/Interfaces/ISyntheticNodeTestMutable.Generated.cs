/*
 * Mirrors ISyntheticNodeTest member for member, but with a setter on every property so a caller
 * can assign each value. The using aliases match except that each collection alias resolves to
 * IList or IDictionary instead of IReadOnlyList or IReadOnlyDictionary, so the same alias names
 * carry writable types in this file. Both files define their aliases locally, so a type change
 * must be made in both alias blocks or the two views stop matching. The interface does not extend
 * ISyntheticNodeTest, so implementing one does not implement the other.
 */
using System;
using System.Collections.Generic;
using ActualRuntime = System.DateTime;
using ActualRuntimeSpanOffset = System.TimeSpan;
using AdditionalConfigurationData = System.String;
using ApiPostUrlRealTime = System.String;
using ApiPostUrlRealTimeFormatType = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType;
using ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = System.Byte;
using ApiTransactionScriptType = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiTransactionScriptType;
using AuthenticationMethodTypeId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableAuthenticationMethodType;
using AuthenticationPassword = System.Byte[];
using AuthenticationPasswordKey = System.Byte[];
using AuthenticationUserNameEncrypted = System.Byte[];
using BandwidthThrottleSettings = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings;
using CaptureSnapshotFilmStripFreq = System.Int16;
using CertificateData = System.Byte[];
using CertificateThumbprint = System.Byte[];
using CustomizedFormatData = System.String;
using CustomizedFormatType = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType;
using DictionaryAuthentication = System.Collections.Generic.IDictionary<string, MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAuthentication>;
using DictionaryDivisionInsightIndicators = System.Collections.Generic.IDictionary<string, int>;
using DictionaryDivisionInsightTracepoints = System.Collections.Generic.IDictionary<string, int>;
using DictionaryFileData = System.Collections.Generic.IDictionary<int, MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFileReferenceData>;
using DictionaryFileReferences = System.Collections.Generic.IDictionary<string, MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederFileReference>;
using DivisionId = System.Int32;
using DivisionParentId = System.Int64;
using DivisionParentType = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableObjectType;
using DnsQueryTypeId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableDnsQueryType;
using EmulatedPlusUserAgentString = System.String;
using EmulatedPlusUserAgentType = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableUserAgentType;
using ExpectedRuntime = System.DateTime;
using FtpTestBitFlags = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag;
using FtpTestUploadFileSize = System.Int32;
using GroupNumber = System.Byte;
using Height = System.Int16;
using HttpMethodTypeId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableTestHttpMethod;
using IMiniHarLog = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IMiniHarLog;
using InstantaneousId = System.Int64;
using IsMivoRia = System.Boolean;
using IsSelfZonePatternInRegexFormat = System.Boolean;
using IsUsingCloudStorageOverride = System.Boolean;
using ListAlertGroupItems = System.Collections.Generic.IList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAlertGroupItem>;
using ListApiRealTimeSummaryAlertGroupItems = System.Collections.Generic.IList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAlertGroupItem>;
using ListApiRealTimeSummaryRequestHeaders = System.Collections.Generic.IList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedRequestHeaderFlyweight>;
using ListCustomTestDataElements = System.Collections.Generic.IList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederCustomTestDataElementFlyweight>;
using ListLabels = System.Collections.Generic.IList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederLabel>;
using ListRequestHeaders = System.Collections.Generic.IList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedRequestHeaderFlyweight>;
using MaxDownloadBytes = System.Int32;
using MaxStepRuntimeSecOverride = System.Int16;
using MonitorTypeBitFlags = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags;
using MonitorVersion = System.String;
using MonitorVersionId = System.Int32;
using MonitorVersionType = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationVersionType;
using PingAttempts = System.Int16;
using PingBufferSize = System.Int16;
using PingOverride = System.String;
using PublicKeyThumbprint = System.Byte[];
using PublishMessage = System.String;
using PublishTopic = System.String;
using ReportWindowTime = System.DateTime;
using RequestPostData = System.String;
using RequestPostDataFormatType = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableTextFormatType;
using RunMinutesFrequency = System.Int32;
using SelfZonePattern = System.String;
using SelfZoneRegexFlag = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableRegexFlag;
using SubscribeTopic = System.String;
using SyntheticLocationId = System.Int16;
using TestBitFlags = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableTestFlag;
using TestId = System.Int64;
using TestName = System.String;
using TestTypeId = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableTestType;
using TestVersion = System.Byte;
using Url = System.String;
using WaitForNoRequestOverride = System.Int16;
using Width = System.Int16;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
	/// <summary>
	/// Auto generated from schema mivoria_hawk_materialized_agent_foundation.ASN_E_SYNTHETIC_NODE_TEST
	/// Represents the interface that defines the members available to SyntheticNodeTestMutable
	/// </summary>


	// Comment: ExtendedAttributes = <<None>>

	public interface ISyntheticNodeTestMutable
	{

		ActualRuntime ActualRuntime { get; set; }

		ActualRuntimeSpanOffset ActualRuntimeSpanOffset { get; set; }

		AdditionalConfigurationData AdditionalConfigurationData { get; set; }

		ApiPostUrlRealTime ApiPostUrlRealTime { get; set; }

		/// <summary>
		/// Shares AvailableApiPostFormatType with CustomizedFormatType, so a value read from one
		/// can be assigned to the other without a cast.
		/// </summary>
		ApiPostUrlRealTimeFormatType ApiPostUrlRealTimeFormatType { get; set; }

		ApiPostUrlRealTimeNumOfAttemptsBeforeAlert ApiPostUrlRealTimeNumOfAttemptsBeforeAlert { get; set; }

		ApiTransactionScriptType ApiTransactionScriptType { get; set; }

		AuthenticationMethodTypeId AuthenticationMethodTypeId { get; set; }

		/// <summary>
		/// Assigning replaces the whole byte array reference; the password, key and encrypted user
		/// name are set independently, and nothing here keeps them consistent with one another.
		/// </summary>
		AuthenticationPassword AuthenticationPassword { get; set; }

		AuthenticationPasswordKey AuthenticationPasswordKey { get; set; }

		AuthenticationUserNameEncrypted AuthenticationUserNameEncrypted { get; set; }

		/// <summary>
		/// Typed as IFeederBandwidthThrottleSettings, the same interface the read-only view
		/// returns, so one settings object can back both.
		/// </summary>
		BandwidthThrottleSettings BandwidthThrottleSettings { get; set; }

		CaptureSnapshotFilmStripFreq CaptureSnapshotFilmStripFreq { get; set; }

		CertificateData CertificateData { get; set; }

		CertificateThumbprint CertificateThumbprint { get; set; }

		CustomizedFormatData CustomizedFormatData { get; set; }

		CustomizedFormatType CustomizedFormatType { get; set; }

		/// <summary>
		/// A writable IDictionary: assigning through the indexer adds or overwrites a key, while
		/// Add throws ArgumentException when the key already exists.
		/// </summary>
		DictionaryAuthentication DictionaryAuthentication { get; set; }

		/// <summary>
		/// Indicators and tracepoints share the IDictionary&lt;string, int&gt; type, so either
		/// dictionary instance can be assigned to the other property.
		/// </summary>
		DictionaryDivisionInsightIndicators DictionaryDivisionInsightIndicators { get; set; }

		DictionaryDivisionInsightTracepoints DictionaryDivisionInsightTracepoints { get; set; }

		/// <summary>
		/// Keyed by int, unlike the string-keyed dictionaries around it.
		/// </summary>
		DictionaryFileData DictionaryFileData { get; set; }

		DictionaryFileReferences DictionaryFileReferences { get; set; }

		DivisionId DivisionId { get; set; }

		/// <summary>
		/// A 64-bit long, wider than the int DivisionId; copying a parent id into DivisionId needs
		/// an explicit cast and loses values outside the int range.
		/// </summary>
		DivisionParentId DivisionParentId { get; set; }

		DivisionParentType DivisionParentType { get; set; }

		DnsQueryTypeId DnsQueryTypeId { get; set; }

		EmulatedPlusUserAgentString EmulatedPlusUserAgentString { get; set; }

		EmulatedPlusUserAgentType EmulatedPlusUserAgentType { get; set; }

		ExpectedRuntime ExpectedRuntime { get; set; }

		FtpTestBitFlags FtpTestBitFlags { get; set; }

		FtpTestUploadFileSize FtpTestUploadFileSize { get; set; }

		/// <summary>
		/// A byte, 0 to 255; assigning a larger int needs a cast that keeps only the low 8 bits, so
		/// 300 becomes 44 in an unchecked context.
		/// </summary>
		GroupNumber GroupNumber { get; set; }

		/// <summary>
		/// Height and Width are shorts, each limited to -32768 through 32767.
		/// </summary>
		Height Height { get; set; }

		HttpMethodTypeId HttpMethodTypeId { get; set; }

		/// <summary>
		/// A 64-bit long, the same width as TestId.
		/// </summary>
		InstantaneousId InstantaneousId { get; set; }

		IsMivoRia IsMivoRia { get; set; }

		IsSelfZonePatternInRegexFormat IsSelfZonePatternInRegexFormat { get; set; }

		IsUsingCloudStorageOverride IsUsingCloudStorageOverride { get; set; }

		/// <summary>
		/// IList&lt;T&gt; does not extend IReadOnlyList&lt;T&gt;, so a value of this alias type
		/// cannot be handed to the read-only interface's property without a cast or wrapper, though
		/// a List&lt;T&gt; instance implements both.
		/// </summary>
		ListAlertGroupItems ListAlertGroupItems { get; set; }

		/// <summary>
		/// Same IFeederAlertGroupItem element type as ListAlertGroupItems; only the property tells
		/// the two sets apart.
		/// </summary>
		ListApiRealTimeSummaryAlertGroupItems ListApiRealTimeSummaryAlertGroupItems { get; set; }

		/// <summary>
		/// Shares its element type with ListRequestHeaders.
		/// </summary>
		ListApiRealTimeSummaryRequestHeaders ListApiRealTimeSummaryRequestHeaders { get; set; }

		ListCustomTestDataElements ListCustomTestDataElements { get; set; }

		ListLabels ListLabels { get; set; }

		ListRequestHeaders ListRequestHeaders { get; set; }

		/// <summary>
		/// An int byte count, at most 2,147,483,647.
		/// </summary>
		MaxDownloadBytes MaxDownloadBytes { get; set; }

		MaxStepRuntimeSecOverride MaxStepRuntimeSecOverride { get; set; }

		IMiniHarLog MiniHarLogObject { get; set; }

		/// <summary>
		/// The AvailableMonitorTypeFlags enum, not the long used by the node configuration's
		/// MonitorTypeBitFlags; converting between them needs an explicit cast.
		/// </summary>
		MonitorTypeBitFlags MonitorTypeBitFlags { get; set; }

		MonitorVersion MonitorVersion { get; set; }

		MonitorVersionId MonitorVersionId { get; set; }

		MonitorVersionType MonitorVersionType { get; set; }

		PingAttempts PingAttempts { get; set; }

		PingBufferSize PingBufferSize { get; set; }

		PingOverride PingOverride { get; set; }

		PublicKeyThumbprint PublicKeyThumbprint { get; set; }

		PublishMessage PublishMessage { get; set; }

		PublishTopic PublishTopic { get; set; }

		ReportWindowTime ReportWindowTime { get; set; }

		RequestPostData RequestPostData { get; set; }

		RequestPostDataFormatType RequestPostDataFormatType { get; set; }

		/// <summary>
		/// An int, so the type accepts zero and negative values; nothing here restricts the range.
		/// </summary>
		RunMinutesFrequency RunMinutesFrequency { get; set; }

		SelfZonePattern SelfZonePattern { get; set; }

		SelfZoneRegexFlag SelfZoneRegexFlag { get; set; }

		SubscribeTopic SubscribeTopic { get; set; }

		SyntheticLocationId SyntheticLocationId { get; set; }

		TestBitFlags TestBitFlags { get; set; }

		/// <summary>
		/// A 64-bit long, like InstantaneousId and DivisionParentId.
		/// </summary>
		TestId TestId { get; set; }

		TestName TestName { get; set; }

		TestTypeId TestTypeId { get; set; }

		/// <summary>
		/// A byte, so incrementing 255 in an unchecked context wraps to 0.
		/// </summary>
		TestVersion TestVersion { get; set; }

		Url Url { get; set; }

		/// <summary>
		/// A 16-bit short, like MaxStepRuntimeSecOverride, capped at 32767.
		/// </summary>
		WaitForNoRequestOverride WaitForNoRequestOverride { get; set; }

		Width Width { get; set; }

	}
}

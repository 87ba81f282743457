/*
 * Describes one synthetic test as a read-only contract in which every member is a get-only
 * property. The using aliases give each property a type named after itself, so most declarations
 * read as "Name Name" while the alias fixes the underlying primitive, enum or collection. To
 * change a stored type, edit the alias rather than the property line. Collections are typed as
 * IReadOnlyList and IReadOnlyDictionary, so this interface offers no way to add or remove entries.
 * ISyntheticNodeTestMutable mirrors the same members with setters and writable collection types.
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
using DictionaryAuthentication = System.Collections.Generic.IReadOnlyDictionary<string, MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAuthentication>;
using DictionaryDivisionInsightIndicators = System.Collections.Generic.IReadOnlyDictionary<string, int>;
using DictionaryDivisionInsightTracepoints = System.Collections.Generic.IReadOnlyDictionary<string, int>;
using DictionaryFileData = System.Collections.Generic.IReadOnlyDictionary<int, MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFileReferenceData>;
using DictionaryFileReferences = System.Collections.Generic.IReadOnlyDictionary<string, MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederFileReference>;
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
using ListAlertGroupItems = System.Collections.Generic.IReadOnlyList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAlertGroupItem>;
using ListApiRealTimeSummaryAlertGroupItems = System.Collections.Generic.IReadOnlyList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAlertGroupItem>;
using ListApiRealTimeSummaryRequestHeaders = System.Collections.Generic.IReadOnlyList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedRequestHeaderFlyweight>;
using ListCustomTestDataElements = System.Collections.Generic.IReadOnlyList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederCustomTestDataElementFlyweight>;
using ListLabels = System.Collections.Generic.IReadOnlyList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederLabel>;
using ListRequestHeaders = System.Collections.Generic.IReadOnlyList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedRequestHeaderFlyweight>;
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
	/// Represents the interface that defines the members available to SyntheticNodeTest
	/// </summary>


	// Comment: ExtendedAttributes = <<None>>

	public interface ISyntheticNodeTest
	{

		ActualRuntime ActualRuntime { get; }

		/// <summary>
		/// A TimeSpan, so it can hold a negative offset as well as a positive one; nothing in this
		/// interface derives it from ActualRuntime or ExpectedRuntime.
		/// </summary>
		ActualRuntimeSpanOffset ActualRuntimeSpanOffset { get; }

		AdditionalConfigurationData AdditionalConfigurationData { get; }

		ApiPostUrlRealTime ApiPostUrlRealTime { get; }

		/// <summary>
		/// Its alias and CustomizedFormatType's both resolve to AvailableApiPostFormatType, so the
		/// two properties take their values from one enum.
		/// </summary>
		ApiPostUrlRealTimeFormatType ApiPostUrlRealTimeFormatType { get; }

		/// <summary>
		/// A byte, so the attempt count runs from 0 to 255.
		/// </summary>
		ApiPostUrlRealTimeNumOfAttemptsBeforeAlert ApiPostUrlRealTimeNumOfAttemptsBeforeAlert { get; }

		ApiTransactionScriptType ApiTransactionScriptType { get; }

		AuthenticationMethodTypeId AuthenticationMethodTypeId { get; }

		/// <summary>
		/// Held as raw bytes rather than strings, like the key and encrypted user name after it;
		/// null and a zero-length array are separate cases for a consumer to handle.
		/// </summary>
		AuthenticationPassword AuthenticationPassword { get; }

		AuthenticationPasswordKey AuthenticationPasswordKey { get; }

		AuthenticationUserNameEncrypted AuthenticationUserNameEncrypted { get; }

		BandwidthThrottleSettings BandwidthThrottleSettings { get; }

		/// <summary>
		/// A 16-bit short: values run from -32768 to 32767.
		/// </summary>
		CaptureSnapshotFilmStripFreq CaptureSnapshotFilmStripFreq { get; }

		CertificateData CertificateData { get; }

		CertificateThumbprint CertificateThumbprint { get; }

		CustomizedFormatData CustomizedFormatData { get; }

		CustomizedFormatType CustomizedFormatType { get; }

		/// <summary>
		/// Read through the IReadOnlyDictionary contract, whose indexer throws KeyNotFoundException
		/// for an absent key, so use TryGetValue or ContainsKey to probe. Whether keys compare
		/// case-sensitively depends on the comparer of the dictionary supplied.
		/// </summary>
		DictionaryAuthentication DictionaryAuthentication { get; }

		/// <summary>
		/// Indicators and tracepoints alias the same IReadOnlyDictionary&lt;string, int&gt; type,
		/// so the compiler will not stop one from being passed where the other is meant.
		/// </summary>
		DictionaryDivisionInsightIndicators DictionaryDivisionInsightIndicators { get; }

		DictionaryDivisionInsightTracepoints DictionaryDivisionInsightTracepoints { get; }

		/// <summary>
		/// The only dictionary here keyed by int instead of string.
		/// </summary>
		DictionaryFileData DictionaryFileData { get; }

		DictionaryFileReferences DictionaryFileReferences { get; }

		/// <summary>
		/// A 32-bit int, while DivisionParentId is a 64-bit long; a parent id above 2,147,483,647
		/// cannot be narrowed into this type without overflow.
		/// </summary>
		DivisionId DivisionId { get; }

		DivisionParentId DivisionParentId { get; }

		DivisionParentType DivisionParentType { get; }

		DnsQueryTypeId DnsQueryTypeId { get; }

		EmulatedPlusUserAgentString EmulatedPlusUserAgentString { get; }

		EmulatedPlusUserAgentType EmulatedPlusUserAgentType { get; }

		ExpectedRuntime ExpectedRuntime { get; }

		FtpTestBitFlags FtpTestBitFlags { get; }

		FtpTestUploadFileSize FtpTestUploadFileSize { get; }

		GroupNumber GroupNumber { get; }

		/// <summary>
		/// Height and Width are 16-bit shorts, so the largest dimension either can hold is 32767.
		/// </summary>
		Height Height { get; }

		HttpMethodTypeId HttpMethodTypeId { get; }

		InstantaneousId InstantaneousId { get; }

		IsMivoRia IsMivoRia { get; }

		IsSelfZonePatternInRegexFormat IsSelfZonePatternInRegexFormat { get; }

		IsUsingCloudStorageOverride IsUsingCloudStorageOverride { get; }

		/// <summary>
		/// Both alert-group lists hold IFeederAlertGroupItem, so the property an item came from,
		/// not its type, tells the two sets apart.
		/// </summary>
		ListAlertGroupItems ListAlertGroupItems { get; }

		ListApiRealTimeSummaryAlertGroupItems ListApiRealTimeSummaryAlertGroupItems { get; }

		ListApiRealTimeSummaryRequestHeaders ListApiRealTimeSummaryRequestHeaders { get; }

		ListCustomTestDataElements ListCustomTestDataElements { get; }

		ListLabels ListLabels { get; }

		/// <summary>
		/// Same element type as ListApiRealTimeSummaryRequestHeaders; the two header lists differ
		/// only by property.
		/// </summary>
		ListRequestHeaders ListRequestHeaders { get; }

		/// <summary>
		/// An int, so the largest byte count it can express is 2,147,483,647, just under 2 GiB.
		/// </summary>
		MaxDownloadBytes MaxDownloadBytes { get; }

		MaxStepRuntimeSecOverride MaxStepRuntimeSecOverride { get; }

		/// <summary>
		/// The one member whose property name differs from its alias: the alias IMiniHarLog names
		/// the same interface it already is, and the property is called MiniHarLogObject.
		/// </summary>
		IMiniHarLog MiniHarLogObject { get; }

		/// <summary>
		/// Typed as the AvailableMonitorTypeFlags enum, while the node configuration stores
		/// MonitorTypeBitFlags as a long, so moving a value between them needs an explicit cast.
		/// </summary>
		MonitorTypeBitFlags MonitorTypeBitFlags { get; }

		MonitorVersion MonitorVersion { get; }

		/// <summary>
		/// An int identifier alongside the string MonitorVersion; the interface keeps the two as
		/// separate values and does not derive one from the other.
		/// </summary>
		MonitorVersionId MonitorVersionId { get; }

		MonitorVersionType MonitorVersionType { get; }

		PingAttempts PingAttempts { get; }

		PingBufferSize PingBufferSize { get; }

		PingOverride PingOverride { get; }

		PublicKeyThumbprint PublicKeyThumbprint { get; }

		PublishMessage PublishMessage { get; }

		PublishTopic PublishTopic { get; }

		ReportWindowTime ReportWindowTime { get; }

		RequestPostData RequestPostData { get; }

		RequestPostDataFormatType RequestPostDataFormatType { get; }

		RunMinutesFrequency RunMinutesFrequency { get; }

		SelfZonePattern SelfZonePattern { get; }

		SelfZoneRegexFlag SelfZoneRegexFlag { get; }

		SubscribeTopic SubscribeTopic { get; }

		/// <summary>
		/// A 16-bit short, matching SyntheticLocationId in the node configuration data.
		/// </summary>
		SyntheticLocationId SyntheticLocationId { get; }

		TestBitFlags TestBitFlags { get; }

		TestId TestId { get; }

		TestName TestName { get; }

		TestTypeId TestTypeId { get; }

		/// <summary>
		/// A byte, so it holds 0 to 255; in an unchecked context, 255 + 1 stored back into a byte
		/// wraps to 0.
		/// </summary>
		TestVersion TestVersion { get; }

		Url Url { get; }

		WaitForNoRequestOverride WaitForNoRequestOverride { get; }

		Width Width { get; }

	}
}

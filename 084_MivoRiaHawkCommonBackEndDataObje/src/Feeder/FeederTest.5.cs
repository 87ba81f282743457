/*
 * Renders a feeder test's configuration as HTML key/value table rows, starting from the base
 * class's monitor content. A light instance stops after the test type, advanced-setting choice and
 * test bit flags. A full instance adds rows that depend on the targeted monitor types and on which
 * optional fields are set, with each related ID written as an anchor from its feeder job's
 * singleton. Four settings sections follow: schedule, advanced, request and custom test data. Each
 * is resolved through FeederInheritableTestSettingsUtility and shown as a nested table inside one
 * cell. The same two inheritance variables are passed by ref to every resolver, so each
 * inheritance note shows what the resolver just before it left in them.
 */
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Monitor.Job;
using MivoRia.Common.Core.Monitor.Job.Settings;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Utility.Serialization;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using protobuf = ProtoBuf;
using MivoRia.Common.Core.Interfaces;
using MivoRia.Common.Data.EF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	#region Required Namespaces

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Web;
	using MivoRia.Common.Core;
	using MivoRia.Common.Core.Cached.Job;
	using MivoRia.Common.Core.Har;
	using MivoRia.Common.Core.Interfaces;
	using MivoRia.Common.Core.Utility.Locale;
	using MivoRia.Common.Core.Web;
	using MivoRia.Common.Interfaces.API;
	using MivoRia.Hawk.Common.Interfaces.API;
	using MivoRia.Hawk.Common.Interfaces.DataObjects;
	using MivoRia.Hawk.Common.Interfaces.DataObjects.SitePerformance;

	using AvailableMonitorType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableMonitorType;
	using MivoRia.Hawk.Common.Interfaces;
	using MivoRia.Hawk.Common.Interfaces.DataObjects.Engine;

	#endregion // Required Namespaces

	public partial class FeederTest : FeederTestFlyweight
		, IEquatable<FeederTest>
		, IFeederTest
	{
		/// <summary>
		/// Returns the assembled HTML as a string. The format argument is passed on to the base
		/// content and to the nested Mini-HAR and request-header renderers; the rows written here
		/// do not otherwise depend on it.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			// ////
			HtmlWriter htmlWriter = new HtmlWriter();
			// The job singletons are fetched once and reused inside the loops below, where each ID
			// becomes an anchor via GetMonitorAnchor.
			FeederScheduleJob feederScheduleJob = FeederScheduleJob.Instance;
			FeederSyntheticLocationGroupJob feederSyntheticLocationGroupJob = FeederSyntheticLocationGroupJob.Instance;
			FeederSyntheticLocationJob feederSTestSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
			FeederCustomTestDataElementJob feederCustomTestDataElementJob = FeederCustomTestDataElementJob.Instance;
			// ////
			htmlWriter.Append(base.GetMonitorContent(format));
			// ////
			// Indicate type of test:
			htmlWriter.TableKeyValueRecord("Test-Type", (AvailableTestType)_testTypeId);
			// The rows up to here are written for every instance; the test bit flags row below is
			// the last one a light instance gets.
			htmlWriter.TableKeyValueRecord("Utilize-Advanced-Setting", UtilizeAdvancedSettingTypeId);
			// A light instance returns right after this row, so none of the versioning, URL,
			// inherited-settings or list sections below are written for it.
			if (IsLight)
			{
				htmlWriter.TableKeyValueRecord("Test-Bit-Flags", TestBitFlags);
				return htmlWriter.ToString();
			}
			// ////
			// Versioning:
			htmlWriter
				.TableKeyValueRecord("Version (full)", _versionFull)
				.TableKeyValueRecord("Test-Version", _testVersion)
				;
			// ////
			// Client options:
			if (HasTestLevelFlag(AvailableTestLevelFlag.IsSyntheticTraceRoute | AvailableTestLevelFlag.IsSyntheticPortPing | AvailableTestLevelFlag.IsSyntheticPing))
				htmlWriter.TableKeyValueRecord("Continuous-Frequency (msec)", ContinuousFrequencyMSec);
			// ////
			// Display options:
			htmlWriter
				.TableKeyValueRecord("Display-Test-Type", _displayTestType)
				;
			// ////
			// Start (and end, if specified) time, shown in UTC:
			htmlWriter
				.TableKeyValueRecord("Start-Time (UTC)", DateTimeUtility.GetString(_startTime, DateTimeUtility.Format.HourDayMonthName4))
				.TableKeyValueRecord("End-Time (UTC)", (_endTime != DateTime.MinValue) ? DateTimeUtility.GetString(_endTime, DateTimeUtility.Format.HourDayMonthName4) : "&nbsp;")
				;
			// ////
			htmlWriter
				.TableKeyValueRecord("URL", _url != null ? HttpUtility.HtmlEncode(_url) : "&nbsp;")
				;
			// Rows with a null or empty optional value are left out entirely rather than shown
			// blank; this is the pattern for most conditional rows below.
			if (!string.IsNullOrEmpty(_realUserUrl))
				htmlWriter
					.TableKeyValueRecord("Real-User-URL", _realUserUrl);
			if (IsMonitorTypeTargeted(AvailableMonitorType.ApiTransaction))
				htmlWriter
					.TableKeyValueRecord("Api-Transaction-Script-Type", _apiTransactionScriptType);
			// The row label takes its count from _listBulkUrls.Count, while the guard uses
			// CountBulkUrls. Each URL is HTML-encoded before joining, and the separator is a raw
			// Br so the line breaks render.
			if (0 != CountBulkUrls)
			{
				htmlWriter.Tr().Td($"Bulk-URLs ({_listBulkUrls.Count})")
						  .Td(String.Join(HtmlUtility.Br(), _listBulkUrls.ConvertAll(u => HttpUtility.HtmlEncode(u)))).TrEnd();
			}
			// ////
			int i;
			htmlWriter
				.TableKeyValueRecord("Http-Method", (WinHttpMethod)_httpMethodTypeId)
				.TableKeyValueRecord("Http-Settings", (AvailableHttpTestSettings)HttpSettingsId)
				;
			// Newlines are replaced only after encoding, so the inserted "<br/>" tags stay as
			// markup while any markup in the post data is shown as text.
			if (!string.IsNullOrEmpty(_requestPostData))
				htmlWriter
					.TableKeyValueRecord("Request-Post-Data-Format-Type", _requestPostDataFormatType)
					.TableKeyValueRecord("Request-Post-Data", HttpUtility.HtmlEncode(_requestPostData).Replace("\n", "<br/>\n"))
					;
			// The web-scripted check is evaluated once and reused for both the guard and the label
			// prefix.
			bool isMonitorTypeWebScripted = IsMonitorTypeTargeted(AvailableMonitorType.WebScripted);
			if (IsMonitorTypeTargeted(AvailableMonitorType.Ftp) || isMonitorTypeWebScripted)
			{
				// The label gets an "S" prefix when the web-scripted type is targeted, giving
				// "SFTP-Test-Bit-Flags" in place of "FTP-Test-Bit-Flags". If both FTP and
				// web-scripted are targeted, the prefixed label is used.
				var ftpType = isMonitorTypeWebScripted ? "S" : string.Empty;
				var ftpTypeNameBitFlags = string.Format(CultureInfo.InvariantCulture, "{0}FTP-Test-Bit-Flags", ftpType);
				htmlWriter
					.TableKeyValueRecord(ftpTypeNameBitFlags, EnumerationUtility.GetBitFlagsString<AvailableFtpTestFlag>(_ftpTestBitFlags))
					;
				if (HasFtpTestFlag(AvailableFtpTestFlag.PerformUploadTest))
				{
					// The size uses the invariant "n0" format, so 1048576 is shown as "1,048,576"
					// whatever the server culture.
					var ftpTypeNameUploadFileSize = string.Format(CultureInfo.InvariantCulture, "{0}FTP-Test-Upload-File-Size", ftpType);
					htmlWriter
						.TableKeyValueRecord(ftpTypeNameUploadFileSize, string.Format(CultureInfo.InvariantCulture, "{0:n0}", _ftpTestUploadFileSize))
						;
				}
			}
			// These trace-route rows appear when any of the trace-route monitor type bits in the
			// SyntheticUtility mask is targeted, not only when all of them are.
			if (AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute))
			{
				// TraceRoute Level Advanced options:
				htmlWriter
					.TableKeyValueRecord("DSCP-Value", _dscpValue)
					.TableKeyValueRecord("ECN-Value", _ecnValue)
					.TableKeyValueRecord("Last-Hop-Probe-Count", _lastHopProbeCount)
					.TableKeyValueRecord("Pings-Per-Hop", _pingsPerHop)
					.TableKeyValueRecord("Threshold-For-Continuous-Failing-Hops", _thresholdForContinuousFailingHops)
					;
			}
			// The ping override row needs both a value and the PingHttp monitor type. Ping
			// attempts and buffer size below only need a value.
			if (_pingOverride != null && IsMonitorTypeTargeted(AvailableMonitorType.PingHttp))
				htmlWriter
					.TableKeyValueRecord("Ping-Override", _pingOverride);
			if (_pingAttempts != null)
				htmlWriter
					.TableKeyValueRecord("Ping-Attempts", _pingAttempts.Value);
			if (_pingBufferSize != null)
				htmlWriter
					.TableKeyValueRecord("Ping-Buffer-Size", _pingBufferSize.Value);
			// ////
			// DNS:
			if (IsMonitorTypeTargeted(AvailableMonitorType.Dns))
				htmlWriter
					.TableKeyValueRecord("DNS-Query-Type", DnsQueryType);
			if (DnsQueryAttempts != null)
				htmlWriter
					.TableKeyValueRecord("DNS-Query-Attempts", DnsQueryAttempts.Value);
			if (DnsQueryTimeout != null)
				htmlWriter
					.TableKeyValueRecord("DNS-Query-Timeout", DnsQueryTimeout.Value);
			// ////
			// Feeder Advanced Settings
			// ////
			if (_applicationVersionType != null)
				htmlWriter
					.TableKeyValueRecord("Application-Version-Type", _applicationVersionType);
			// ////
			if (_applicationVersionId != null)
				htmlWriter
					.TableKeyValueRecord("Application-Version-Id", FeederApplicationVersionJob.Instance.GetMonitorAnchor(_applicationVersionId.Value));
			// ////
			if (_fileReferenceId != null)
				htmlWriter
					.TableKeyValueRecord("File-Reference-Id", FeederFileReferenceJob.Instance.GetMonitorAnchor(_fileReferenceId.Value));
			// ////
			if (0 < DataWebhookPushApiEndpointId)
				htmlWriter
					.TableKeyValueRecord("Data-Webhook-Push-Api-Endpoint-ID", FeederPushApiEndpointJob.Instance.GetMonitorAnchor(DataWebhookPushApiEndpointId));
			// ////
			int elementTotal;
			// selectedId is scratch storage reused by each ID loop below; its value carries no
			// meaning between sections.
			int selectedId = 0;
			elementTotal = CountSyntheticLocationGroupIds;
			if (0 < elementTotal)
			{
				// Each list section opens a row, puts the label and count in the first cell,
				// appends the anchors into a second open cell, and then closes the cell and row.
				htmlWriter
					.Tr().Td(string.Format(CultureInfo.InvariantCulture, "Synthetic-Location-Group-Ids ({0})", elementTotal)).Td()
					;
				for (i = 0; i < elementTotal; ++i)
				{
					selectedId = _listSyntheticLocationGroupIds[i];
					// Br goes before every anchor except the first, so items are separated without
					// a leading or trailing break.
					if (0 < i)
						htmlWriter
							.Br()
							;
					htmlWriter
						.Append(feederSyntheticLocationGroupJob.GetMonitorAnchor(selectedId))
						;
				}
				htmlWriter
					.TdEnd().TrEnd()
					;
			}
			// ////
			elementTotal = CountSyntheticLocationIds;
			if (0 < elementTotal)
			{
				htmlWriter
					.Tr().Td(string.Format(CultureInfo.InvariantCulture, "Synthetic-Location-Ids ({0})", elementTotal)).Td()
					;
				i = 0;
				// Only the dictionary keys are shown and the bool values are ignored; the anchors
				// appear in the dictionary's enumeration order.
				foreach (KeyValuePair<short, bool> syntheticLocationIKeyValuePair in _dictionarySyntheticLocationIds)
				{
					selectedId = syntheticLocationIKeyValuePair.Key;
					// The post-increment compares the old value, so the first key (i is 0) gets no
					// Br and every later key does.
					if (0 < i++)
						htmlWriter
							.Br()
							;
					htmlWriter
						.Append(feederSTestSyntheticLocationJob.GetMonitorAnchor(selectedId))
						;
				}
				htmlWriter
					.TdEnd().TrEnd()
					;
			}
			// ////
			elementTotal = _listTargetedPopulationIds.SafeCount();
			// The list section is written only when SafeCount returns a positive count; otherwise
			// no row appears.
			if (0 < elementTotal)
			{
				htmlWriter
					.Tr().Td($"Targeted-Population-Ids ({elementTotal})").Td()
					;
				for (i = 0; i < elementTotal; ++i)
				{
					if (0 < i)
						htmlWriter
							.Br()
							;
					htmlWriter
						.Append(FeederSyntheticPopulationJob.Instance.GetMonitorAnchor(_listTargetedPopulationIds[i]))
						;
				}
				htmlWriter
					.TdEnd().TrEnd()
					;
			}
			// ////
			elementTotal = CountCustomTestDataElementIds;
			if (0 < elementTotal)
			{
				htmlWriter
					.Tr().Td(string.Format(CultureInfo.InvariantCulture, "Custom-Test-Data-Element-Ids ({0})", elementTotal)).Td()
					;
				for (i = 0; i < elementTotal; ++i)
				{
					selectedId = _listCustomTestDataElementIds[i];
					if (0 < i)
						htmlWriter
							.Br()
							;
					htmlWriter
						.Append(feederCustomTestDataElementJob.GetMonitorAnchor(selectedId))
						;
				}
				htmlWriter
					.TdEnd().TrEnd()
					;
			}
			// ////
			if (_emulatedPlusUserAgentType != 0)
				htmlWriter
					.TableKeyValueRecord("Emulated-Plus-User-Agent-Type", (AvailableUserAgentType)_emulatedPlusUserAgentType);
			// The compressed byte length is always shown when the gzip bytes exist. The decoded
			// Mini-HAR row appears only when MiniHarObject is not null.
			if (_miniHarGzip != null)
			{
				htmlWriter
					.TableKeyValueRecord("Mini-HAR (gzipped bytes)", _miniHarGzip.Length);
				MiniHarLog miniHar = MiniHarObject; // deep stack!
				if (miniHar != null)
				{
					htmlWriter
						.TableKeyValueRecord("Mini-HAR", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, miniHar));
				}
			}
			// The thumbprint bytes are rendered as a hex string through StringUtility.
			if (_certificateThumbprint != null)
				htmlWriter
					.TableKeyValueRecord("Certificate-Thumbprint", StringUtility.ConvertByteArrayToHexString(_certificateThumbprint));
			// ////
			// API-Post
			if (_apiPostUrlRealTime != null)
			{
				htmlWriter
					.TableKeyValueRecord("API-Post-URL-Real-Time", _apiPostUrlRealTime)
					.TableKeyValueRecord("API-Post-URL-Real-Time-Format-Type", _apiPostUrlRealTimeFormatType)
					;
				// The template anchor appears only for the Customized format type and only when a
				// template ID is set; other format types show no template row.
				if (_apiPostUrlRealTimeFormatType == AvailableApiPostFormatType.Customized && _apiPushTemplateRealTimeId != null)
					htmlWriter
						.TableKeyValueRecord("Customized-API-Post-Alerts-ID", FeederApiPushTemplateJob.Instance.GetMonitorAnchor(_apiPushTemplateRealTimeId.Value));
				htmlWriter
					.TableKeyValueRecord("API-Post-URL-Real-Time-Num-Of-Attempts-Before-Alert", _apiPostUrlRealTimeNumOfAttemptsBeforeAlert);
			}
			if (!string.IsNullOrEmpty(_subscribeTopic))
				htmlWriter
					.TableKeyValueRecord("Subscribe-Topic", HttpUtility.HtmlEncode(_subscribeTopic));
			if (_publicKeyThumbprint != null)
				htmlWriter
					.TableKeyValueRecord("Public-Key-Thumbprint", StringUtility.ConvertByteArrayToHexString(_publicKeyThumbprint));
			if (!string.IsNullOrEmpty(_publishTopic))
				htmlWriter
					.TableKeyValueRecord("Publish-Topic", HttpUtility.HtmlEncode(_publishTopic));
			if (!string.IsNullOrEmpty(_publishMessage))
				htmlWriter
					.TableKeyValueRecord("Publish-Message", HttpUtility.HtmlEncode(_publishMessage).Replace("\n", "<br/>\n"));
			// ////
			// ////
			// Schedule-Settings
			htmlWriter
				.TableKeyValueRecord("Utilize-Schedule-Setting", (AvailableUtilizeSettingType)_utilizeScheduleSettingTypeId)
				.Tr().Td("Schedule-Settings").Td()
				;
			// The plan ID and object type are filled by ResolveScheduleSettings and are then
			// reused by ref for the advanced, request and custom-data resolvers further down.
			long inheritedFromPlanId = 0; // takes precedence over below
			AvailableObjectType inheritedFromObjectType = AvailableObjectType.Undefined;
			var inheritableSettings = FeederInheritableTestSettingsUtility.ResolveScheduleSettings(this, ref inheritedFromPlanId, ref inheritedFromObjectType);
			// The inheritance note is written before the null check, so it appears even when no
			// schedule settings were resolved.
			WriteInheritanceMonitorInfo(htmlWriter, inheritedFromPlanId, inheritedFromObjectType);
			if (inheritableSettings != null)
			{
				// The nested table lives inside the cell opened just above and must be closed with
				// TableEnd before that cell is closed at the TdEnd below.
				htmlWriter
					.Table()
					.TableKeyValueHeader()
					;
				htmlWriter
					.TableKeyValueRecord("Test-Schedule-ID", feederScheduleJob.GetMonitorAnchor(inheritableSettings.TestScheduleId))
					.TableKeyValueRecord("Maintenance-Schedule-ID", feederScheduleJob.GetMonitorAnchor(inheritableSettings.MaintenanceScheduleId))
					;
				ITestRunSettings runSettings = inheritableSettings.RunSettings;
				// Round robin is shown as the amount followed by its type in parentheses.
				var roundRobin = $"{runSettings.RoundRobinAmount} ({runSettings.RoundRobinType})";
				htmlWriter
					.TableKeyValueRecord("Round-Robin", roundRobin)
					;
				var crossLevelTestBitFlags = EnumerationUtility.GetBitFlagsString<AvailableCrossLevelTestFlag>(runSettings.CrossLevelTestBitFlags);
				htmlWriter
					.TableKeyValueRecord("Cross-Level-Test-Bit-Flags", crossLevelTestBitFlags)
					;
				// The run minutes are shown as the text from GetRunMinutes followed by the raw
				// mask in lowercase hex; a mask of 31 gives the suffix "[0x1f]".
				var runMinutes = $"{GetRunMinutes(runSettings.RunMinuteBitFlags)} [0x{runSettings.RunMinuteBitFlags:x}]";
				htmlWriter
					.TableKeyValueRecord("Run-Minutes", runMinutes)
					;
				var syntheticNetworkType = ((AvailableSyntheticNetworkType)inheritableSettings.RunSettings.SyntheticNetworkTypeId).ToString();
				htmlWriter
					.TableKeyValueRecord("Synthetic-Network-Type", syntheticNetworkType)
					;
				htmlWriter
					.TableEnd()
					;
			}
			// The cell and row are closed whether or not settings were resolved, so a null result
			// leaves a labelled row with only the inheritance note.
			htmlWriter
				.TdEnd().TrEnd()
				;
			// ////
			// Advanced-Settings
			htmlWriter
				.Tr().Td("Advanced-Settings").Td()
				;
			// This resolver receives the variables the schedule resolver left behind, and its own
			// results drive both the note below and the BrowserTest check inside.
			var advancedSettings = FeederInheritableTestSettingsUtility.ResolveAssociatedAdvancedSettings(this, ref inheritedFromPlanId, ref inheritedFromObjectType);
			WriteInheritanceMonitorInfo(htmlWriter, inheritedFromPlanId, inheritedFromObjectType);
			if (advancedSettings != null)
			{
				htmlWriter
					.Table()
					.TableKeyValueHeader()
				    ;

				// The additional monitor type row is skipped when the advanced settings come from
				// a BrowserTest object.
				if (inheritedFromObjectType != AvailableObjectType.BrowserTest)
				{
					var additionalMonitorTypes = SyntheticUtility.GetMonitorTypeBitFlagsString(advancedSettings.MonitorTypeBitFlags);
					htmlWriter
						.TableKeyValueRecord("Additional-Monitor-Type-Bit-Flags", additionalMonitorTypes);
				}

				// ADVANCED SETTINGS:
				var adjustedTestBitFlags = SyntheticNodeTest.AdjustTestBitFlagsViaClientAndProductFeatures(GetFeederClient(), ProductId, advancedSettings.TestBitFlags);
				// A note is appended when any configured flag is missing from the adjusted mask.
				// For example, flags 0b0110 with an adjusted mask of 0b0010 give 0b0110 & 0b0010 =
				// 0b0010, which differs from 0b0110, so the note is added.
				var testBitFlags = advancedSettings.TestBitFlags.GetBitFlagsString<AvailableTestFlag>(false, false, ", ", EnumerationUtility.GuidStandardEnumDisplayDescription<AvailableTestFlag>) + ((advancedSettings.TestBitFlags == (advancedSettings.TestBitFlags & adjustedTestBitFlags)) ? string.Empty : "<br/><br/>* disabled during test run");
				htmlWriter
					.TableKeyValueRecord("Test-Bit-Flags", testBitFlags)
					.TableKeyValueRecord("Additional-Configuration-Data", advancedSettings.AdditionalConfigurationData)
					;
				// A missing throttle settings ID is passed on as null rather than as an empty
				// string.
				var bandwidthThrottleSettingsId = advancedSettings.BandwidthThrottleSettingsId.HasValue ? advancedSettings.BandwidthThrottleSettingsId.ToString() : null;
				htmlWriter
					.TableKeyValueRecord("Inherited-Bandwidth-Throttle-Settings-ID", bandwidthThrottleSettingsId)
					.TableKeyValueRecord("Capture-Snapshot-Film-Strip-Freq", advancedSettings.CaptureSnapshotFilmStripFreq.ToString())
					.TableKeyValueRecord("Height", advancedSettings.Height.ToString())
					.TableKeyValueRecord("Width", advancedSettings.Width.ToString())
					.TableKeyValueRecord("Wait-For-No-Request-Override", advancedSettings.WaitForNoRequestOverride.ToString())
					.TableKeyValueRecord("Max-Step-Runtime-Sec-Override", advancedSettings.MaxStepRuntimeSecOverride.ToString())
					.TableKeyValueRecord("Self-Zone-Pattern", advancedSettings.SelfZonePattern)
					.TableKeyValueRecord("Is-Self-Zone-Pattern-In-Regex-Format", advancedSettings.IsSelfZonePatternInRegexFormat.ToString())
					;
				// The regex flags row gets null when no flags are set; otherwise the value is
				// rendered through GetBitFlagsString with false as its second argument.
				var selfZoneRegexFlags = advancedSettings.SelfZoneRegexFlags.HasValue ? EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(advancedSettings.SelfZoneRegexFlags.Value, false) : null;
				htmlWriter
						.TableKeyValueRecord("Self-Zone-Regex-Flags", selfZoneRegexFlags)
						;
				// Playback time is the only advanced setting whose row is left out entirely when
				// it has no value.
				if (advancedSettings.PlaybackTime.HasValue) htmlWriter.TableKeyValueRecord("Playback-Time", advancedSettings.PlaybackTime.Value);
				htmlWriter
					.TableEnd();
			}
			htmlWriter
				.TdEnd().TrEnd()
				;
			// ////
			// Request-Settings
			htmlWriter
				.TableKeyValueRecord("Utilize-Request-Setting", (AvailableUtilizeSettingType)_utilizeRequestSettingTypeId)
				.Tr().Td("Request-Settings").Td()
				;
			// The request resolver receives the plan and object values the advanced resolver left
			// behind.
			var requestSettings = FeederInheritableTestSettingsUtility.ResolveRequestSettings(this, ref inheritedFromPlanId, ref inheritedFromObjectType);
			WriteInheritanceMonitorInfo(htmlWriter, inheritedFromPlanId, inheritedFromObjectType);
			if (requestSettings != null)
			{
				htmlWriter
					.Table()
					.TableKeyValueHeader()
				;
				IList<FeederAssociatedRequestHeaderFlyweight> listRequestHeaders = requestSettings.ListRequestHeaders;
				// A null header list is counted as 0 in the label. The list itself is still passed
				// on to the header renderer unchanged.
				var requestHeadersName = $"Request-Headers ({(listRequestHeaders == null ? 0 : listRequestHeaders.Count)})";
				var requestHeadersValue = MonitorQuerySingleton.GetMonitorHeaderContentFooter<FeederAssociatedRequestHeaderFlyweight>(format, listRequestHeaders);
				htmlWriter
					.TableKeyValueRecord(requestHeadersName, requestHeadersValue);
				// ////
				// Authentications:
				// ////
				requestSettings.AppendMonitorContentAuthentication(htmlWriter);
				// ////
				byte[] certificateData = requestSettings.CertificateData;
				// Only the certificate's byte count and the test's CertificateIsActive flag are
				// shown; the certificate bytes themselves are not written out.
				if (certificateData != null)
				{
					htmlWriter
						.TableKeyValueRecord("Certificate-Is-Active?", CertificateIsActive)
						.TableKeyValueRecord("Certificate-Data (bytes)", certificateData.Length);
				}
				// ////
				IList<int> listAuthenticationIds = requestSettings.ListAuthenticationIds;
				// This section is left out when the list is null or empty; a null list and an
				// empty one render the same way.
				if (listAuthenticationIds != null)
				{
					elementTotal = listAuthenticationIds.Count;
					if (0 < elementTotal)
					{
						htmlWriter
							.Tr().Td($"Authentications ({elementTotal})").Td()
							;
						for (i = 0; i < elementTotal; ++i)
						{
							// Authentication anchors, and the proxy anchors below, are separated
							// by ", " where the ID lists above use Br.
							if (i > 0)
								htmlWriter
									.Append(", ");
							htmlWriter
								.Append(FeederAuthenticationJob.Instance.GetMonitorAnchor(listAuthenticationIds[i]));
						}
						htmlWriter
							.TdEnd().TrEnd()
							;
					}
				}
				// ////
				IList<int> listProxyConfigIds = requestSettings.ListProxyConfigIds;
				if (listProxyConfigIds != null)
				{
					elementTotal = listProxyConfigIds.Count;
					if (0 < elementTotal)
					{
						htmlWriter
							.Tr().Td($"Proxy-Configs ({elementTotal})").Td()
							;
						for (i = 0; i < elementTotal; ++i)
						{
							if (i > 0)
								htmlWriter
									.Append(", ");
							htmlWriter
								.Append(FeederProxyConfigJob.Instance.GetMonitorAnchor(listProxyConfigIds[i]));
						}
						htmlWriter
							.TdEnd().TrEnd()
							;
					}
				}
				// ////
				htmlWriter
					.TableEnd()
					;
			}
			htmlWriter
				.TdEnd().TrEnd()
				;
			// ////
			// Custom-Test-Data-Settings
			htmlWriter
				.TableKeyValueRecord("Utilize-Custom-Test-Data-Setting", (AvailableUtilizeSettingType)_utilizeCustomTestDataSettingTypeId)
				.Tr().Td("Custom-Test-Data-Settings").Td()
				;
			// A null list gives no nested table. An empty list still gives a table with a "(0)"
			// label and an empty cell, because the loop below does not run.
			IList<int> testDataList = FeederInheritableTestSettingsUtility.ResolveCustomTestDataElementIds(this, ref inheritedFromPlanId, ref inheritedFromObjectType);
			WriteInheritanceMonitorInfo(htmlWriter, inheritedFromPlanId, inheritedFromObjectType);
			if (testDataList != null)
			{
				htmlWriter
					.Table()
					.TableKeyValueHeader()
					;
				elementTotal = testDataList.Count;
				htmlWriter
					.Tr().Td(string.Format(CultureInfo.InvariantCulture, "Custom-Test-Data-Element-Ids ({0})", elementTotal)).Td();
				// Anchors are separated with Br the same way as in the test's own custom test data
				// element section above.
				for (i = 0; i < elementTotal; ++i)
				{
					selectedId = testDataList[i];
					if (0 < i)
						htmlWriter
							.Br()
							;
					htmlWriter
						.Append(feederCustomTestDataElementJob.GetMonitorAnchor(selectedId))
						;
				}
				htmlWriter
					.TdEnd().TrEnd()
					;
				htmlWriter
					.TableEnd()
					;
			}
			// This closes the cell opened for Custom-Test-Data-Settings, after which the finished
			// HTML is returned.
			htmlWriter
				.TdEnd().TrEnd()
				;
			// ////
			// End
			return htmlWriter.ToString();
		}
	}
}

/*
 * Renders a synthetic test's settings as an HTML key/value table for monitoring pages, and handles
 * the test's secret material: it decodes attached certificate data into an X.509 collection or a
 * PEM file, decrypts the stored password and encrypts the user name with the existing password
 * key. It also builds outgoing header strings, either by joining request headers of one type or by
 * turning the Insight module types on custom data elements into a bit-flag header.
 * GetMonitorContent writes rows into one HtmlWriter in a fixed order and skips most optional
 * values when they are unset. It hands nested lists to MonitorQuerySingleton along with the
 * caller's format. The certificate methods share the decode step and log failures of the load or
 * conversion step instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Insight;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Contains the data operated on by a synthetic node machine as well as by a feeder machine.
	/// </summary>
	public partial class SyntheticNodeTest : BaseVersionedData, IInstantTestDefinition
	{
		/// <summary>
		/// This is the designated method used to create a string representation that combines the data of the test with that of a test run.
		/// Callers should not call the ToString() method any longer; callers should instantly a
		/// SyntheticNodeTestRun instance and call the GetMonitorContent as opposed to the deprecated ToString() method.
		/// </summary>
		/// <param name="format">
		/// The format that the requestor is requesting of his data summary string, whether to use as a writer or as a
		/// pivot-oriented writer.
		/// </param>
		/// <returns>
		/// An HTML-friendly depiction of the Synthetic Node Test
		/// </returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			// Every row below is appended to this one writer, and its ToString at the end is the
			// whole result, so the order of calls here is the order of rows on the page.
			HtmlWriter a = new HtmlWriter();

			a.TableKeyValueRecord("Version", Version);

			// Ids of zero or less are treated as unset and give no row, while Test-Version is
			// written unconditionally.
			if (0L < _testId)
			{
				a.TableKeyValueRecord("Test-Id", _testId);
			}

			a.TableKeyValueRecord("Test-Version", _testVersion);

			if (string.IsNullOrEmpty(_testName) == false)
			{
				a.TableKeyValueRecord("Test-Name", _testName);
			}

			a.TableKeyValueRecord("Group-Number", _groupNumber);

			a.TableKeyValueRecord("Monitor-Type-Bit-Flags", SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));

			a.TableKeyValueRecord("Test-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(_testBitFlags));

			// pull out certain flags
			bool a1 = HasMonitorType(AvailableMonitorType.AdvancedFtp);
			// The three protocol flags are made mutually exclusive in this order: advanced FTP
			// wins, then SMTP, then IMAP. A test with both the SMTP and IMAP bits therefore counts
			// only as SMTP here.
			bool a2 = (a1 == false) && HasMonitorType(AvailableMonitorType.SmtpMonitor);
			bool a3 = (a1 == false) && (a2 == false) && HasMonitorType(AvailableMonitorType.ImapMonitor);

			// if FTP, SFTP, SMTP or IMAP
			if (HasMonitorType(AvailableMonitorType.FtpUpload) |
				a1 |
				a2 |
				a3)
			{
				// The label comes from the exclusive flags, with plain FTP as the fallback when
				// only FtpUpload is set. For example, an SMTP test gets the key
				// SMTP-Test-Bit-Flags, and a test with only FtpUpload gets FTP-Test-Bit-Flags.
				string a4 = a2 ? "SMTP" : (a3 ? "IMAP" : (a1 ? "SFTP" : "FTP"));

				string a5 = string.Format(CultureInfo.InvariantCulture, "{0}-Test-Bit-Flags", a4);

				a.TableKeyValueRecord(a5, EnumerationUtility.GetBitFlagsString<AvailableFtpTestFlag>(_ftpTestBitFlags));

				// only if not SMTP (where applicable)
				if ((a2 == false) &&
					(a3 == false) &&
					HasFtpTestFlag(AvailableFtpTestFlag.UploadGenerated))
				{
					// The upload size row is built only for FTP and SFTP tests whose flags include
					// UploadGenerated, using the same label as a prefix. The size is formatted
					// with group separators and no decimals, so 1048576 appears as 1,048,576.
					a5 = string.Format(CultureInfo.InvariantCulture, "{0}FTP-Test-Upload-File-Size", a4);

					a.TableKeyValueRecord(a5, string.Format(CultureInfo.InvariantCulture, "{0:n0}", FtpTestUploadFileSize));
				}
			}

			// The film-strip frequency is shown only when capture is on and at least one bit of
			// the monitor flags falls inside the mask of synthetic browser types.
			if (DoCaptureSnapshotFilmStrip && (0L < (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowser)))
			{
				a.TableKeyValueRecord("Capture-Snapshot-Film-Strip-Freq", _captureSnapshotFilmStripFreq);
			}

			// The raw type id is cast to the enum so that its name is shown. A continuous test has
			// its frequency appended, so a frequency of 500 yields the type name followed by
			// (500ms).
			AvailableTestType a6 = (AvailableTestType)_testTypeId;

			string a7 = a6.ToString();

			if (HasTestFlag(AvailableTestFlag.DoContinuous))
			{
				a7 += string.Format("({0}ms)", ContinuousFrequencyMSec);
			}

			a.TableKeyValueRecord("Test-Type", a7);

			// Location and division ids are rendered as anchors by the monitor query helper. For
			// the division, the feeder job instance is used when it is not null, and the reporting
			// feeder job instance is used otherwise.
			a.TableKeyValueRecord("Synthetic-Location-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId, null));
			a.TableKeyValueRecord("Synthetic-Location-Machine-IP", _syntheticLocationIpAddress);
			a.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery)FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, _divisionId, null));

			// Parent type and id are written together, and only when a parent type other than None
			// is set.
			if (_divisionParentType != AvailableObjectType.None)
			{
				a.TableKeyValueRecord("Division-Parent-Object-Type", _divisionParentType);
				a.TableKeyValueRecord("Division-Parent-Object-Id", _divisionParentId);
			}

			if (0L < _instantaneousId)
			{
				a.TableKeyValueRecord("Instantaneous-ID", _instantaneousId);
			}

			a.TableKeyValueRecord("URL", _url);

			// Free-text values such as post data and configuration data are HTML-encoded, because
			// the writer output is HTML and these strings may contain markup characters.
			if (string.IsNullOrEmpty(_requestPostData) == false)
			{
				a.TableKeyValueRecord("Request-Post-Data<br/>Format-Type", _requestPostDataFormatType);
				a.TableKeyValueRecord("Request-Post-Data", HttpUtility.HtmlEncode(_requestPostData));
			}

			if (string.IsNullOrEmpty(_additionalConfigurationData) == false)
			{
				a.TableKeyValueRecord("Additional<br/>Configuration-Data", HttpUtility.HtmlEncode(_additionalConfigurationData));
			}

			if (string.IsNullOrEmpty(_pingOverride) == false)
			{
				a.TableKeyValueRecord("Ping-Override", _pingOverride);
			}

			// Ping counts, buffer sizes, frequencies and overrides of zero or below mean unset and
			// produce no row.
			if (0 < _pingAttempts)
			{
				a.TableKeyValueRecord("Ping-Attempts", _pingAttempts);
			}

			if (0 < _pingBufferSize)
			{
				a.TableKeyValueRecord("Ping-Buffer-Size", _pingBufferSize);
			}

			if (HasMonitorType(AvailableMonitorType.DomainNameServiceMonitor))
			{
				a.TableKeyValueRecord("DNS-Query-Type", DnsQueryType);
			}

			if (0 < _runMinutesFrequency)
			{
				a.TableKeyValueRecord("Run-Minutes-Frequency", _runMinutesFrequency);
			}

			if (0 < _waitForNoRequestOverride)
			{
				a.TableKeyValueRecord("Wait-for-No-Request-Override", _waitForNoRequestOverride);
			}

			// not append count; it's crucial enough data to keep always to view as is
			a.TableKeyValueRecord("Max-Download-Bytes", MaxDownloadBytes);

			// max step runtime
			if (0 < _maxStepRuntimeSecOverride)
			{
				a.TableKeyValueRecord("Max-Step-Runtime-Sec-Override", _maxStepRuntimeSecOverride);
			}

			// Each timestamp equal to DateTime.MinValue, and a zero offset, is shown as a
			// non-breaking space, so the table cell stays present but blank. The report window
			// time uses a different format constant than the other times.
			a.TableKeyValueRecord("Actual-Runtime (UTC)", (_actualRuntime.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_actualRuntime, DateTimeUtility.Format.ClockReportingFullDateTimeThreeDigits)));
			a.TableKeyValueRecord("Actual-Runtime-Span-Offset", _actualRuntimeSpanOffset.Equals(TimeSpan.Zero) ? "&nbsp;" : TimeSpanUtility.GetString(_actualRuntimeSpanOffset, TimeSpanUtility.Format.NaturalLanguageFullDecimal));
			a.TableKeyValueRecord("Expected-Runtime (UTC)", (_expectedRuntime.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_expectedRuntime, DateTimeUtility.Format.ClockReportingFullDateTimeThreeDigits)));
			a.TableKeyValueRecord("Report-Window-Time (UTC)", (_reportWindowTime.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_reportWindowTime, DateTimeUtility.Format.ClockReportingFullDateTime)));
			a.TableKeyValueRecord("Creation-Time (UTC)", (_creationTime.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_creationTime, DateTimeUtility.Format.ClockReportingFullDateTimeThreeDigits)));

			// A missing node identifier on an instant test is likewise shown as a blank cell.
			if (IsInstantaneousTest)
			{
				a.TableKeyValueRecord("Instant-Test-Node-Identifier", (_instantTestNodeIdentifier ?? "&nbsp;"));
			}

			// Method and authentication ids are cast to their enums so the rows show names rather
			// than numbers.
			a.TableKeyValueRecord("HTTP-Method-Type", (WinHttpMethod)_httpMethodTypeId);
			a.TableKeyValueRecord("Authentication-Method-Type", (AvailableAuthenticationMethodType)_authenticationMethodTypeId);

			// The view port row appears when either dimension is positive, with a question mark
			// for a missing one; width 1280 and height 0 gives "1280 x ?".
			if ((0 < _width) || (0 < _height))
			{
				a.TableKeyValueRecord("View-Port", string.Format(CultureInfo.InvariantCulture, "{0} x {1}", (0 < _width ? _width.ToString(CultureInfo.InvariantCulture) : "?"), (0 < _height ? _height.ToString(CultureInfo.InvariantCulture) : "?")));
			}

			// The authentication fields are copied into the shared inheritable-settings container,
			// so its own row-writing method renders them instead of this method writing the
			// credentials directly.
			FeederInheritableTestSettingsUtility.InheritableRequestSettingsContainer a8 = new FeederInheritableTestSettingsUtility.InheritableRequestSettingsContainer()
			{
				AuthenticationMethodTypeId = _authenticationMethodTypeId,
				AuthenticationUserName = _authenticationUserName,
				AuthenticationPassword = _authenticationPassword,
				AuthenticationPasswordKey = _authenticationPasswordKey,
				HasEncryptedUserName = _hasEncryptedUserName
			};

			a8.AppendMonitorContentAuthentication(a);

			// A non-null but empty certificate array still yields both rows, with blank cells.
			// Otherwise the bytes are shown as hex, with the detected content type beside them.
			if (CertificateData != null)
			{
				a.TableKeyValueRecord("Authentication-Certificate-Data", (0 < CertificateData.Length ? StringUtility.ConvertByteArrayToHexString(CertificateData) : "&nbsp;"));
				a.TableKeyValueRecord("Authentication-Certificate-Type", (0 < CertificateData.Length ? string.Format(CultureInfo.InvariantCulture, "{0}", CertificateUtility.GetEncodedCertificateContentType(CertificateData)) : "&nbsp;"));
			}

			// The API post rows, its customized data and its headers are all nested under
			// HasApiPostUrlRealTime, so none of them show when that is false, even if the fields
			// are set.
			if (HasApiPostUrlRealTime)
			{
				a.TableKeyValueRecord("API-Post-URL-Real-Time-Format-Type", _apiPostUrlRealTimeFormatType);
				a.TableKeyValueRecord("API-Post-URL-Real-Time", _apiPostUrlRealTime);
				a.TableKeyValueRecord("API-Post-URL-Real-Time-Num-of-Attempts-Before-Alert", _apiPostUrlRealTimeNumOfAttemptsBeforeAlert);

				if (String.IsNullOrEmpty(_customizedFormatData) == false)
				{
					a.TableKeyValueRecord("Customized-API-Post-Data", HttpUtility.HtmlEncode(_customizedFormatData));
					a.TableKeyValueRecord("Customized-API-Post-Data-Format-Type", _customizedFormatType);
				}

				// Header lists are rendered by MonitorQuerySingleton into a sub-table using the
				// plain form. Alert groups, custom data and the later collections use the pivoted
				// form.
				if (0 < CountApiRealTimeSummaryRequestHeaders)
				{
					a.TableKeyValueRecord(string.Format("API-Post-Request-Headers ({0})", CountApiRealTimeSummaryRequestHeaders),
						MonitorQuerySingleton.GetMonitorHeaderContentFooter<FeederAssociatedRequestHeaderFlyweight>(format, _listApiRealTimeSummaryRequestHeaders, -1)
					);
				}
			}

			if (0 < CountAlertGroupItems)
			{
				a.TableKeyValueRecord(string.Format("Alert-Group-Items ({0})", CountAlertGroupItems),
					MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<FeederAlertGroupItem>(format, _listAlertGroupItems));
			}

			if (0 < CountApiRealTimeSummaryAlertGroupItems)
			{
				a.TableKeyValueRecord(string.Format("API-Real-Time-Summary<br/>Alert-Group-Items ({0})", CountApiRealTimeSummaryAlertGroupItems),
					MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<FeederAlertGroupItem>(format, _listApiRealTimeSummaryAlertGroupItems));
			}

			if (0 < CountRequestHeaders)
			{
				a.TableKeyValueRecord(string.Format("Request-Headers ({0})", CountRequestHeaders),
					MonitorQuerySingleton.GetMonitorHeaderContentFooter<FeederAssociatedRequestHeaderFlyweight>(format, _listRequestHeaders, -1)
				);
			}

			if (0 < CountCustomTestDataElements)
			{
				a.TableKeyValueRecord(string.Format("Custom-Data-Elements ({0})", CountCustomTestDataElements),
					MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<FeederCustomTestDataElementFlyweight>(format, _listCustomTestDataElements)
				);
			}

			if (_emulatedPlusUserAgentType != 0)
			{
				a.TableKeyValueRecord("Emulated-Plus-User-Agent-Type", _emulatedPlusUserAgentType);
				a.TableKeyValueRecord("Emulated-Plus-User-Agent-String", _emulatedPlusUserAgentString);
			}

			// One byte variable is reused for each of the counts below, which come from byte-typed
			// properties.
			byte a9 = CountDivisionInsightIndicators;

			if (0 < a9)
			{
				// This count row is opened by hand: the first cell holds the label and count, and
				// the second opens a nested table with a header row. Each entry then becomes a
				// key/value row inside that nested table, and the TableEnd, TdEnd and TrEnd calls
				// must follow to close it in reverse order.
				a.Tr()
					.Td(string.Format(CultureInfo.InvariantCulture, "Division-Insight-Indicators: &nbsp;{0}", a9))
					.Td()
						.Table()
							.Tr()
								.Th("Token")
								.Th("ID")
							.TrEnd();

				foreach (KeyValuePair<String, Int32> a10 in _dictionaryDivisionInsightIndicators)
				{
					a.TableKeyValueRecord(a10.Key, a10.Value);
				}

				a.TableEnd().TdEnd().TrEnd();
			}

			// Tracepoints use the same nested-table layout as indicators, mapping token names to
			// integer ids.
			a9 = CountDivisionInsightTracepoints;

			if (0 < a9)
			{
				a.Tr()
					.Td(string.Format(CultureInfo.InvariantCulture, "Division-Insight-Tracepoints: &nbsp;{0}", a9))
					.Td()
						.Table()
							.Tr()
								.Th("Token")
								.Th("ID")
							.TrEnd();

				foreach (KeyValuePair<String, Int32> a11 in _dictionaryDivisionInsightTracepoints)
				{
					a.TableKeyValueRecord(a11.Key, a11.Value);
				}

				a.TableEnd().TdEnd().TrEnd();
			}

			// The mini HAR log is rendered as a single object through the same
			// header/content/footer helper that the lists use.
			if (_miniHarLog != null)
			{
				a.TableKeyValueRecord("Mini-Har-Log", MonitorQuerySingleton.GetMonitorHeaderContentFooter<MiniHarLog>(format, _miniHarLog));
			}

			// The certificate length is written here as a byte count, separately from the hex row
			// above.
			if (CertificateData != null)
			{
				a.TableKeyValueRecord("Certificate-Data (bytes)", CertificateData.Length);
			}

			a.TableKeyValueRecord("Is-Using-Cloud-Storage-Override?", _isUsingCloudStorageOverride);

			a9 = CountFileReferences;

			// Each file reference becomes a row with its reference name, its file name and the
			// length of its data, not the data itself.
			if (0 < a9)
			{
				a.Tr()
					.Td(string.Format("File-References ({0})", a9))
					.Td()
						.Table()
							.Tr()
								.Th("Reference-Name")
								.Th("File-Name")
								.Th("File-Data-Length")
							.TrEnd();

				FeederFileReference a12;

				foreach (KeyValuePair<String, FeederFileReference> a13 in _dictionaryFileReferences)
				{
					a12 = a13.Value;

					a.Tr()
						.Td(a12.ReferenceName)
						.Td(a12.FileName)
						.Td(a12.FileData.Length)
						.TrEnd();
				}

				a.TableEnd().TdEnd().TrEnd();
			}

			// file references
			a9 = CountFileReferenceData;

			// Only the ids of the stored file data are listed here; the payloads are not rendered.
			if (0 < a9)
			{
				a.Tr()
					.Td(string.Format("File-References-Data ({0})", a9))
					.Td()
						.Table()
							.Tr()
								.Th("File-ID")
							.TrEnd();

				foreach (FileReferenceData a14 in _dictionaryFileData.Values)
				{
					a.Tr()
						.Td(a14.Id)
						.TrEnd();
				}

				a.TableEnd().TdEnd().TrEnd();
			}

			// Self-zone settings are shown only when DoSelfVersusThirdPartyZones is true, with a
			// blank cell for a null pattern.
			if (DoSelfVersusThirdPartyZones)
			{
				a.TableKeyValueRecord("Self-Zone-Pattern", (_selfZonePattern ?? "&nbsp;"));
				a.TableKeyValueRecord("Self-Zone-Regex-Flags", _selfZoneRegexFlags.ToString());
				a.TableKeyValueRecord("Is-Self-Zone-Pattern-In-Regex-Format", _isSelfZonePatternInRegexFormat.ToString());
			}

			#region authentication username passwords and tokens
			// Credential collections are rendered from the dictionary values through the pivoted
			// helper, with the count in the label.
			a9 = CountAuthenticationUsernamePasswords;

			if (0 < a9)
			{
				a.TableKeyValueRecord(string.Format("Authentication-Username-Passwords ({0})", a9),
					MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<FeederAuthentication>(format, _dictionaryAuthenticationUsernamePasswords.Values)
				);
			}

			a9 = CountAuthenticationTokens;

			if (0 < a9)
			{
				a.TableKeyValueRecord(string.Format("Authentication-Tokens ({0})", a9),
					MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<FeederAuthentication>(format, _dictionaryAuthenticationTokens.Values)
				);
			}
			#endregion

			#region bandwidth throttle settings
			if (_bandwidthThrottleSettings != null)
			{
				a.TableKeyValueRecord("Bandwidth-Throttle-Settings", MonitorQuerySingleton.GetMonitorHeaderContentFooter<FeederBandwidthThrottleSettings>(format, _bandwidthThrottleSettings));
			}
			#endregion

			#region MQTT items
			if (string.IsNullOrEmpty(_subscribeTopic) == false)
			{
				a.TableKeyValueRecord("Subscribe-Topic", HttpUtility.HtmlEncode(_subscribeTopic));
			}

			if (string.IsNullOrEmpty(_publishTopic) == false)
			{
				a.TableKeyValueRecord("Publish-Topic", HttpUtility.HtmlEncode(_publishTopic));
			}

			if (string.IsNullOrEmpty(_publishMessage) == false)
			{
				// Newlines in the published message are turned into line breaks after encoding, so
				// the encoding does not escape the inserted tags.
				a.TableKeyValueRecord("Publish-Message", HttpUtility.HtmlEncode(_publishMessage).Replace("\n", "<br/>\n"));
			}
			#endregion

			#region API Transaction Script
			// Nullable monitor version fields are written only when they hold a value, and the
			// script type only for transactional tests.
			if (_monitorVersionType.HasValue)
			{
				a.TableKeyValueRecord("Monitor-Version-Type", _monitorVersionType);
			}

			if (IsTransactionalTest)
			{
				a.TableKeyValueRecord("Api-Transaction-Script-Type", _apiTransactionScriptType);
			}

			if (string.IsNullOrEmpty(_monitorVersion) == false)
			{
				a.TableKeyValueRecord("Monitor-Version", _monitorVersion);
			}

			if (_monitorVersionId.HasValue)
			{
				a.TableKeyValueRecord("Monitor-Version-Id", _monitorVersionId);
			}
			#endregion

			#region Certificate/Public Key Thumbprints
			// Thumbprints are shown as hex strings, and only when the arrays are present.
			if (_certificateThumbprint != null)
			{
				a.TableKeyValueRecord("Certificate-Thumbprint", StringUtility.ConvertByteArrayToHexString(_certificateThumbprint));
			}

			if (_publicKeyThumbprint != null)
			{
				a.TableKeyValueRecord("Public-Key-Thumbprint", StringUtility.ConvertByteArrayToHexString(_publicKeyThumbprint));
			}
			#endregion

			#region TraceRoute properties
			if (DoTraceRouteAny)
			{
				// Within a trace-route test, the DSCP row is skipped when its value equals 0xFF,
				// and the count settings are written only when positive.
				if (_dscpValue != 0xFF)
				{
					a.TableKeyValueRecord("DSCP-Value", _dscpValue);
				}

				if (_ecnValue != null)
				{
					a.TableKeyValueRecord("ECN-Value", _ecnValue);
				}

				if (_lastHopProbeCount > 0)
				{
					a.TableKeyValueRecord("Last-Hop-Probe-Count", _lastHopProbeCount);
				}

				if (_pingsPerHop > 0)
				{
					a.TableKeyValueRecord("Pings-Per-Hop", _pingsPerHop);
				}

				if (_thresholdForContinuousFailingHops > 0)
				{
					a.TableKeyValueRecord("Threshold-For-Continuous-Failing-Hops", _thresholdForContinuousFailingHops);
				}
			}
			#endregion

			#region DNS properties
			// DNS attempts and timeout are nullable, and only the values that are set are written.
			if (DnsQueryAttempts != null)
			{
				a.TableKeyValueRecord("DNS-Query-Attempts", DnsQueryAttempts.Value);
			}
			if (DnsQueryTimeout != null)
			{
				a.TableKeyValueRecord("DNS-Query-Timeout", DnsQueryTimeout.Value);
			}
			#endregion

			// An HTTP settings id of zero is treated as unset; any other value is cast to its enum
			// for display.
			if (HttpSettingsId != 0)
			{
				a.TableKeyValueRecord("Http-Settings", (AvailableHttpTestSettings)HttpSettingsId);
			}

			if (IsNodeToNodeTest)
			{
				// The count in the label falls back to 0 when the node-to-node list is null, while
				// the list itself is still handed to the helper.
				a.TableKeyValueRecord(string.Format("List-Node-To-Node-Info ({0})", _listNodeToNodeInfo?.Count ?? 0),
						MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<NodeToNodeInfo>(format, _listNodeToNodeInfo)
					);
			}

			#region proxy config
			if (CountListProxyConfig > 0)
			{
				a.TableKeyValueRecord(string.Format("List-Proxy-Config ({0})", CountListProxyConfig),
						MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<FeederProxyConfig>(format, _listProxyConfig)
					);
			}
			#endregion
			return a.ToString();
		}

		/// <summary>
		/// Decrypt and obtain the X.509 certificate collection associated with the certificate data of this object
		/// </summary>
		/// <returns>
		/// The X.509 certificate collection
		/// </returns>
		public X509Certificate2Collection DecryptCertificateData()
		{
			// Starts as null, which is also the result when there is no certificate data or
			// loading fails.
			X509Certificate2Collection a = null;

			if (HasCertificateData)
			{
				byte[] a1;
				SecureString a2;

				// Splits the stored data into PFX bytes and a password. This call sits outside the
				// try block, so exceptions it raises reach the caller.
				CertificateUtility.DecodeCertificate(CertificateData, out a1, out a2);

				X509Store a3 = null;

				try
				{
					// Loading the PFX as a store gives the certificate collection, and a null
					// store yields null.
					a3 = CertificateUtility.LoadPfxContainerAsStore(a1, a2);

					a = (a3 != null) ? a3.Certificates : null;
				}
				catch (Exception a4)
				{
					ILogger a5 = LoggerSingleton.Log;
					if (a5 != null)
					{
						// The log line names the type and the test id, so the failing test can be
						// found. Instant tests get the inst_ prefix and the instantaneous id, and
						// manual tests are marked. The exception is then logged separately, and
						// null is returned.
						a5.Error("{0}.DecryptCertificateData - {1}id={2}{3}, unable to load decoded certificate data", a5.OptionsError | LoggerOptions.AvoidCaching, GetType().Name, IsInstantaneousTest ? "inst_" : String.Empty, IsInstantaneousTest ? _instantaneousId : _testId, IsManualTest ? " (manual)" : String.Empty);
						a5.Exception(a4, a5.OptionsError | LoggerOptions.AvoidCaching);
					}
				}
			}

			return a;
		}

		/// <summary>
		/// Decrypt and then save as a file the certificate data associated with the test
		/// </summary>
		/// <returns>
		/// The name of the .pem file if successful
		/// </returns>
		public string DecryptCertificateDataAndSaveAsFile()
		{
			// An empty string means no file; it is returned when there is no certificate data or
			// when the conversion fails.
			string a = String.Empty;

			if (HasCertificateData == false)
			{
				return a;
			}

			// An earlier PEM path is reused only while the file still exists; a missing file falls
			// through to a fresh conversion.
			if (String.IsNullOrEmpty(_clientPemCertFilename) == false)
			{
				if (File.Exists(_clientPemCertFilename))
				{
					return _clientPemCertFilename;
				}
			}

			// The new name joins the test id and a new GUID, so repeated calls write distinct
			// files, for example cert_42_ followed by a GUID and .pem inside ClientPemCertDir.
			a = FileUtility.ConcatenateDirectoryAndFile(ClientPemCertDir, string.Format("cert_{0}_{1}.pem", TestId, Guid.NewGuid()));

			byte[] a1;
			SecureString a2;

			// As in DecryptCertificateData, decoding is outside the try block, so only conversion
			// failures are caught here.
			CertificateUtility.DecodeCertificate(CertificateData, out a1, out a2);

			try
			{
				// Writes the PEM to the chosen path; on failure the path is cleared, so the caller
				// gets an empty string rather than the path.
				CertificateUtility.ConvertPfxToPem(a1, a2, a);
			}
			catch (Exception ex)
			{
				a = String.Empty;
				ILogger a3 = LoggerSingleton.Log;
				if (a3 != null)
				{
					a3.Error(ex, $"id={TestKey}{(IsManualTest ? " (manual)" : String.Empty)}, unable to load decoded certificate data");
				}
			}

			return a;
		}

		/// <summary>
		/// Decrypt the authentication password of this object, applying an appropriate override
		/// used to decrypt the password is
		/// </summary>
		/// <returns>
		/// The decrypted authentication password of this object
		/// </returns>
		public string DecryptPassword()
		{
			// The stored password bytes and the override are both passed to DecryptBytes, which
			// decides how the override applies.
			return DecryptBytes(_authenticationPassword, _authenticationPasswordOverride);
		}

		/// <summary>
		/// Encrypt the user name and store as the byte array to be saved to a database
		/// </summary>
		/// <returns>
		/// The encrypted user name
		/// </returns>
		public byte[] EncryptUserName()
		{
			// A null user name gives null rather than an encrypted value.
			if (AuthenticationUserName == null)
			{
				return null;
			}

			// The user name is encrypted with the password key already held by this object, not
			// with a newly generated key.
			return EncryptSymmetricRinjdael.EncryptWithExistingKey(AuthenticationUserName, AuthenticationPasswordKey, true);
		}

		/// <summary>
		/// Gets the http request headers string.
		/// </summary>
		/// <param name="requestHeaderType">
		/// Type of the request header.
		/// </param>
		/// <param name="allowMultiple">
		/// True to allow multiple or false to not.
		/// </param>
		/// <returns>
		/// The http request headers string.
		/// </returns>
		public string GetRequestHeadersString(AvailableRequestHeaderType requestHeaderType, bool allowMultiple)
		{
			// Defaults to comma separation between joined values.
			return GetRequestHeadersString(requestHeaderType, allowMultiple, false);
		}

		/// <summary>
		/// Gets the request headers string.
		/// </summary>
		/// <param name="requestHeaderType">
		/// Type of the request header.
		/// </param>
		/// <param name="allowMultiple">
		/// True to allow multiple or false to not.
		/// </param>
		/// <param name="coalesceUsingSemicolon">
		/// If it will use semicolon to coalesce
		/// </param>
		/// <returns>
		/// The http request headers string.
		/// </returns>
		public string GetRequestHeadersString(AvailableRequestHeaderType requestHeaderType, bool allowMultiple, bool coalesceUsingSemicolon)
		{
			// Stays null until a matching header is found, so null is returned when no header has
			// the requested type.
			StringBuilder a = null;

			byte a2 = CountRequestHeaders;

			if (0 < a2)
			{
				FeederAssociatedRequestHeaderFlyweight a3;

				// Headers are scanned in list order by byte index, up to CountRequestHeaders.
				for (byte a4 = 0; a4 < a2; ++a4)
				{
					a3 = _listRequestHeaders[a4];

					if (a3.RequestHeaderTypeId == (byte)requestHeaderType)
					{
						// The first match contributes its full header string, and with
						// allowMultiple false the scan stops there.
						if (a == null)
						{
							a = new StringBuilder();

							a.Append(a3.GetHeaderString());

							if (allowMultiple == true)
							{
								continue;
							}

							break;
						}
						else
						{
							// Later matches add only their value after a separator. Values "a"
							// then "b" yield the first header string followed by ", b", or by ";
							// b" when coalescing with semicolons.
							a.AppendFormat(CultureInfo.InvariantCulture, "{0} {1}", (coalesceUsingSemicolon ? ";" : ","), a3.RequestValue);
						}
					}
				}
			}

			return a == null ? null : a.ToString();
		}

		/// <summary>
		/// Get the string to use as the header, denoting the Insight modules used in any custom header
		/// </summary>
		/// <returns>
		/// The Insight request header
		/// </returns>
		public string GetInsightRequestHeader()
		{
			// With no custom data elements, no header is produced at all.
			byte a = CountCustomTestDataElements;

			if (a == 0)
			{
				return null;
			}

			string a1 = null;

			InsightRequestFlags a2 = 0;

			FeederCustomTestDataElementFlyweight a3;

			for (byte a4 = 0; a4 < a; ++a4)
			{
				a3 = _listCustomTestDataElements[a4];

				// Each module data type value n sets bit n-1, so a value of 3 sets flag 4.
				// Elements that share a type set the same bit only once.
				if (a3.InsightModuleDataType != AvailableInsightModuleDataType.None)
				{
					// NOTE that this references the integer values of the flags
					a2 |= (InsightRequestFlags)(1 << (((int)a3.InsightModuleDataType) - 1));
				}
			}

			// If no element names a module, null is returned instead of a header with empty flags.
			if (a2 != 0)
			{
				a1 = InsightRequestData.CreateRequestHeaderString(a2, false);
			}

			return a1;
		}
	}
}

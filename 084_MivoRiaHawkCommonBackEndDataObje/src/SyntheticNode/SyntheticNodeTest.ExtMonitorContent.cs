/*
 * Renders one synthetic test's settings as an HTML key/value table for monitor pages. It also
 * decrypts the stored certificate blob, either into an in-memory certificate collection or into a
 * PEM file on disk, and handles decryption and encryption of the stored credentials. It builds
 * request-header strings and an insight request header from the test's header and custom-data
 * lists. GetMonitorContent adds rows to one HtmlWriter in a fixed order and returns its text. It
 * passes the requested format only to the helpers that render nested collections. The certificate
 * methods both start with CertificateUtility.DecodeCertificate, which splits the stored data into
 * raw bytes and a password.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public partial class SyntheticNodeTest:
		BaseVersionedData
	{
		//
		// ALERT! DO NOT add any fields to this partial class!
		//	      New fields must be added to primary class SyntheticNodeTest.
		//

		public override string GetMonitorContent(MonitorFormat format)
		{
			// Every row goes into this single writer; html.ToString() at the end is the method's
			// result, so rows appear in the order the statements run.
			HtmlWriter html = new HtmlWriter();

			html.TableKeyValueRecord("Version", Version);

			// Test-Id is shown only when positive, while Test-Version and Group-Number are written
			// unconditionally.
			if (0 < _testId)
				html.TableKeyValueRecord("Test-Id", _testId);
			html.TableKeyValueRecord("Test-Version", _testVersion);
			if (!String.IsNullOrEmpty(_testName))
				html.TableKeyValueRecord("Test-Name", _testName);
			html.TableKeyValueRecord("Group-Number", _groupNumber);

			// Test-Types.
			html.TableKeyValueRecord("Monitor-Type-Bit-Flags", SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
			html.TableKeyValueRecord("Test-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableTestFlag>((long)_testBitFlags));

			// SFTP takes precedence over SMTP, and SMTP over IMAP, so at most one of these three
			// is true; with both Sftp and Smtp bits set, doSftp is true, doSmtp is false and the
			// label becomes "SFTP".
			bool doSftp = HasMonitorType(AvailableMonitorType.Sftp);
			bool doSmtp = !doSftp && HasMonitorType(AvailableMonitorType.Smtp);
			bool doImap = !doSftp && !doSmtp && HasMonitorType(AvailableMonitorType.Imap);
			// A plain FTP monitor type enters this block with all three flags false and falls
			// through to the name "FTP".
			if (HasMonitorType(AvailableMonitorType.Ftp) || doSftp || doSmtp || doImap)
			{
				string name;
				if (doSmtp)
					name = "SMTP";
				else if (doImap)
					name = "IMAP";
				else if (doSftp)
					name = "SFTP";
				else
					name = "FTP";

				// The same _ftpTestBitFlags value is shown under whichever protocol label was
				// chosen, e.g. "SMTP-Test-Bit-Flags" for an SMTP test.
				string token = String.Format(CultureInfo.InvariantCulture, "{0}-Test-Bit-Flags", name);
				html.TableKeyValueRecord(token, EnumerationUtility.GetBitFlagsString<AvailableFtpTestFlag>((long)_ftpTestBitFlags));

				// The upload size row is limited to the FTP and SFTP labels and only appears when
				// the UploadFile flag is set.
				if (!doSmtp && !doImap && HasFtpTestFlag(AvailableFtpTestFlag.UploadFile))
				{
					token = String.Format(CultureInfo.InvariantCulture, "{0}FTP-Test-Upload-File-Size", name);
					// "n0" under the invariant culture adds group separators and drops decimals,
					// so 1048576 renders as "1,048,576".
					html.TableKeyValueRecord(token, String.Format(CultureInfo.InvariantCulture, "{0:n0}", FtpTestUploadFileSize));
				}
			}

			// The AND keeps only the synthetic-browser bits of the monitor mask, so the frequency
			// row needs the film-strip option and at least one of those bits.
			if (DoCaptureSnapshotFilmStrip && 0L < (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowser))
			{
				html.TableKeyValueRecord("Capture-Snapshot-Film-Strip-Freq", _captureSnapshotFilmStripFreq);
			}

			// The stored numeric id is cast to the enum for display; an id with no matching member
			// prints as its number.
			AvailableTestType testTypeId = (AvailableTestType)_testTypeId;
			string s = testTypeId.ToString();
			if (HasTestFlag(AvailableTestFlag.IsContinuousTest))
			{
				// For a continuous test with ContinuousFrequencyMSec of 5000, the Test-Type cell
				// ends with "(5000ms)".
				s += $"({ContinuousFrequencyMSec}ms)";
			}

			html.TableKeyValueRecord("Test-Type", s);
			// The location and division ids are rendered as anchors through MonitorQuerySingleton,
			// so they link to the owning feeder job's monitor content.
			html.TableKeyValueRecord("Synthetic-Location-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId));
			html.TableKeyValueRecord("Synthetic-Location-Machine-IP", _syntheticLocationIpAddress);
			// When FeederDivisionJob.Instance is null, the reporting division job is used as the
			// monitor query instead.
			html.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance ?? (IMonitorQuery)Reporting.ReportFeederDivisionJob.Instance, _divisionId));
			// Parent type and id are shown together, and only when a parent type other than None
			// is set.
			if (DivisionParentObjectType.None != _divisionParentType)
			{
				html.TableKeyValueRecord("Division-Parent-Object-Type", _divisionParentType);
				html.TableKeyValueRecord("Division-Parent-Object-Id", _divisionParentId);
			}

			if (0L < _instantaneousId)
				html.TableKeyValueRecord("Instantaneous-ID", _instantaneousId);

			html.TableKeyValueRecord("URL", _url);

			// Post data and configuration text are HTML-encoded because they are free text placed
			// inside the table markup.
			if (!String.IsNullOrEmpty(_requestPostData))
			{
				html.TableKeyValueRecord("Request-Post-Data<br/>Format-Type", _requestPostDataFormatType);
				html.TableKeyValueRecord("Request-Post-Data", HttpUtility.HtmlEncode(_requestPostData));
			}

			if (!String.IsNullOrEmpty(_additionalConfigurationData))
			{
				html.TableKeyValueRecord("Additional<br/>Configuration-Data", HttpUtility.HtmlEncode(_additionalConfigurationData));
			}

			if (!String.IsNullOrEmpty(_pingOverride))
				html.TableKeyValueRecord("Ping-Override", _pingOverride);
			if (0 < _pingAttempts)
				html.TableKeyValueRecord("Ping-Attempts", _pingAttempts);
			if (0 < _pingBufferSize)
				html.TableKeyValueRecord("Ping-Buffer-Size", _pingBufferSize);

			if (HasMonitorType(AvailableMonitorType.Dns))
				html.TableKeyValueRecord("DNS-Query-Type", DnsQueryType);

			if (0 < _runMinutesFrequency)
				html.TableKeyValueRecord("Run-Minutes-Frequency", _runMinutesFrequency);
			if (0 < _waitForNoRequestOverride)
				html.TableKeyValueRecord("Wait-for-No-Request-Override", _waitForNoRequestOverride);

			// Max-Download-Bytes is written even when zero, unlike the optional override rows
			// around it.
			html.TableKeyValueRecord("Max-Download-Bytes", MaxDownloadBytes);

			if (0 < _maxStepRuntimeSecOverride)
				html.TableKeyValueRecord("Max-Step-Runtime-Sec-Override", _maxStepRuntimeSecOverride);
			// DateTime.MinValue (or TimeSpan.Zero for the offset) marks an unset time and is shown
			// as a non-breaking space, so the cell is never empty; the report window uses the Sql
			// format instead of fractional seconds.
			html.TableKeyValueRecord("Actual-Runtime (UTC)", _actualRuntime.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_actualRuntime, MivoRia.Common.Core.Utility.DateTimeUtility.Format.FullWithFracSec));
			html.TableKeyValueRecord("Actual-Runtime-Span-Offset", _actualRuntimeSpanOffset.Equals(TimeSpan.Zero) ? "&nbsp;" : TimeSpanUtility.GetString(_actualRuntimeSpanOffset));
			html.TableKeyValueRecord("Expected-Runtime (UTC)", _expectedRuntime.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_expectedRuntime, MivoRia.Common.Core.Utility.DateTimeUtility.Format.FullWithFracSec));
			html.TableKeyValueRecord("Report-Window-Time (UTC)", _reportWindowTime.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_reportWindowTime, MivoRia.Common.Core.Utility.DateTimeUtility.Format.Sql));
			html.TableKeyValueRecord("Creation-Time (UTC)", _creationTime.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_creationTime, MivoRia.Common.Core.Utility.DateTimeUtility.Format.FullWithFracSec));

			if (IsInstantaneousTest)
				html.TableKeyValueRecord("Instant-Test-Node-Identifier", _instantTestNodeIdentifier ?? "&nbsp;");

			html.TableKeyValueRecord("HTTP-Method-Type", (WinHttpMethod)_httpMethodTypeId);
			html.TableKeyValueRecord("Authentication-Method-Type", (AvailableAuthenticationMethodType)_authenticationMethodTypeId);
			// The viewport row appears when either dimension is positive, with "?" for the missing
			// side, e.g. width 1024 and height 0 give "1024 x ?".
			if (0 < _width || 0 < _height)
			{
				html.TableKeyValueRecord("View-Port", String.Format(CultureInfo.InvariantCulture,
					"{0} x {1}",
					(0 < _width ? _width.ToString(CultureInfo.InvariantCulture) : "?"),
					(0 < _height ? _height.ToString(CultureInfo.InvariantCulture) : "?")));
			}

			// The authentication fields are copied into the shared inheritable-settings container
			// so that its AppendMonitorContentAuthentication writes the authentication rows.
			var def = new FeederInheritableTestSettingsUtility.InheritableRequestSettingsContainer
			{
				AuthenticationMethodTypeId = _authenticationMethodTypeId,
				AuthenticationUserName = _authenticationUserName,
				AuthenticationPassword = _authenticationPassword,
				AuthenticationPasswordKey = _authenticationPasswordKey,
				HasEncryptedUserName = _hasEncryptedUserName,
			};

			def.AppendMonitorContentAuthentication(html);

			// A non-null but empty certificate array still produces both rows, filled with
			// placeholders; otherwise the full data is shown as hex with its detected content
			// type.
			if (null != CertificateData)
			{
				html.TableKeyValueRecord("Authentication-Certificate-Data", (0 < CertificateData.Length ? StringUtility.ConvertByteArrayToHexString(CertificateData) : "&nbsp;"));
				html.TableKeyValueRecord("Authentication-Certificate-Type", (0 < CertificateData.Length ? String.Format(CultureInfo.InvariantCulture, "{0}", CertificateUtility.GetEncodedCertificateContentType(CertificateData)) : "&nbsp;"));
			}

			// The format type, URL, attempt count, customized data and request headers of the
			// real-time API post are shown only when HasApiPostUrlRealTime is true.
			if (HasApiPostUrlRealTime)
			{
				html.TableKeyValueRecord("API-Post-URL-Real-Time-Format-Type", _apiPostUrlRealTimeFormatType);

				html.TableKeyValueRecord("API-Post-URL-Real-Time", _apiPostUrlRealTime);
				html.TableKeyValueRecord("API-Post-URL-Real-Time-Num-of-Attempts-Before-Alert", _apiPostUrlRealTimeNumOfAttemptsBeforeAlert);

				if (!String.IsNullOrEmpty(_customizedFormatData))
				{
					html.TableKeyValueRecord("Customized-API-Post-Data", HttpUtility.HtmlEncode(_customizedFormatData));

					html.TableKeyValueRecord("Customized-API-Post-Data-Format-Type", _customizedFormatType);
				}

				if (0 < CountApiRealTimeSummaryRequestHeaders)
				{
					html.TableKeyValueRecord($"API-Post-Request-Headers ({CountApiRealTimeSummaryRequestHeaders})", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listApiRealTimeSummaryRequestHeaders));
				}
			}
			// Each collection row shows its count in the key and delegates the nested table to
			// MonitorQuerySingleton with the caller's format.
			if (0 < CountAlertGroupItems)
			{
				html.TableKeyValueRecord($"Alert-Group-Items ({CountAlertGroupItems})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listAlertGroupItems));
			}
			if (0 < CountApiRealTimeSummaryAlertGroupItems)
			{
				html.TableKeyValueRecord($"API-Real-Time-Summary<br/>Alert-Group-Items ({CountApiRealTimeSummaryAlertGroupItems})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listApiRealTimeSummaryAlertGroupItems));
			}
			if (0 < CountRequestHeaders)
			{
				html.TableKeyValueRecord($"Request-Headers ({CountRequestHeaders})", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listRequestHeaders));
			}
			if (0 < CountCustomTestDataElements)
			{
				html.TableKeyValueRecord($"Custom-Data-Elements ({CountCustomTestDataElements})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listCustomTestDataElements));
			}

			if (AvailablePlusUserAgentType.None != _emulatedPlusUserAgentType)
			{
				html.TableKeyValueRecord("Emulated-Plus-User-Agent-Type", _emulatedPlusUserAgentType);
				html.TableKeyValueRecord("Emulated-Plus-User-Agent-String", _emulatedPlusUserAgentString);
			}

			// countCollection is a byte reused for each following collection because the Count
			// properties used here return byte.
			byte countCollection = CountDivisionInsightIndicators;
			if (0 < countCollection)
			{
				// Opens an outer row whose second cell holds an inner table with Token/ID headers;
				// TableEnd, TdEnd and TrEnd below close these in reverse order, and the rows from
				// the loop land inside the inner table.
				html.Tr().Td(String.Format(CultureInfo.InvariantCulture, "Division-Insight-Indicators: &nbsp;{0}", countCollection)).Td().Table().Tr().Th("Token").Th("ID").TrEnd();

				// The header count comes from the Count property, but the rows come from iterating
				// the dictionary itself.
				foreach (var entry in _dictionaryDivisionInsightIndicators)
				{
					html.TableKeyValueRecord(entry.Key, entry.Value);
				}
				html.TableEnd().TdEnd().TrEnd();
			}
			countCollection = CountDivisionInsightTracepoints;
			if (0 < countCollection)
			{
				html.Tr().Td(String.Format(CultureInfo.InvariantCulture, "Division-Insight-Tracepoints: &nbsp;{0}", countCollection)).Td().Table().Tr().Th("Token").Th("ID").TrEnd();

				foreach (var entry in _dictionaryDivisionInsightTracepoints)
				{
					html.TableKeyValueRecord(entry.Key, entry.Value);
				}
				html.TableEnd().TdEnd().TrEnd();
			}

			if (null != _miniHarLog)
			{
				html.TableKeyValueRecord("Mini-Har-Log", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _miniHarLog));
			}

			if (null != CertificateData)
				html.TableKeyValueRecord("Certificate-Data (bytes)", CertificateData.Length);
			html.TableKeyValueRecord("Is-Using-Cloud-Storage-Override?", _isUsingCloudStorageOverride);

			countCollection = CountFileReferences;
			if (0 < countCollection)
			{
				html.Tr().Td($"File-References ({countCollection})").Td().Table().Tr().Th("Reference-Name").Th("File-Name").Th("File-Data-Length").TrEnd();

				foreach (var entry in _dictionaryFileReferences)
				{
					FeederFileReference reference = entry.Value;
					// Each file reference row shows its reference name, file name and the byte
					// length of its file data.
					html.Tr().Td(reference.ReferenceName).Td(reference.FileName).Td(reference.FileData.Length).TrEnd();
				}
				html.TableEnd().TdEnd().TrEnd();
			}
			countCollection = CountFileReferenceData;
			if (0 < countCollection)
			{
				html.Tr().Td($"File-References-Data ({countCollection})").Td().Table().Tr().Th("File-ID").TrEnd();

				// Only the ids of the stored file-reference data are listed, not their contents.
				foreach (FileReferenceData fileRef in _dictionaryFileData.Values)
				{
					html.Tr().Td(fileRef.Id).TrEnd();
				}
				html.TableEnd().TdEnd().TrEnd();
			}

			if (DoSelfVersusThirdPartyZones)
			{
				// A null self-zone pattern is shown as a non-breaking space, so the three zone
				// rows always appear together.
				html.TableKeyValueRecord("Self-Zone-Pattern", _selfZonePattern ?? "&nbsp;");
				html.TableKeyValueRecord("Self-Zone-Regex-Flags", _selfZoneRegexFlags.ToString());
				html.TableKeyValueRecord("Is-Self-Zone-Pattern-In-Regex-Format", _isSelfZonePatternInRegexFormat.ToString());
			}
			countCollection = CountAuthenticationUsernamePasswords;
			if (0 < countCollection)
			{
				html.TableKeyValueRecord($"Authentication-Username-Passwords ({countCollection})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _dictionaryAuthenticationUsernamePasswords.Values));
			}
			countCollection = CountAuthenticationTokens;
			if (0 < countCollection)
			{
				html.TableKeyValueRecord($"Authentication-Tokens ({countCollection})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _dictionaryAuthenticationTokens.Values));
			}

			if (null != _bandwidthThrottleSettings)
			{
				html.TableKeyValueRecord("Bandwidth-Throttle-Settings", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _bandwidthThrottleSettings));
			}

			if (!String.IsNullOrEmpty(_subscribeTopic))
				html.TableKeyValueRecord("Subscribe-Topic", HttpUtility.HtmlEncode(_subscribeTopic));
			if (!String.IsNullOrEmpty(_publishTopic))
				html.TableKeyValueRecord("Publish-Topic", HttpUtility.HtmlEncode(_publishTopic));
			if (!String.IsNullOrEmpty(_publishMessage))
				html.TableKeyValueRecord("Publish-Message", HttpUtility.HtmlEncode(_publishMessage).Replace("\n", "<br/>\n"));

			if (_monitorVersionType.HasValue)
				html.TableKeyValueRecord("Monitor-Version-Type", _monitorVersionType);

			if (IsTransactionalTest)
				html.TableKeyValueRecord("Api-Transaction-Script-Type", _apiTransactionScriptType);

			if (!String.IsNullOrEmpty(_monitorVersion))
				html.TableKeyValueRecord("Monitor-Version", _monitorVersion);
			if (_monitorVersionId.HasValue)
				html.TableKeyValueRecord("Monitor-Version-Id", _monitorVersionId);
			if (null != _certificateThumbprint)
				html.TableKeyValueRecord("Certificate-Thumbprint", StringUtility.ConvertByteArrayToHexString(_certificateThumbprint));
			if (null != _publicKeyThumbprint)
				html.TableKeyValueRecord("Public-Key-Thumbprint", StringUtility.ConvertByteArrayToHexString(_publicKeyThumbprint));

			// The DSCP value is shown only when it differs from the 0xFF default, and the other
			// trace-route values only when set or positive.
			if (DoTraceRouteAny)
			{
				const byte SsDscpValueDefault = 0xFF;
				if (_dscpValue != SsDscpValueDefault)
					html.TableKeyValueRecord("DSCP-Value", _dscpValue);
				if (_ecnValue != null)
					html.TableKeyValueRecord("ECN-Value", _ecnValue);
				if (_lastHopProbeCount > 0)
					html.TableKeyValueRecord("Last-Hop-Probe-Count", _lastHopProbeCount);
				if (_pingsPerHop > 0)
					html.TableKeyValueRecord("Pings-Per-Hop", _pingsPerHop);
				if (_thresholdForContinuousFailingHops > 0)
					html.TableKeyValueRecord("Threshold-For-Continuous-Failing-Hops", _thresholdForContinuousFailingHops);
			}

			if (DnsQueryAttempts.HasValue)
				html.TableKeyValueRecord("DNS-Query-Attempts", DnsQueryAttempts.Value);
			if (DnsQueryTimeout.HasValue)
				html.TableKeyValueRecord("DNS-Query-Timeout", DnsQueryTimeout.Value);


			// A zero HttpSettingsId means no settings and is omitted; any other value is displayed
			// through the AvailableHttpTestSettings enum.
			if (0 != HttpSettingsId)
				html.TableKeyValueRecord("Http-Settings", (AvailableHttpTestSettings)HttpSettingsId);

			if (IsNodeToNodeTest)
			{
				// A null node-to-node list gives a count of 0 in the key, but the row is still
				// written for node-to-node tests.
				html.TableKeyValueRecord($"List-Node-To-Node-Info ({_listNodeToNodeInfo?.Count ?? 0})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listNodeToNodeInfo));
			}

			if (0 < CountListProxyConfig)
			{
				html.TableKeyValueRecord($"List-Proxy-Config ({CountListProxyConfig})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listProxyConfig));
			}
			return html.ToString();
		}

		/// <summary>
		/// Call when test data is required to be decrypted.
		/// </summary>
		/// <returns>Null if certificate data is unavailable and has no decoded data.</returns>
		public X509Certificate2Collection DecryptCertificateData()
		{
			// Stays null when there is no certificate data, when the loaded store is null, or when
			// loading throws.
			X509Certificate2Collection result = null;
			if (HasCertificateData)
			{
				byte[] rawCertificateData = null;
				System.Security.SecureString password = null;
				// Splits the stored blob into raw PFX bytes and its password; this call sits
				// outside the try, so its exceptions reach the caller.
				CertificateUtility.DecodeCertificate(CertificateData, out rawCertificateData, out password);

				X509Store tempStore = null;
				try
				{
					// The decoded bytes are loaded as a temporary store, and its Certificates
					// collection is the result.
					tempStore = CertificateUtility.LoadPfxContainerAsStore(rawCertificateData, password);
					result = tempStore?.Certificates;
				}
				catch (Exception ex)
				{
					// Silent fail, but record the failure.
					var log = MivoRia.Common.Core.Log.LoggerSingleton.Log;
					// The logger may be absent, and then the failure goes unrecorded; the message
					// uses the "inst_" prefix and the instantaneous id for instant tests, e.g.
					// "inst_id=42 (manual)".
					if (null != log)
					{
						log.Error("{0}.DecryptCertificateData - {1}id={2}{3}, unable to load decoded certificate data", GetType().Name, IsInstantaneousTest ? "inst_" : string.Empty, IsInstantaneousTest ? _instantaneousId : _testId, IsManualTest ? " (manual)" : string.Empty);
						log.Exception(ex);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Call when test data file containing certificate is required to be decrypted and saved.
		/// </summary>
		/// <returns>String.Empty when decrypt fails.</returns>
		public string DecryptCertificateDataAndSaveAsFile()
		{
			string clientPemCertFile = string.Empty;
			// Without certificate data the empty string is returned, and no file is written.
			if (!HasCertificateData)
			{
				return clientPemCertFile;
			}
			// An earlier PEM file that still exists is reused, so no new file is written.
			if (!String.IsNullOrEmpty(_clientPemCertFilename) && System.IO.File.Exists(_clientPemCertFilename))
			{
				return _clientPemCertFilename;
			}

			// Each new file gets a GUID in its name, e.g. "cert_17_<guid>.pem", so repeated calls
			// for the same test id never collide.
			clientPemCertFile = FileUtility.ConcatenateDirectoryAndFile(ClientPemCertDir, $"cert_{TestId}_{Guid.NewGuid()}.pem");
			// Decoding runs outside the try, so only the PFX-to-PEM conversion failure is caught
			// and turned into an empty result.
			CertificateUtility.DecodeCertificate(CertificateData, out byte[] rawCertificateData, out System.Security.SecureString password);
			try
			{
				CertificateUtility.ConvertPfxToPem(rawCertificateData, password, clientPemCertFile);
			}
			catch (Exception ex)
			{
				// Clearing the path on failure is what makes the caller see string.Empty instead
				// of a path to a partial or missing file.
				clientPemCertFile = string.Empty;
				MivoRia.Common.Core.Log.LoggerSingleton.Log?.From().Error(ex, "id=" + TestKey + (IsManualTest ? " (manual)" : string.Empty) + ", unable to load decoded certificate data");
			}

			return clientPemCertFile;
		}

		/// <summary>
		/// Decrypts common source(s) of stored embedded data within the test object.
		/// </summary>
		/// <returns>null not valid.</returns>
		public string DecryptPassword()
		{
			// Both the stored password and its override go to DecryptBytes, which decides which
			// one to decrypt.
			return DecryptBytes(_authenticationPassword, _authenticationPasswordOverride);
		}

		public byte[] EncryptUserName()
		{
			// A null user name yields null instead of an encrypted empty value.
			if (null == AuthenticationUserName)
				return null;

			// Encrypts with the existing AuthenticationPasswordKey, the same key field passed to
			// the authentication display above.
			return EncryptSymmetricRinjdael.EncryptWithExistingKey(AuthenticationUserName, AuthenticationPasswordKey, true);
		}

		/// <summary>
		/// Produces a human-readable string of one or more headers used in request.
		/// </summary>
		public string GetRequestHeadersString(AvailableRequestHeaderType requestHeaderType, bool allowMultiple)
		{
			// Defaults coalesceUsingSemicolon to false, so additional values are joined with
			// commas.
			return GetRequestHeadersString(requestHeaderType, allowMultiple, false);
		}

		/// <summary>
		/// Produces a human-readable string of one or more headers used in request.
		/// </summary>
		/// <param name="coalesceUsingSemicolon">Overrides "human-readable" to combine raw header type results with semicolon.</param>
		public string GetRequestHeadersString(AvailableRequestHeaderType requestHeaderType, bool allowMultiple, bool coalesceUsingSemicolon)
		{
			// sb is created only at the first match, so the method returns null, not an empty
			// string, when no header has the requested type.
			StringBuilder sb = null;
			byte count = CountRequestHeaders;
			if (0 < count)
			{
				FeederAssociatedRequestHeaderFlyweight header;
				// The byte index matches the byte count, and the list is read by position only up
				// to CountRequestHeaders.
				for (byte i = 0; i < count; i++)
				{
					header = _listRequestHeaders[i];
					if (header.RequestHeaderTypeId == (byte)requestHeaderType)
					{
						if (null == sb)
						{
							sb = new StringBuilder();
							// The first match contributes its full header string; later matches
							// add only a separator and their raw RequestValue.
							sb.Append(header.GetHeaderString());
							if (!allowMultiple)
							{
								// Without allowMultiple, the loop stops at the first matching
								// header.
								break;
							}
						}
						else
						{
							// With a first header followed by values "b" and "c", the result is
							// the first header string then ", b, c", or "; b; c" when coalescing
							// with semicolons.
							sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", (coalesceUsingSemicolon ? ";" : ","), header.RequestValue);
						}
					}
				}
			}
			return null != sb ? sb.ToString() : null;
		}

		public string GetInsightRequestHeader()
		{
			// No custom data elements means no insight header, and the method returns null.
			byte count = CountCustomTestDataElements;
			if (count == 0)
				return null;

			string result = null;
			var requestFlags = MivoRia.Common.Server.Insight.InsightRequestFlags.None;
			FeederCustomTestDataElementFlyweight customTestDataElement;
			for (byte i = 0; i < count; i++)
			{
				customTestDataElement = _listCustomTestDataElements[i];
				// Elements whose insight data type is Unknown add no flag.
				if (customTestDataElement.InsightModuleDataType == AvailableInsightModuleDataType.Unknown)
					continue;

				// Each data type sets bit (value − 1): value 1 gives flag 1, value 3 gives flag 4;
				// repeated types set the same bit once.
				requestFlags |= (MivoRia.Common.Server.Insight.InsightRequestFlags)(1 << (byte)((byte)customTestDataElement.InsightModuleDataType - 1));
			}

			// If every element was Unknown, the flags stay None and null is returned; otherwise
			// the combined flags are passed to CreateRequestHeaderString.
			if (requestFlags != MivoRia.Common.Server.Insight.InsightRequestFlags.None)
				result = MivoRia.Common.Server.Insight.InsightRequestData.CreateRequestHeaderString(requestFlags, false);
			return result;
		}
	}
}

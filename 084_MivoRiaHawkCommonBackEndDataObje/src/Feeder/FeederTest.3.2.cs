/*
 * Builds an HTML diagnostic view of a feeder test's configuration by appending key/value table
 * rows to one HtmlWriter, after the rows produced by the base class. A light object adds only its
 * test type, advanced-setting choice and test bit flags. A full object adds its own fields, then
 * resolves inherited schedule, advanced, request and custom-test-data settings through
 * FeederInheritableTestSettingsUtility and shows each as a nested table inside a value cell.
 * Referenced ids are shown as anchors obtained from the job singleton for their type, and
 * ConvertTestFlagValue is passed in as the formatter when test bit flags are printed.
 */
#pragma warning disable 1591
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using global::MivoRia.Common.Core.Har;
    using global::MivoRia.Common.Core.Monitor;
    using global::MivoRia.Common.Core.Utility;
    using global::MivoRia.Common.Core.Web;
    using global::MivoRia.Common.Interfaces.Core;
    using global::MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using global::MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Web;

    /// <summary>
    /// Feeder test object.  Contains all configuration items for any test type.
    /// </summary>
    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest
    {
        #region Public Methods

        /// <summary>
        /// Generates full content (HTML) for the test monitor.
        /// </summary>
        /// <param name="format">Format of the serialization.</param>
        /// <returns>Complete HTML record monitor content.</returns>
        [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SA1121:UseBuiltInTypeAlias", Justification = "UInt is appropriate here")]
        [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "UTC is acceptable here")]
        public override string GetMonitorContent(MonitorFormat format)
        {
            // Every row is appended to this writer and its ToString is the return value, so each
            // Tr/Td opened below must be closed with TrEnd/TdEnd before the method returns.
            var monitorData = new HtmlWriter();

            // The query singletons are fetched once here because several of them are used
            // repeatedly inside the list loops and the nested settings sections further down.
            var scheduleQuery = FeederScheduleJob.Instance;
            var syntheticLocationGroupQuery = FeederSyntheticLocationGroupJob.Instance;
            var syntheticLocationQuery = FeederSyntheticLocationJob.Instance;
            var customTestDataElementQuery = FeederCustomTestDataElementJob.Instance;

            // Base content goes first so the rows for this class follow the inherited rows in the
            // same table.
            monitorData.Append(base.GetMonitorContent(format));

            // The stored integer id is cast to the enum so the row is written from the enum value
            // rather than the raw number.
            monitorData.TableKeyValueRecord("Test-Type", (AvailableTestType)_testTypeId);
            monitorData.TableKeyValueRecord("Utilize-Advanced-Setting", UtilizeAdvancedSettingTypeId);

            // The light form only holds bit flags, so every other row, including all
            // inherited-settings sections, is built only in the else branch.
            if (IsLight)
            {
                monitorData.TableKeyValueRecord("Test-Bit-Flags", TestBitFlags);
            }
            else
            {
                monitorData.TableKeyValueRecord("Version (full)", _versionFull);
                monitorData.TableKeyValueRecord("Test-Version", _testVersion);

                // The continuous frequency row appears only when the test-level flag for the
                // original monitor is set.
                if (HasTestLevelFlag(AvailableTestLevelFlag.Test_Original_Monitor))
                {
                    monitorData.TableKeyValueRecord("Continuous-Frequency (msec)", ContinuousFrequencyMSec);
                }

                monitorData.TableKeyValueRecord("Display-Test-Type", _displayTestType);
                monitorData.TableKeyValueRecord("Start-Time (UTC)", DateTimeUtility.GetString(_startTime, DateTimeUtility.Format.Complete24Hour));
                // DateTime.MinValue means no end time is set, and the cell then gets a
                // non-breaking space instead of a formatted date.
                monitorData.TableKeyValueRecord("End-Time (UTC)", (_endTime != DateTime.MinValue ? DateTimeUtility.GetString(_endTime, DateTimeUtility.Format.Complete24Hour) : "&nbsp;"));
                // The URL is HTML-encoded before insertion, and a null URL becomes a non-breaking
                // space.
                monitorData.TableKeyValueRecord("URL", _url != null ? HttpUtility.HtmlEncode(_url) : "&nbsp;");

                if (!string.IsNullOrEmpty(_realUserUrl))
                {
                    monitorData.TableKeyValueRecord("Real-User-URL", _realUserUrl);
                }

                if (IsMonitorTypeTargeted(AvailableMonitorType.TransactionScripting))
                {
                    monitorData.TableKeyValueRecord("Api-Transaction-Script-Type", _apiTransactionScriptType);
                }

                // This row is built by hand because its value joins each HTML-encoded bulk URL
                // with a line-break tag, one URL per line.
                if (0 != CountBulkUrls)
                {
                    monitorData.Tr().Td($"Bulk-URLs ({_listBulkUrls.Count})").Td(string.Join(HtmlUtility.Br(), _listBulkUrls.ConvertAll(u => HttpUtility.HtmlEncode(u)))).TrEnd();
                }

                monitorData.TableKeyValueRecord("Http-Method", (WinHttpMethod)_httpMethodTypeId);
                monitorData.TableKeyValueRecord("Http-Settings", (AvailableHttpTestSettings)HttpSettingsId);

                if (!string.IsNullOrEmpty(_requestPostData))
                {
                    monitorData.TableKeyValueRecord("Request-Post-Data-Format-Type", _requestPostDataFormatType);
                    // Encoding happens before the newline replacement so the inserted break tags
                    // are not escaped, and each newline is kept after its tag.
                    monitorData.TableKeyValueRecord("Request-Post-Data", HttpUtility.HtmlEncode(_requestPostData).Replace("\n", $"<br/>\n"));
                }

                // The synthetic check is computed once and reused both in the condition and for
                // the label prefix. For a synthetic FTP test the first label becomes
                // "SFTP-Test-Bit-Flags"; for a plain FTP test it stays "FTP-Test-Bit-Flags".
                var isMonitorTypeSynthetic = IsMonitorTypeTargeted(AvailableMonitorType.FtpSyntheticGetRequest);

                if (IsMonitorTypeTargeted(AvailableMonitorType.FtpGetRequest) || isMonitorTypeSynthetic)
                {
                    var prefixSynthetics = isMonitorTypeSynthetic ? "S" : string.Empty;

                    var testBitFlagsText = string.Format(CultureInfo.InvariantCulture, "{0}FTP-Test-Bit-Flags", prefixSynthetics);
                    monitorData.TableKeyValueRecord(testBitFlagsText, EnumerationUtility.GetBitFlagsString<AvailableFtpTestFlag>(_ftpTestBitFlags));

                    if (HasFtpTestFlag(AvailableFtpTestFlag.UploadSpecifiedFile))
                    {
                        var testUploadText = string.Format(CultureInfo.InvariantCulture, "{0}FTP-Test-Upload-File-Size", prefixSynthetics);
                        // The "n0" format with the invariant culture groups thousands and drops
                        // decimals, so an upload size of 1048576 is shown as "1,048,576".
                        monitorData.TableKeyValueRecord(testUploadText, string.Format(CultureInfo.InvariantCulture, "{0:n0}", _ftpTestUploadFileSize));
                    }
                }

                // The five trace-route rows appear only when at least one of the synthetic
                // trace-route monitor-type bits is targeted.
                if (AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute))
                {
                    monitorData.TableKeyValueRecord("DSCP-Value", _dscpValue);
                    monitorData.TableKeyValueRecord("ECN-Value", _ecnValue);
                    monitorData.TableKeyValueRecord("Last-Hop-Probe-Count", _lastHopProbeCount);
                    monitorData.TableKeyValueRecord("Pings-Per-Hop", _pingsPerHop);
                    monitorData.TableKeyValueRecord("Threshold-For-Continuous-Failing-Hops", _thresholdForContinuousFailingHops);
                }

                // The ping override needs both a value and the Ping monitor type. The attempt and
                // buffer-size rows that follow are written whenever their values are set, whatever
                // the monitor type.
                if (_pingOverride != null && IsMonitorTypeTargeted(AvailableMonitorType.Ping))
                {
                    monitorData.TableKeyValueRecord("Ping-Override", _pingOverride);
                }

                if (_pingAttempts != null)
                {
                    monitorData.TableKeyValueRecord("Ping-Attempts", _pingAttempts.Value);
                }

                if (_pingBufferSize != null)
                {
                    monitorData.TableKeyValueRecord("Ping-Buffer-Size", _pingBufferSize.Value);
                }

                // The DNS query type is tied to the Dns monitor type. Attempts and timeout are
                // printed whenever they hold a value.
                if (IsMonitorTypeTargeted(AvailableMonitorType.Dns))
                {
                    monitorData.TableKeyValueRecord("DNS-Query-Type", DnsQueryType);
                }

                if (DnsQueryAttempts != null)
                {
                    monitorData.TableKeyValueRecord("DNS-Query-Attempts", DnsQueryAttempts.Value);
                }

                if (DnsQueryTimeout != null)
                {
                    monitorData.TableKeyValueRecord("DNS-Query-Timeout", DnsQueryTimeout.Value);
                }

                if (_applicationVersionType != null)
                {
                    monitorData.TableKeyValueRecord("Application-Version-Type", _applicationVersionType);
                }

                // Each nullable reference id is shown as an anchor produced by the job singleton
                // that owns that object type.
                if (_applicationVersionId != null)
                {
                    monitorData.TableKeyValueRecord("Application-Version-Id", FeederApplicationVersionJob.Instance.GetMonitorAnchor(_applicationVersionId.Value));
                }

                if (_fileReferenceId != null)
                {
                    monitorData.TableKeyValueRecord("File-Reference-Id", FeederFileReferenceJob.Instance.GetMonitorAnchor(_fileReferenceId.Value));
                }

                // Only a positive endpoint id counts as set; zero or a negative value writes no
                // row.
                if (0 < DataWebhookPushApiEndpointId)
                {
                    monitorData.TableKeyValueRecord("Data-Webhook-Push-Api-Endpoint-ID", FeederPushApiEndpointJob.Instance.GetMonitorAnchor(DataWebhookPushApiEndpointId));
                }

                // These three variables are shared by every list section below. Each section
                // reassigns count and resets index before its loop.
                var count = CountSyntheticLocationGroupIds;
                var index = 0;
                var id = 0;

                if (0 < count)
                {
                    // The row and its value cell are opened here. Each anchor is appended with a
                    // line break before every entry except the first, and the cell and row are
                    // closed after the loop.
                    monitorData.Tr().Td($"Synthetic-Location-Group-Ids ({count})").Td();
                    for (index = 0; index < count; index++)
                    {
                        id = _listSyntheticLocationGroupIds[index];
                        if (0 < index)
                        {
                            monitorData.Br();
                        }

                        monitorData.Append(syntheticLocationGroupQuery.GetMonitorAnchor(id));
                    }

                    monitorData.TdEnd().TrEnd();
                }

                // Location ids are the keys of a dictionary, so they are listed in the
                // dictionary's enumeration order. The post-increment in the test puts a break
                // before every key except the first.
                count = CountSyntheticLocationIds;
                if (0 < count)
                {
                    monitorData.Tr().Td($"Synthetic-Location-Ids ({count})").Td();
                    index = 0;
                    foreach (var keyValue in _dictionarySyntheticLocationIds)
                    {
                        id = keyValue.Key;
                        if (0 < index++)
                        {
                            monitorData.Br();
                        }

                        monitorData.Append(syntheticLocationQuery.GetMonitorAnchor(id));
                    }

                    monitorData.TdEnd().TrEnd();
                }

                // The row is written only when the reported count is positive. The loop then
                // indexes the population list directly.
                count = _listTargetedPopulationIds.SafeCount();
                if (0 < count)
                {
                    monitorData.Tr().Td($"Targeted-Population-Ids ({count})").Td();
                    for (index = 0; index < count; index++)
                    {
                        if (0 < index)
                        {
                            monitorData.Br();
                        }

                        monitorData.Append(FeederSyntheticPopulationJob.Instance.GetMonitorAnchor(_listTargetedPopulationIds[index]));
                    }

                    monitorData.TdEnd().TrEnd();
                }

                // This block lists the test's own custom test data element ids. The inherited list
                // is shown separately in the custom-test-data section at the end.
                count = CountCustomTestDataElementIds;
                if (0 < count)
                {
                    monitorData.Tr().Td($"Custom-Test-Data-Element-Ids ({count})").Td();
                    for (index = 0; index < count; index++)
                    {
                        id = _listCustomTestDataElementIds[index];
                        if (0 < index)
                        {
                            monitorData.Br();
                        }

                        monitorData.Append(customTestDataElementQuery.GetMonitorAnchor(id));
                    }

                    monitorData.TdEnd().TrEnd();
                }

                // A user agent type of zero is treated as unset and writes no row.
                if (0 != _emulatedPlusUserAgentType)
                {
                    monitorData.TableKeyValueRecord("Emulated-Plus-User-Agent-Type", (AvailableUserAgentType)_emulatedPlusUserAgentType);
                }

                // The gzipped byte length is always shown when the data is present. The decoded
                // HAR content is added only when MiniHarObject yields a non-null object.
                if (_miniHarGzip != null)
                {
                    monitorData.TableKeyValueRecord("Mini-HAR (gzipped bytes)", _miniHarGzip.Length);

                    var streamer = MiniHarObject;
                    if (streamer is not null)
                    {
                        monitorData.TableKeyValueRecord("Mini-HAR", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, streamer));
                    }
                }

                if (_certificateThumbprint != null)
                {
                    // Thumbprint bytes are shown as a hexadecimal string.
                    monitorData.TableKeyValueRecord("Certificate-Thumbprint", StringUtility.ConvertByteArrayToHexString(_certificateThumbprint));
                }

                if (_apiPostUrlRealTime != null)
                {
                    monitorData.TableKeyValueRecord("API-Post-URL-Real-Time", _apiPostUrlRealTime);
                    monitorData.TableKeyValueRecord("API-Post-URL-Real-Time-Format-Type", _apiPostUrlRealTimeFormatType);

                    // The template anchor is added only for the SharePoint post format and only
                    // when a template id exists.
                    if (_apiPostUrlRealTimeFormatType == AvailableApiPostFormatType.SharePoint && _apiPushTemplateRealTimeId.HasValue)
                    {
                        monitorData.TableKeyValueRecord("Customized-API-Post-Alerts-ID", FeederApiPushTemplateJob.Instance.GetMonitorAnchor(_apiPushTemplateRealTimeId.Value));
                    }

                    monitorData.TableKeyValueRecord("API-Post-URL-Real-Time-Num-Of-Attempts-Before-Alert", _apiPostUrlRealTimeNumOfAttemptsBeforeAlert);
                }

                if (!string.IsNullOrEmpty(_subscribeTopic))
                {
                    monitorData.TableKeyValueRecord("Subscribe-Topic", HttpUtility.HtmlEncode(_subscribeTopic));
                }

                if (_publicKeyThumbprint != null)
                {
                    monitorData.TableKeyValueRecord("Public-Key-Thumbprint", StringUtility.ConvertByteArrayToHexString(_publicKeyThumbprint));
                }

                if (!string.IsNullOrEmpty(_publishTopic))
                {
                    monitorData.TableKeyValueRecord("Publish-Topic", HttpUtility.HtmlEncode(_publishTopic));
                }

                if (!string.IsNullOrEmpty(_publishMessage))
                {
                    // The message is encoded first and then gets break tags at each newline, the
                    // same as the request post data above.
                    monitorData.TableKeyValueRecord("Publish-Message", HttpUtility.HtmlEncode(_publishMessage).Replace("\n", $"<br/>\n"));
                }

                monitorData.TableKeyValueRecord("Utilize-Schedule-Setting", (AvailableUtilizeSettingType)_utilizeScheduleSettingTypeId);
                monitorData.Tr().Td("Schedule-Settings").Td();
                // rootId and rootType are passed by ref to each resolver so it can report where
                // the resolved settings came from, and WriteInheritanceMonitorInfo prints that
                // origin. The same two variables are reused by all four sections, so each resolve
                // call must come directly before its WriteInheritanceMonitorInfo call.
                long rootId = 0L;
                var rootType = AvailableObjectType.Unknown;
                var inheritedScheduleSettings = FeederInheritableTestSettingsUtility.ResolveScheduleSettings(this, ref rootId, ref rootType);
                WriteInheritanceMonitorInfo(monitorData, rootId, rootType);

                // When no schedule settings resolve, the cell holds only the inheritance info, and
                // the row is still closed after this block.
                if (inheritedScheduleSettings != null)
                {
                    monitorData.Table().TableKeyValueHeader();
                    monitorData.TableKeyValueRecord("Test-Schedule-ID", scheduleQuery.GetMonitorAnchor(inheritedScheduleSettings.TestScheduleId));
                    monitorData.TableKeyValueRecord("Maintenance-Schedule-ID", scheduleQuery.GetMonitorAnchor(inheritedScheduleSettings.MaintenanceScheduleId));
                    var runSettings = inheritedScheduleSettings.RunSettings;
                    // An amount of 3 renders as "3 (" followed by the round-robin type and ")".
                    var text = $"{runSettings.RoundRobinAmount} ({runSettings.RoundRobinType})";
                    monitorData.TableKeyValueRecord("Round-Robin", text);
                    text = EnumerationUtility.GetBitFlagsString<AvailableCrossLevelTestFlag>(runSettings.CrossLevelTestBitFlags);
                    monitorData.TableKeyValueRecord("Cross-Level-Test-Bit-Flags", text);
                    // The minute list is followed by the raw mask in lowercase hex, so a mask of 5
                    // ends with "[0x5]".
                    text = $"{FeederTestFlyweight.GetRunMinutes(runSettings.RunMinuteBitFlags)} [0x{runSettings.RunMinuteBitFlags:x}]";
                    monitorData.TableKeyValueRecord("Run-Minutes", text);
                    text = ((AvailableSyntheticNetworkType)runSettings.SyntheticNetworkTypeId).ToString();
                    monitorData.TableKeyValueRecord("Synthetic-Network-Type", text);
                    monitorData.TableEnd();
                }

                monitorData.TdEnd().TrEnd();
                monitorData.Tr().Td("Advanced-Settings").Td();
                var inheritedAdvancedSettings = FeederInheritableTestSettingsUtility.ResolveAssociatedAdvancedSettings(this, ref rootId, ref rootType);
                WriteInheritanceMonitorInfo(monitorData, rootId, rootType);

                if (inheritedAdvancedSettings != null)
                {
                    monitorData.Table().TableKeyValueHeader();

                    // Additional monitor types are left out when the advanced settings were
                    // resolved from the client level.
                    if (rootType != AvailableObjectType.Client)
                    {
                        var bitFlagsMonitorTypesString = SyntheticUtility.GetMonitorTypeBitFlagsString(inheritedAdvancedSettings.MonitorTypeBitFlags);
                        monitorData.TableKeyValueRecord("Additional-Monitor-Type-Bit-Flags", bitFlagsMonitorTypesString);
                    }

                    // These are the resolved test flags after adjustment for the owning client and
                    // the product's features. They are compared with the unadjusted flags below.
                    var adjustedTestBitFlags = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest
                                   .AdjustTestBitFlagsViaClientAndProductFeatures(this.GetFeederClient(), ProductId, inheritedAdvancedSettings.TestBitFlags);

                    // The printed list comes from the unadjusted flags, with each name produced
                    // through ConvertTestFlagValue.
                    var bitFlagsString = EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(inheritedAdvancedSettings.TestBitFlags, false, false, ", ", ConvertTestFlagValue);

                    // The note is added when any resolved flag is cleared by the adjustment. For
                    // flags 0b0110 and adjusted flags 0b0100, the AND gives 0b0100, which differs
                    // from 0b0110, so the note is appended.
                    var detailsWhenConvert = inheritedAdvancedSettings.TestBitFlags == (inheritedAdvancedSettings.TestBitFlags & adjustedTestBitFlags) 
                                                ? string.Empty 
                                                : "<br/><br/>* disabled during test run";

                    monitorData.TableKeyValueRecord("Test-Bit-Flags", bitFlagsString + detailsWhenConvert);
                    monitorData.TableKeyValueRecord("Additional-Configuration-Data", inheritedAdvancedSettings.AdditionalConfigurationData);

                    // An unset throttle id is passed as null, so the row is still written with no
                    // text rather than left out.
                    var textBandwidthThrottleSettingsId = inheritedAdvancedSettings.BandwidthThrottleSettingsId.HasValue ? inheritedAdvancedSettings.BandwidthThrottleSettingsId.ToString() : null;
                    monitorData.TableKeyValueRecord("Inherited-Bandwidth-Throttle-Settings-ID", textBandwidthThrottleSettingsId);

                    monitorData.TableKeyValueRecord("Capture-Snapshot-Film-Strip-Freq", inheritedAdvancedSettings.CaptureSnapshotFilmStripFreq.ToString());
                    monitorData.TableKeyValueRecord("Height", inheritedAdvancedSettings.Height.ToString());
                    monitorData.TableKeyValueRecord("Width", inheritedAdvancedSettings.Width.ToString());
                    monitorData.TableKeyValueRecord("Wait-For-No-Request-Override", inheritedAdvancedSettings.WaitForNoRequestOverride.ToString());
                    monitorData.TableKeyValueRecord("Max-Step-Runtime-Sec-Override", inheritedAdvancedSettings.MaxStepRuntimeSecOverride.ToString());
                    monitorData.TableKeyValueRecord("Self-Zone-Pattern", inheritedAdvancedSettings.SelfZonePattern);
                    monitorData.TableKeyValueRecord("Is-Self-Zone-Pattern-In-Regex-Format", inheritedAdvancedSettings.IsSelfZonePatternInRegexFormat.ToString());

                    // Regex flags are shown as a flag-name string only when a value is present;
                    // otherwise null is passed, as with the throttle id.
                    var textSelfZoneRegexFlags = inheritedAdvancedSettings.SelfZoneRegexFlags.HasValue ? EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(inheritedAdvancedSettings.SelfZoneRegexFlags.Value, false) : null;
                    monitorData.TableKeyValueRecord("Self-Zone-Regex-Flags", textSelfZoneRegexFlags);

                    if (inheritedAdvancedSettings.PlaybackTime is not null)
                    {
                        monitorData.TableKeyValueRecord("Playback-Time", inheritedAdvancedSettings.PlaybackTime.Value);
                    }

                    monitorData.TableEnd();
                }

                monitorData.TdEnd().TrEnd();
                monitorData.TableKeyValueRecord("Utilize-Request-Setting", (AvailableUtilizeSettingType)_utilizeRequestSettingTypeId);
                monitorData.Tr().Td("Request-Settings").Td();
                // The request settings are resolved with the same rootId/rootType pair, which is
                // overwritten here for this section's inheritance info.
                var inheritedRequestSettings = FeederInheritableTestSettingsUtility.ResolveRequestSettings(this, ref rootId, ref rootType);
                WriteInheritanceMonitorInfo(monitorData, rootId, rootType);

                if (inheritedRequestSettings != null)
                {
                    monitorData.Table().TableKeyValueHeader();

                    var listHeaders = inheritedRequestSettings.ListRequestHeaders;
                    // The null-conditional makes a missing header list show a count of 0 in the
                    // label. The list itself, possibly null, is still handed to the formatter
                    // together with the -1 argument.
                    var key = $"Request-Headers ({listHeaders?.Count ?? 0})";
                    var value = MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, listHeaders, -1);
                    monitorData.TableKeyValueRecord(key, value);

                    // The settings object writes its own authentication rows into the nested table
                    // opened just above.
                    inheritedRequestSettings.AppendMonitorContentAuthentication(monitorData);

                    var certificateData = inheritedRequestSettings.CertificateData;
                    if (certificateData != null)
                    {
                        // The active flag comes from this test's property, while the certificate
                        // bytes and their length come from the resolved settings.
                        monitorData.TableKeyValueRecord("Certificate-Is-Active?", CertificateIsActive);
                        monitorData.TableKeyValueRecord("Certificate-Data (bytes)", certificateData.Length);
                    }

                    var listIds = inheritedRequestSettings.ListAuthenticationIds;
                    if (listIds is not null)
                    {
                        count = listIds.Count;
                        if (0 < count)
                        {
                            // Authentication anchors are separated by a comma and a space rather
                            // than line breaks, and nothing is written when the list is null or
                            // empty.
                            monitorData.Tr().Td($"Authentications ({count})").Td();
                            for (index = 0; index < count; index++)
                            {
                                if (0 < index)
                                {
                                    monitorData.Append(", ");
                                }

                                monitorData.Append(FeederAuthenticationJob.Instance.GetMonitorAnchor(listIds[index]));
                            }

                            monitorData.TdEnd().TrEnd();
                        }
                    }

                    var listConfigIds = inheritedRequestSettings.ListProxyConfigIds;
                    if (listConfigIds is not null)
                    {
                        count = listConfigIds.Count;
                        if (0 < count)
                        {
                            // Proxy configurations follow the same comma-separated anchor pattern
                            // as the authentications.
                            monitorData.Tr().Td($"Proxy-Configs ({count})").Td();
                            for (index = 0; index < count; index++)
                            {
                                if (0 < index)
                                {
                                    monitorData.Append(", ");
                                }

                                monitorData.Append(FeederProxyConfigJob.Instance.GetMonitorAnchor(listConfigIds[index]));
                            }

                            monitorData.TdEnd().TrEnd();
                        }
                    }

                    monitorData.TableEnd();
                }

                monitorData.TdEnd().TrEnd();

                monitorData.TableKeyValueRecord("Utilize-Custom-Test-Data-Setting", (AvailableUtilizeSettingType)_utilizeCustomTestDataSettingTypeId);
                monitorData.Tr().Td("Custom-Test-Data-Settings").Td();
                // When the resolved list is non-null, a row is written even if the list is empty,
                // showing a count of 0. The list section near the top instead needs a positive
                // count.
                var listCustomConfigElementIds = FeederInheritableTestSettingsUtility.ResolveCustomTestDataElementIds(this, ref rootId, ref rootType);
                WriteInheritanceMonitorInfo(monitorData, rootId, rootType);

                if (listCustomConfigElementIds is not null)
                {
                    monitorData.Table().TableKeyValueHeader();
                    count = listCustomConfigElementIds.Count;
                    monitorData.Tr().Td($"Custom-Test-Data-Element-Ids ({count})").Td();
                    for (index = 0; index < count; index++)
                    {
                        id = listCustomConfigElementIds[index];
                        if (0 < index)
                        {
                            monitorData.Br();
                        }

                        monitorData.Append(customTestDataElementQuery.GetMonitorAnchor(id));
                    }

                    monitorData.TdEnd().TrEnd();
                    monitorData.TableEnd();
                }

                monitorData.TdEnd().TrEnd();
            }

            // Returns the whole accumulated HTML. A light object's output holds only the base rows
            // and the first three rows of this method.
            return monitorData.ToString();
        }

        /// <summary>
        /// To string the specified killString to remove when converting.
        /// </summary>
        /// <param name="enumValue">enum flag.</param>
        /// <param name="killStringToRemoveWhenConvert">The kill string to remove when converting.</param>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SA1600:ElementsMustBeDocumented", Justification = "No descriptionRequired")]
        private static string ConvertTestFlagValue(AvailableTestFlag enumValue, string killStringToRemoveWhenConvert)
        {
            // Produces the display text for one flag from
            // EnumerationUtility.ConvertEnumValueString and the given string. It is passed as the
            // per-value formatter when the test bit flags are printed above.
            var conversion = EnumerationUtility.ConvertEnumValueString(enumValue, killStringToRemoveWhenConvert);

            return enumValue switch
            {
                AvailableTestFlag.WinInetUseGlobalCookies or
                AvailableTestFlag.WinInetUseGlobalReferer or
                AvailableTestFlag.WinInetUseGlobalUserAgent => conversion,

                _ => conversion,
            };
        }

        #endregion
    }
}

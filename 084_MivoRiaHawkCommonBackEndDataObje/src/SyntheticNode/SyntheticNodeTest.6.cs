/*
 * Builds a one-line diagnostic summary of a synthetic test, orders tests against each other, and
 * serializes a test to JSON. ToStringOverride starts from GetCommonInfo. It then appends
 * comma-separated key=value pairs only for settings that are set or that apply to the test's
 * monitor types, and it prints lengths rather than contents for post data, certificates and
 * thumbprints. CompareTo orders by test id, then creation time, then instantaneous id. Write reads
 * Version once: above 30 it emits a keyed dictionary of the whole object, otherwise a positional
 * array whose later slots are added only as the version rises.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

/// <summary>
/// Represents a synthetic test that runs on SN's.
/// </summary>
/// <remarks>
/// <para>Use <see cref="ToStringOverride"/> instead of <c>ToString()</c> to set the monitor type display name instead of the enumerated value.</para>
/// </remarks>
public partial class SyntheticNodeTest
{
    #region Public Methods
    /// <summary>
    /// Returns a <see cref="String"/> that represents the current <see cref="SyntheticNodeTest"/>.
    /// </summary>
    /// <param name="monitorTypeIdOverride">The monitor type identifier override.</param>
    /// <returns>
    /// A <see cref="String"/> that represents this instance.
    /// </returns>
    public string ToStringOverride(byte? monitorTypeIdOverride = null)
    {
        // The summary starts from the common info and grows by appending pairs that each begin
        // with ", ", so any optional pair can be skipped without leaving a stray separator.
        var sb = new StringBuilder();
        // The optional override is passed through so the common part can show a different monitor
        // type id than the test's own, while the flags below still come from the test's fields.
        sb.Append(GetCommonInfo(monitorTypeIdOverride));
        // The monitor type flags are printed in lowercase hex with no padding, so a value of 26
        // appears as "mflags=0x1a".
        sb.AppendFormat(", mflags=0x{0:x}", _monitorTypeBitFlags);

        // Test flags appear only when positive; a value of 0 prints nothing.
        if (0L < _testBitFlags)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", tflags=0x{0:x}", _testBitFlags);

        // FTP details are shown only when the monitor type flags include at least one of the FTP
        // monitor types, so a non-FTP test never prints ftp_flags even if they are non-zero.
        if (_monitorTypeBitFlags.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticFtp))
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, ", ftp_flags=0x{0:x}", _ftpTestBitFlags);

            // The upload size is meaningful only for upload tests, so it is printed only when the
            // Upload FTP flag is set.
            if (this.HasFtpTestFlag(AvailableFtpTestFlag.Upload))
                sb.AppendFormat(CultureInfo.InvariantCulture, ", ftp_upload_file_size={0}", _ftpTestUploadFileSize);
        }

        // The film strip frequency is shown only for browser tests that capture snapshots; either
        // condition alone prints nothing.
        if (HasMonitorType(AvailableMonitorType.Browser) && DoCaptureSnapshotFilmStrip)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", film_strip_freq={0}", _captureSnapshotFilmStripFreq);

        if (0 < CountAlertGroupItems)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", alert-group-items={0}", CountAlertGroupItems);

        if(0 < CountRequestHeaders)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", req-headers={0}", CountRequestHeaders);

        // Unlike the neighbouring pairs, this count is formatted with the installed UI culture.
        if (0 < CountCustomTestDataElements)
            sb.AppendFormat(CultureInfo.InstalledUICulture, ", custom-elements={0}", CountCustomTestDataElements);

        if (0 < CountNodeToNodeInfo)
            sb.Append($", node_to_node_info={CountNodeToNodeInfo}");

        // A null or empty URL is omitted entirely rather than printed as "url=".
        if (!string.IsNullOrEmpty(_url))
            sb.AppendFormat(CultureInfo.InvariantCulture, ", url={0}", _url);

        if (!string.IsNullOrEmpty(_requestPostData))
        {
            // Only the length of the post body is printed, never its contents.
            sb.AppendFormat(CultureInfo.InvariantCulture, ", post_len={0}", _requestPostData.Length);

            // The format suffix follows post_len directly in parentheses, for example ",
            // post_len=42 (fmt=Json)", and appears only for a known format on a port-type test.
            if (_requestPostDataFormatType != AvailableTextFormatType.Unknown && _monitorTypeBitFlags.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPort))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, " (fmt={0})", _requestPostDataFormatType);
            }
        }

        // The ping override is printed only for ping tests; a value stored on a non-ping test
        // stays hidden.
        if (HasMonitorType(AvailableMonitorType.Ping) && !string.IsNullOrEmpty(_pingOverride))
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, ", ping_override={0}", _pingOverride);
        }

        if (0 < _pingAttempts)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", ping_attempts={0}", _pingAttempts);

        if (0 < _pingBufferSize)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", ping_bufsize={0}", _pingBufferSize);

        // DNS details apply to DNS-type monitors; the query type is always printed there, while
        // attempts and timeout appear only when their nullable values are set.
        if (_monitorTypeBitFlags.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticSchedulingDns))
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, ", dns_query={0}", DnsQueryType);
            
            if (DnsQueryAttempts.HasValue)
                sb.Append($", dns_attempts={DnsQueryAttempts.Value}");

            if (DnsQueryTimeout.HasValue)
                sb.Append($", dns_timeout={DnsQueryTimeout.Value}");
        }

        if (HasApiPostUrlRealTime)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", api_rt_fmt={0}", _apiPostUrlRealTimeFormatType);

        if (IsTransactionalTest)
            sb.AppendFormat($", api_transaction_script_type={_apiTransactionScriptType}");

        // Either dimension alone is enough to print the viewport, and a missing side shows "?", so
        // width 1280 with height 0 gives "view_port=1280x?".
        if (0 < _width || 0 < _height)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, ", view_port={0}x{1}",
                0 < _width ? _width.ToString(CultureInfo.InvariantCulture) : "?",
                0 < _height ? _height.ToString(CultureInfo.InvariantCulture) : "?");
        }

        if (0 < _waitForNoRequestOverride)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", wait_for_no_req={0}", _waitForNoRequestOverride);

        // Certificate data is summarised by byte length only.
        if (CertificateData != null)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", certificate_data_len={0}", CertificateData.Length);

        if(0 < _maxStepRuntimeSecOverride)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", max_step_runtime_sec={0}", _maxStepRuntimeSecOverride);

        if (IsUsingCloudStorageOverride)
            sb.Append(", cloud_storage=y");

        // Both thumbprints are summarised by length only and only when not null, so an empty but
        // non-null thumbprint prints a length of 0.
        if (_certificateThumbprint != null)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", certificate_thumbprint_len={0}", _certificateThumbprint.Length);

        if (_publicKeyThumbprint != null)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", public_key_thumbprint_len={0}", _publicKeyThumbprint.Length);

        // The DSCP, ECN and per-hop settings are printed only for trace route tests.
        if (DoTraceRouteAny)
        {
            // A DSCP of byte.MaxValue is treated as unset and omitted, so 0 is still printed.
            if (_dscpValue != byte.MaxValue)
                sb.Append($", dscp={_dscpValue}");

            if (_ecnValue.HasValue)
                sb.Append($", ecn={_ecnValue.Value}");

            if(_lastHopProbeCount > 0)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", last_hop_probe_count={0}", _lastHopProbeCount);

            if (_pingsPerHop > 0)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", number_of_iterations={0}", _pingsPerHop);

            if (_thresholdForContinuousFailingHops > 0)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", threshold_for_continuous_failing_hops={0}", _thresholdForContinuousFailingHops);
        }

        // The combined mask makes the playback time appear for either emulated monitor type.
        if (SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, AvailableMonitorType.Emulated | AvailableMonitorType.EmulatedGoogle))
            sb.Append($", playback_time={PlaybackTime}");

        // The id is cast to the HTTP settings enum so the pair shows the member name rather than
        // the number; an id with no matching member prints as its number.
        if (HttpSettingsId != 0)
            sb.Append($", http_settings={(AvailableHttpTestSettings)HttpSettingsId}");

        // With a null list the null-conditional count compares as false, so the pair is skipped
        // without a null check.
        if (_listProxyConfig?.Count > 0)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", proxy_configs={0}", _listProxyConfig.Count);

        return sb.ToString();
    }

    /// <summary>
    /// Compares this instance with another <see cref="SyntheticNodeTest"/>.
    /// </summary>
    /// <param name="other">The other test.</param>
    /// <returns>The relative order of the two tests.</returns>
    public int CompareTo(SyntheticNodeTest other)
    {
        // Tests are ordered by test id first; other must not be null, because reading its fields
        // throws otherwise.
        var result = _testId.CompareTo(other._testId);

        // Creation time breaks ties between entries of the same test id.
        if (result == 0)
            result = _creationTime.CompareTo(other._creationTime);

        // The instantaneous id is the last tie-breaker; zero is returned only when all three keys
        // match.
        if (result == 0)
            result = _instantaneousId.CompareTo(other._instantaneousId);

        return result;
    }

    /// <summary>
    /// Writes the specified writer.
    /// </summary>
    /// <param name="writer">The writer.</param>
    public void Write(out JsonObject writer)
    {
        // Version is read once so every tier check below uses the same value.
        var version = Version;

        // Versions above 30 skip the positional layout entirely and serialize the object as a
        // keyed dictionary.
        if (30 < version)
        {
            writer = JsonObject.ToJsonDictionary(this);
            return;
        }

        // For versions up to 30 readers depend on slot positions, so every Add below must keep its
        // order; inserting or reordering a slot shifts all later ones.
        var json = new List<JsonObject>(JsonSize);

        json.Add(new JsonObject(version));
        json.Add(new JsonObject(_testId));
        json.Add(new JsonObject(_testVersion));
        json.Add(new JsonObject(_groupNumber));
        // A constant is written in the retired slot so every later index keeps its position.
        json.Add(new JsonObject(true)); // v2: _turbo
        json.Add(new JsonObject(_testBitFlags));
        json.Add(new JsonObject(_monitorTypeBitFlags));
        json.Add(new JsonObject(_syntheticLocationId));
        json.Add(new JsonObject(_divisionId));
        json.Add(new JsonObject(_instantaneousId));
        json.Add(new JsonObject(_url));
        json.Add(new JsonObject(_requestPostData));
        json.Add(new JsonObject(_reportWindowTime));
        json.Add(new JsonObject(_httpMethodTypeId));
        json.Add(new JsonObject(_authenticationMethodTypeId));

        // Above the JsonSizeV5 threshold the user name takes two slots, a flag and then either the
        // encrypted hex or the plain name; at or below it there is a single plain-name slot.
        if (JsonSizeV5 < version)
        {
            json.Add(new JsonObject(_hasEncryptedUserName));

            if (_hasEncryptedUserName)
            {
                var bytes = EncryptUserName();
                // If encryption returns null, a JSON null is still written so the slot count stays
                // the same.
                json.Add(new JsonObject(bytes != null ? StringUtility.ConvertByteArrayToHexString(bytes) : null));
            }
            else
                json.Add(new JsonObject(_authenticationUserName));
        }
        else
            json.Add(new JsonObject(_authenticationUserName));

        // The password and its key are stored as hex strings, with null written in place of a
        // missing array.
        json.Add(new JsonObject(_authenticationPassword != null ? StringUtility.ConvertByteArrayToHexString(_authenticationPassword) : null));
        json.Add(new JsonObject(_authenticationPasswordKey != null ? StringUtility.ConvertByteArrayToHexString(_authenticationPasswordKey) : null));
        json.Add(JsonObject.ConvertListToJsonObject(_listTransactionSteps));
        json.Add(JsonObject.ConvertListToJsonObject(_listAlertGroupItems));
        json.Add(JsonObject.ConvertListToJsonObject(_listRequestHeaders));
        json.Add(JsonObject.ConvertListToJsonObject(_listCustomTestDataElements));

        // From here each tier adds its fields only when the version exceeds that tier's threshold,
        // so a lower version simply ends the array earlier.
        if (1 < version)
        {
            json.Add(new JsonObject(_testTypeId));

            if (2 < version)
            {
                json.Add(new JsonObject(_ftpTestBitFlags));
                json.Add(new JsonObject(_ftpTestUploadFileSize));

                if (3 < version)
                {
                    json.Add(new JsonObject(_captureSnapshotFilmStripFreq));

                    if (4 < version)
                    {
                        json.Add(new JsonObject(_pingOverride));

                        if (5 < version)
                        {
                            json.Add(new JsonObject(_dnsQueryTypeId));

                            if (6 < version)
                            {
                                // Enum fields are cast to their numeric type so the slot holds a
                                // number rather than a name.
                                json.Add(new JsonObject((int)_apiPostUrlRealTimeFormatType));
                                json.Add(new JsonObject(_apiPostUrlRealTime));

                                json.Add(new JsonObject((int)_divisionParentType));
                                json.Add(new JsonObject(_divisionParentId));

                                json.Add(new JsonObject(_testName));
                                json.Add(JsonObject.ConvertListToJsonObject(_listApiRealTimeSummaryAlertGroupItems));

                                if (7 < version)
                                {
                                    json.Add(new JsonObject((byte)_emulatedPlusUserAgentType));

                                    // A missing mini HAR log is written as a JSON null so the
                                    // slots after it keep their positions.
                                    if (_miniHarLog != null)
                                    {
                                        // The log serializes itself in compressed form, and that
                                        // JSON is added as one slot.
                                        _miniHarLog.WriteCompressed(out var writeCompressed);
                                        json.Add(writeCompressed);
                                    }
                                    else
                                    {
                                        json.Add(JsonObject.Null);
                                    }

                                    if (9 < version)
                                    {
                                        json.Add(new JsonObject((int)_requestPostDataFormatType));
                                        json.Add(new JsonObject(_additionalConfigurationData));

                                        if (10 < version)
                                        {
                                            json.Add(new JsonObject(_width));
                                            json.Add(new JsonObject(_height));

                                            if (12 < version)
                                            {
                                                json.Add(new JsonObject(_actualRuntime));
                                                json.Add(new JsonObject(_actualRuntimeSpanOffset));
                                                json.Add(new JsonObject(_runMinutesFrequency));

                                                if (13 < version)
                                                {
                                                    // The insight indicator and tracepoint maps each
                                                    // take one slot: a dictionary of wrapped values when
                                                    // non-empty, otherwise JSON null.
                                                    var count = CountDivisionInsightIndicators;
                                                    Dictionary<string, JsonObject> dictionary;

                                                    if (0 < count)
                                                    {
                                                        // The capacity is sized from the count, so 3
                                                        // indicators reserve room for 7 entries.
                                                        dictionary = new Dictionary<string, JsonObject>(1 + 2 * count);

                                                        // Keys are copied unchanged and each value is
                                                        // wrapped in its own JsonObject.
                                                        foreach (var pair in _dictionaryDivisionInsightIndicators)
                                                            dictionary[pair.Key] = new JsonObject(pair.Value);

                                                        json.Add(new JsonObject(dictionary));
                                                    }
                                                    else
                                                        json.Add(JsonObject.Null);

                                                    // The count variable is reused for the tracepoint
                                                    // map, which follows the same non-empty or null
                                                    // rule.
                                                    count = CountDivisionInsightTracepoints;

                                                    if (0 < count)
                                                    {
                                                        dictionary = new Dictionary<string, JsonObject>(1 + 2 * count);

                                                        foreach (var pair in _dictionaryDivisionInsightTracepoints)
                                                            dictionary[pair.Key] = new JsonObject(pair.Value);

                                                        json.Add(new JsonObject(dictionary));
                                                    }
                                                    else
                                                        json.Add(JsonObject.Null);

                                                    json.Add(new JsonObject(_pingAttempts));
                                                    json.Add(new JsonObject(_pingBufferSize));

                                                    if (14 < version)
                                                    {
                                                        json.Add(new JsonObject(_expectedRuntime));

                                                        // v15 -> empty

                                                        if (16 < version)
                                                        {
                                                            json.Add(new JsonObject(_waitForNoRequestOverride));

                                                            if (17 < version)
                                                            {
                                                                // Certificate bytes are stored as a Base64 string,
                                                                // or JSON null when absent.
                                                                json.Add(CertificateData != null ? new JsonObject(Convert.ToBase64String(CertificateData)) : JsonObject.Null);

                                                                // v18 -> empty
                                                                // v19 -> empty
                                                                
                                                                if (20 < version)
                                                                {
                                                                    json.Add(new JsonObject(_maxStepRuntimeSecOverride));

                                                                    if (21 < version)
                                                                    {
                                                                        // File references are written as one slot holding an
                                                                        // array, with each entry produced by the reference's
                                                                        // own Write and added in dictionary enumeration
                                                                        // order.
                                                                        count = CountFileReferences;

                                                                        if (0 < count)
                                                                        {
                                                                            var objects = new List<JsonObject>(count);
                                                                            JsonObject obj;

                                                                            foreach (var kv in _dictionaryFileReferences)
                                                                            {
                                                                                kv.Value.Write(out obj);
                                                                                objects.Add(obj);
                                                                            }

                                                                            json.Add(new JsonObject(objects));
                                                                        }
                                                                        else
                                                                            json.Add(JsonObject.Null);

                                                                        // The remaining tiers are gated by named size
                                                                        // constants instead of literal numbers, and each one
                                                                        // still adds its fields after the earlier slots.
                                                                        if (JsonSizeV2 < version)
                                                                        {
                                                                            json.Add(new JsonObject(_apiPostUrlRealTimeNumOfAttemptsBeforeAlert));

                                                                            if (JsonSizeV4 < version)
                                                                            {
                                                                                json.Add(new JsonObject(_customizedFormatData));

                                                                                if (JsonSizeV6 < version)
                                                                                {
                                                                                    json.Add(new JsonObject(_isUsingCloudStorageOverride));

                                                                                    if (29 < version)
                                                                                    {
                                                                                        // The self-zone pattern, its regex flag and the
                                                                                        // regex options are written together as three
                                                                                        // consecutive slots.
                                                                                        json.Add(new JsonObject(_selfZonePattern));
                                                                                        json.Add(new JsonObject(_isSelfZonePatternInRegexFormat));
                                                                                        json.Add(new JsonObject(_selfZoneRegexFlags));
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // The collected slots become a single JSON array, which is handed back through the out
        // parameter.
        writer = new JsonObject(json);
    }
    #endregion
}

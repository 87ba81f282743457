/*
 * Produces three things for a synthetic test: a one-line diagnostic summary of its settings, a
 * sort order, and its JSON form. ToStringOverride starts from GetCommonInfo and appends ",
 * key=value" segments. Most segments appear only when their value is set or differs from a
 * default, so a sparse test gives a short line. CompareTo orders tests by test id, then creation
 * time, then instantaneous id. Write emits a keyed dictionary for versions above 30 and a
 * positional array otherwise. In the array form, the element count and order depend only on the
 * version, because an absent optional value still takes its slot as a JSON null.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    public partial class SyntheticNodeTest :
        BaseVersionedData,
        ICloneable,
        IComparable<SyntheticNodeTest>,
        IDataValidator,
        IEquatable<SyntheticNodeTest>,
        IInstantTestDefinition,
        IJsonReaderWriter,
        IJsonRequestReader,
        IJsonReaderWriterByteDictionary,
        IKey,
        IRandomize
    {
        #region IDataValidator Members

        /// <summary>
        /// Base string function
        /// </summary>
        /// <returns>A formatted report</returns>
        public string ToStringOverride(byte? monitorTypeIdOverride = null)
        {
            // The builder collects segments in a fixed order, so the same settings always give the
            // same text, and two summaries can be compared side by side.
            StringBuilder sb = new StringBuilder();

            // The optional override is handed on unchanged, so GetCommonInfo can report a monitor
            // type other than the stored one; null means no override.
            sb.Append(GetCommonInfo(monitorTypeIdOverride));

            // The mflags segment is the only one written unconditionally, in lowercase hex without
            // padding: flags 26 print as "mflags=0x1a". This call passes no culture, unlike most
            // of the calls below.
            sb.AppendFormat(", mflags=0x{0:x}", _monitorTypeBitFlags);

            // The test flags are skipped when they are zero, so an unflagged test shows no tflags
            // segment at all.
            if (0 < _testBitFlags)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", tflags=0x{0:x}", _testBitFlags);
            }

            // The FTP flags appear when any FTP-related monitor type bit is targeted. The upload
            // size is nested under them because it is shown only when the upload test flag is also
            // set.
            if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticFtp))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", ftp_flags=0x{0:x}", _ftpTestBitFlags);

                if (HasFtpTestFlag(AvailableFtpTestFlag.UploadTest))
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", ftp_upload_file_size={0}", _ftpTestUploadFileSize);
                }
            }

            // The film strip frequency needs both a Webpage monitor type and snapshot capture
            // turned on; either condition alone prints nothing.
            if (HasMonitorType(AvailableMonitorType.Webpage))
            {
                if (DoCaptureSnapshotFilmStrip)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", film_strip_freq={0}", _captureSnapshotFilmStripFreq);
                }
            }

            // Only collection counts are printed, not their contents, which keeps the line short
            // however many items a test carries.
            if (0 < CountAlertGroupItems)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", alert-group-items={0}", CountAlertGroupItems);
            }

            if (0 < CountRequestHeaders)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", req-headers={0}", CountRequestHeaders);
            }

            if (0 < CountCustomTestDataElements)
            {
                // This segment formats with the installed UI culture rather than the invariant
                // culture; for a plain integer with the default format the digits carry no group
                // separators.
                sb.AppendFormat(CultureInfo.InstalledUICulture, ", custom-elements={0}", CountCustomTestDataElements);
            }

            if (0 < CountNodeToNodeInfo)
            {
                sb.Append(string.Format(", node_to_node_info={0}", CountNodeToNodeInfo));
            }

            // The URL is appended as is, with no quoting or escaping, directly after its key.
            if (!string.IsNullOrEmpty(_url))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", url={0}", _url);
            }

            // Only the length of the post body is reported, never the body itself. The format type
            // is added in parentheses only when it is not Default and a port-type monitor bit is
            // targeted, e.g. ", post_len=42 (fmt=...)".
            if (!string.IsNullOrEmpty(_requestPostData))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", post_len={0}", _requestPostData.Length);

                if (AvailableTextFormatType.Default != _requestPostDataFormatType)
                {
                    if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPort))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, " (fmt={0})", _requestPostDataFormatType);
                    }
                }
            }

            // The ping override is shown only for PingEcho monitors. The attempts and buffer size
            // below are not tied to a monitor type and appear whenever they are positive.
            if (HasMonitorType(AvailableMonitorType.PingEcho) && !string.IsNullOrEmpty(_pingOverride))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", ping_override={0}", _pingOverride);
            }

            if (0 < _pingAttempts)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", ping_attempts={0}", _pingAttempts);
            }

            if (0 < _pingBufferSize)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", ping_bufsize={0}", _pingBufferSize);
            }

            // For DNS-type monitors the query type is always printed. Attempts and timeout are
            // nullable and are added only when they hold a value, so an explicit 0 still prints.
            if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticSchedulingDns))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", dns_query={0}", DnsQueryType);

                if (DnsQueryAttempts.HasValue)
                {
                    sb.Append(string.Format(", dns_attempts={0}", DnsQueryAttempts.Value));
                }
                if (DnsQueryTimeout.HasValue)
                {
                    sb.Append(string.Format(", dns_timeout={0}", DnsQueryTimeout.Value));
                }
            }

            if (HasApiPostUrlRealTime)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", api_rt_fmt={0}", _apiPostUrlRealTimeFormatType);
            }

            if (IsTransactionalTest)
            {
                sb.AppendFormat(string.Format(", api_transaction_script_type={0}", _apiTransactionScriptType));
            }

            // Either dimension being positive is enough to emit the view port, and a missing side
            // is shown as "?": width 1280 with height 0 prints "view_port=1280x?".
            if ((0 < _width) || (0 < _height))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", view_port={0}x{1}", (0 < _width) ? _width.ToString(CultureInfo.InvariantCulture) : "?", (0 < _height) ? _height.ToString(CultureInfo.InvariantCulture) : "?");
            }

            if (0 < _waitForNoRequestOverride)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", wait_for_no_req={0}", _waitForNoRequestOverride);
            }

            // Only the length of the certificate data is written, not its bytes; the two
            // thumbprint segments below follow the same rule.
            if (null != CertificateData)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", certificate_data_len={0}", CertificateData.Length);
            }

            if (0 < _maxStepRuntimeSecOverride)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", max_step_runtime_sec={0}", _maxStepRuntimeSecOverride);
            }

            // The cloud storage segment is a bare marker; a false setting adds nothing.
            if (IsUsingCloudStorageOverride)
            {
                sb.Append(", cloud_storage=y");
            }

            if (null != _certificateThumbprint)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", certificate_thumbprint_len={0}", _certificateThumbprint.Length);
            }

            if (null != _publicKeyThumbprint)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", public_key_thumbprint_len={0}", _publicKeyThumbprint.Length);
            }

            // The trace-route details are reported only when some trace-route option is on. A DSCP
            // value of 255 is left out, and any other value, including 0, is printed.
            if (DoTraceRouteAny)
            {
                if (255 != _dscpValue)
                {
                    sb.Append(string.Format(", dscp={0}", _dscpValue));
                }
                if (_ecnValue.HasValue)
                {
                    sb.Append(string.Format(", ecn={0}", _ecnValue.Value));
                }
                if (_lastHopProbeCount > 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", last_hop_probe_count={0}", _lastHopProbeCount);
                }
                if (_pingsPerHop > 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", number_of_iterations={0}", _pingsPerHop);
                }
                if (_thresholdForContinuousFailingHops > 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", threshold_for_continuous_failing_hops={0}", _thresholdForContinuousFailingHops);
                }
            }

            // Playback time is checked against the raw flags through SyntheticUtility and is
            // printed for Video monitors even when it is zero.
            if (SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, AvailableMonitorType.Video))
            {
                sb.Append(string.Format(", playback_time={0}", PlaybackTime));
            }

            // Casting the id to AvailableHttpTestSettings prints the member name; an id with no
            // matching member prints as its number, because enum formatting falls back to the
            // numeric value.
            if (HttpSettingsId != 0)
            {
                sb.Append(string.Format(", http_settings={0}", (AvailableHttpTestSettings)HttpSettingsId));
            }

            // With a null list, the null-conditional Count gives null, and null > 0 is false, so
            // no proxy segment is written.
            if (_listProxyConfig?.Count > 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", proxy_configs={0}", _listProxyConfig.Count);
            }

            return sb.ToString();
        }

        #endregion

        #region IComparable<SyntheticNodeTest> Members

        /// <summary>
        /// Compares another item.  If the test Id and creation time are the same, then the Instantaneous id is used to determine sort
        /// order.
        /// </summary>
        /// <param name="other">The object to compare against.</param>
        /// <returns>The number indicating order.</returns>
        public int CompareTo(SyntheticNodeTest other)
        {
            // The other test must not be null, because reading other._testId on null throws a
            // NullReferenceException. Two tests with equal test id and creation time but
            // instantaneous ids 3 and 5 give a negative result, so the one with id 3 sorts first.
            int order = _testId.CompareTo(other._testId);

            if (order == 0)
            {
                order = _creationTime.CompareTo(other._creationTime);

                if (order == 0)
                {
                    order = _instantaneousId.CompareTo(other._instantaneousId);
                }
            }

            return order;
        }

        #endregion

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="writer">What to write to.</param>
        public void Write(out JsonObject writer)
        {
            // Versions above 30 return early with the keyed dictionary built by
            // JsonObject.ToJsonDictionary; every lower version falls through to the positional
            // array.
            byte version = Version;
            if (version > 30)
            {
                writer = new JsonObject(JsonObject.ToJsonDictionary(this));
                return;
            }

            // JsonSize only presets the list capacity. The true length comes from the version
            // gates below, where each field adds exactly one element.
            List<JsonObject> list = new List<JsonObject>(JsonSize);

            // The version leads the array, so whatever reads it can learn how many fields follow
            // before touching the rest.
            list.Add(new JsonObject(version));
            list.Add(new JsonObject(_testId));
            list.Add(new JsonObject(_testVersion));
            list.Add(new JsonObject(_groupNumber));
            // A constant true takes the fifth position in every positional array, whatever the
            // test's state.
            list.Add(new JsonObject(true));
            list.Add(new JsonObject(_testBitFlags));
            list.Add(new JsonObject(_monitorTypeBitFlags));
            list.Add(new JsonObject(_syntheticLocationId));
            list.Add(new JsonObject(_divisionId));
            list.Add(new JsonObject(_instantaneousId));
            list.Add(new JsonObject(_url));
            list.Add(new JsonObject(_requestPostData));
            list.Add(new JsonObject(_reportWindowTime));
            list.Add(new JsonObject(_httpMethodTypeId));
            list.Add(new JsonObject(_authenticationMethodTypeId));
            // Above JsonSizeV5 the user name takes two slots: a flag, then either the hex of the
            // encrypted name or the plain name. Earlier versions write only the plain name in a
            // single slot.
            if (version > JsonSizeV5)
            {
                list.Add(new JsonObject(_hasEncryptedUserName));
                if (_hasEncryptedUserName)
                {
                    // When EncryptUserName returns null, a JSON null holds the slot, so later
                    // fields keep their positions.
                    byte[] encryptedUserName = EncryptUserName();
                    list.Add(new JsonObject(encryptedUserName == null ? null : StringUtility.ConvertByteArrayToHexString(encryptedUserName)));
                }
                else
                {
                    list.Add(new JsonObject(_authenticationUserName));
                }
            }
            else
            {
                list.Add(new JsonObject(_authenticationUserName));
            }
            // The password and its key are byte arrays written as hex strings, and a null array
            // stays a JSON null.
            list.Add(new JsonObject(_authenticationPassword == null ? null : StringUtility.ConvertByteArrayToHexString(_authenticationPassword)));
            list.Add(new JsonObject(_authenticationPasswordKey == null ? null : StringUtility.ConvertByteArrayToHexString(_authenticationPasswordKey)));
            // The four collections are converted one by one in this fixed order; their positions
            // matter as much as those of the scalar fields.
            list.Add(JsonObject.ConvertListToJsonObject(_listTransactionSteps));
            list.Add(JsonObject.ConvertListToJsonObject(_listAlertGroupItems));
            list.Add(JsonObject.ConvertListToJsonObject(_listRequestHeaders));
            list.Add(JsonObject.ConvertListToJsonObject(_listCustomTestDataElements));

            // Each nesting level adds the fields of one version step. Version 5 passes the checks
            // for >1, >2, >3 and >4, so it ends with the ping override. Some steps add nothing:
            // versions 8 and 9 write the same fields, as do 11 and 12, 15 and 16, and 18 to 20.
            if (version > 1)
            {
                list.Add(new JsonObject(_testTypeId));

                if (version > 2)
                {
                    list.Add(new JsonObject(_ftpTestBitFlags));
                    list.Add(new JsonObject(_ftpTestUploadFileSize));

                    if (version > 3)
                    {
                        list.Add(new JsonObject(_captureSnapshotFilmStripFreq));

                        if (version > 4)
                        {
                            list.Add(new JsonObject(_pingOverride));

                            if (version > 5)
                            {
                                list.Add(new JsonObject(_dnsQueryTypeId));

                                if (version > 6)
                                {
                                    // Enum fields are written as their numeric values, not as
                                    // names.
                                    list.Add(new JsonObject((int)_apiPostUrlRealTimeFormatType));
                                    list.Add(new JsonObject(_apiPostUrlRealTime));
                                    list.Add(new JsonObject((int)_divisionParentType));
                                    list.Add(new JsonObject(_divisionParentId));
                                    list.Add(new JsonObject(_testName));
                                    list.Add(JsonObject.ConvertListToJsonObject(_listApiRealTimeSummaryAlertGroupItems));

                                    if (version > 7)
                                    {
                                        list.Add(new JsonObject((byte)_emulatedPlusUserAgentType));

                                        // The mini HAR log writes itself in compressed form, and a
                                        // missing log still takes its slot as JSON null.
                                        if (null != _miniHarLog)
                                        {
                                            _miniHarLog.WriteCompressed(out JsonObject jsonMiniHarLog);
                                            list.Add(jsonMiniHarLog);
                                        }
                                        else
                                        {
                                            list.Add(JsonObject.Null);
                                        }

                                        if (version > 9)
                                        {
                                            list.Add(new JsonObject((int)_requestPostDataFormatType));
                                            list.Add(new JsonObject(_additionalConfigurationData));

                                            if (version > 10)
                                            {
                                                list.Add(new JsonObject(_width));
                                                list.Add(new JsonObject(_height));

                                                if (version > 12)
                                                {
                                                    list.Add(new JsonObject(_actualRuntime));
                                                    list.Add(new JsonObject(_actualRuntimeSpanOffset));
                                                    list.Add(new JsonObject(_runMinutesFrequency));

                                                    if (version > 13)
                                                    {
                                                        // The insight indicator dictionary is copied into a
                                                        // JSON object of the same string keys, with a preset
                                                        // capacity of 1 + 2 * count. An empty dictionary is
                                                        // written as JSON null rather than as an empty
                                                        // object.
                                                        byte count = CountDivisionInsightIndicators;
                                                        if (0 < count)
                                                        {
                                                            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(1 + 2 * count);
                                                            foreach (KeyValuePair<string, int> pair in _dictionaryDivisionInsightIndicators)
                                                            {
                                                                dictionary[pair.Key] = new JsonObject(pair.Value);
                                                            }

                                                            list.Add(new JsonObject(dictionary));
                                                        }
                                                        else
                                                        {
                                                            list.Add(JsonObject.Null);
                                                        }

                                                        // The count variable is reused for the tracepoint
                                                        // dictionary, which is written under the same
                                                        // empty-means-null rule as the indicators.
                                                        count = CountDivisionInsightTracepoints;
                                                        if (0 < count)
                                                        {
                                                            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(1 + 2 * count);
                                                            foreach (KeyValuePair<string, int> pair in _dictionaryDivisionInsightTracepoints)
                                                            {
                                                                dictionary[pair.Key] = new JsonObject(pair.Value);
                                                            }

                                                            list.Add(new JsonObject(dictionary));
                                                        }
                                                        else
                                                        {
                                                            list.Add(JsonObject.Null);
                                                        }

                                                        list.Add(new JsonObject(_pingAttempts));
                                                        list.Add(new JsonObject(_pingBufferSize));

                                                        if (version > 14)
                                                        {
                                                            list.Add(new JsonObject(_expectedRuntime));

                                                            if (version > 16)
                                                            {
                                                                list.Add(new JsonObject(_waitForNoRequestOverride));

                                                                if (version > 17)
                                                                {
                                                                    // The certificate bytes are written in Base64 here,
                                                                    // while the password fields above use hex.
                                                                    list.Add(null == CertificateData ? JsonObject.Null : new JsonObject(Convert.ToBase64String(CertificateData)));

                                                                    if (version > 20)
                                                                    {
                                                                        list.Add(new JsonObject(_maxStepRuntimeSecOverride));

                                                                        if (version > 21)
                                                                        {
                                                                            // File references are written as an array of each
                                                                            // reference's own JSON, in dictionary enumeration
                                                                            // order. The dictionary keys are not written, and an
                                                                            // empty dictionary becomes JSON null.
                                                                            count = CountFileReferences;
                                                                            if (0 < count)
                                                                            {
                                                                                List<JsonObject> fileReferences = new List<JsonObject>(count);
                                                                                JsonObject fileReference;
                                                                                foreach (KeyValuePair<string, FeederFileReference> pair in _dictionaryFileReferences)
                                                                                {
                                                                                    pair.Value.Write(out fileReference);
                                                                                    fileReferences.Add(fileReference);
                                                                                }
                                                                                list.Add(new JsonObject(fileReferences));
                                                                            }
                                                                            else
                                                                            {
                                                                                list.Add(JsonObject.Null);
                                                                            }

                                                                            // From here on the gates use the named constants
                                                                            // JsonSizeV2, V4 and V6 instead of numeric literals;
                                                                            // their values are what decide which versions
                                                                            // include these fields.
                                                                            if (version > JsonSizeV2)
                                                                            {
                                                                                list.Add(new JsonObject(_apiPostUrlRealTimeNumOfAttemptsBeforeAlert));

                                                                                if (version > JsonSizeV4)
                                                                                {
                                                                                    list.Add(new JsonObject(_customizedFormatData));

                                                                                    if (version > JsonSizeV6)
                                                                                    {
                                                                                        list.Add(new JsonObject(_isUsingCloudStorageOverride));

                                                                                        // Because versions above 30 returned at the top, the
                                                                                        // three self-zone fields are written only for
                                                                                        // version 30.
                                                                                        if (version > 29)
                                                                                        {
                                                                                            list.Add(new JsonObject(_selfZonePattern));
                                                                                            list.Add(new JsonObject(_isSelfZonePatternInRegexFormat));
                                                                                            list.Add(new JsonObject(_selfZoneRegexFlags));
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

            // The collected values are wrapped as a single JSON array, which is handed back
            // through the out parameter.
            writer = new JsonObject(list);
        }
    }
}

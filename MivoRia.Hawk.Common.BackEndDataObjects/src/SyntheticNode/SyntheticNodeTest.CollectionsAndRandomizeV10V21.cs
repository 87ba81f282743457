/*
 * Deep-copies, compares and randomizes the collection and late-version fields of a synthetic node
 * test. CopyCollections rebuilds each list or dictionary from another instance, cloning list
 * elements, node-to-node entries and authentication values. CompareCollections checks the same
 * groups in a fixed order and stops at the first difference. RandomizeV10AndUp and
 * RandomizeV21AndUp fill fields in nested tiers, so a higher handshake version fills every lower
 * tier as well. The chain then continues into RandomizeV32AndUp.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    public partial class SyntheticNodeTest : BaseVersionedData, IInstantTestDefinition, IJsonReaderWriterByteDictionary
    {
        /// <summary>
        /// A collection is replaced only when the source has entries, so a null or empty source
        /// collection leaves this instance's own collection as it was rather than clearing it. The
        /// returned value is the node-to-node count alone, because count is reassigned at each
        /// step. For example, a source with five request headers and no node-to-node entries
        /// returns 0.
        /// </summary>
        private int CopyCollections(SyntheticNodeTest copyFrom)
        {
            // The null-conditional makes a null source list count as 0, so null and empty are
            // handled alike.
            int count = copyFrom._listRequestHeaders?.Count ?? 0;

            if (count > 0)
            {
                // Each header is cloned, so later edits to this instance's headers do not change
                // the source's elements.
                _listRequestHeaders = copyFrom._listRequestHeaders.Select(x => (FeederAssociatedRequestHeaderFlyweight)x.Clone()).ToList();
            }

            count = copyFrom._listCustomTestDataElements?.Count ?? 0;

            if (count > 0)
            {
                _listCustomTestDataElements = copyFrom._listCustomTestDataElements.Select(x => (FeederCustomTestDataElementFlyweight)x.Clone()).ToList();
            }

            // The user agent fields are copied with no count or null check, so they always take
            // the source's values, defaults included.
            _emulatedPlusUserAgentType = copyFrom._emulatedPlusUserAgentType;
            _emulatedPlusUserAgentString = copyFrom._emulatedPlusUserAgentString;

            if (null != copyFrom._miniHarLog)
            {
                // A new MiniHarLog is built from the source log. When the source has none, this
                // instance keeps whatever log it already held.
                _miniHarLog = new MivoRia.Common.Core.Har.MiniHarLog(copyFrom._miniHarLog);
            }

            // From here on the source's Count properties serve as the guard before its dictionary
            // is read.
            count = copyFrom.CountDivisionInsightIndicators;

            if (count > 0)
            {
                // ToDictionary builds a new dictionary with the default key comparer and carries
                // each value over as-is, with no Clone call.
                _dictionaryDivisionInsightIndicators = copyFrom._dictionaryDivisionInsightIndicators.ToDictionary(x => x.Key, x => x.Value);
            }

            count = copyFrom.CountDivisionInsightTracepoints;

            if (count > 0)
            {
                _dictionaryDivisionInsightTracepoints = copyFrom._dictionaryDivisionInsightTracepoints.ToDictionary(x => x.Key, x => x.Value);
            }

            count = copyFrom.CountFileReferences;

            if (count > 0)
            {
                _dictionaryFileReferences = copyFrom._dictionaryFileReferences.ToDictionary(x => x.Key, x => x.Value);
            }

            count = copyFrom.CountFileReferenceData;

            if (count > 0)
            {
                _dictionaryFileData = copyFrom._dictionaryFileData.ToDictionary(x => x.Key, x => x.Value);
            }

            count = copyFrom.CountAuthenticationUsernamePasswords;

            if (count > 0)
            {
                // Authentication values are cloned, unlike the indicator, tracepoint and file
                // dictionaries above, whose values are carried over directly.
                _dictionaryAuthenticationUsernamePasswords = copyFrom._dictionaryAuthenticationUsernamePasswords.ToDictionary(x => x.Key, x => (FeederAuthentication)x.Value.Clone());
            }

            count = copyFrom.CountAuthenticationTokens;

            if (count > 0)
            {
                _dictionaryAuthenticationTokens = copyFrom._dictionaryAuthenticationTokens.ToDictionary(x => x.Key, x => (FeederAuthentication)x.Value.Clone());
            }

            count = copyFrom._listApiRealTimeSummaryRequestHeaders?.Count ?? 0;

            if (count > 0)
            {
                _listApiRealTimeSummaryRequestHeaders = copyFrom._listApiRealTimeSummaryRequestHeaders.Select(x => (FeederAssociatedRequestHeaderFlyweight)x.Clone()).ToList();
            }

            count = copyFrom.CountNodeToNodeInfo;

            if (count > 0)
            {
                _listNodeToNodeInfo = copyFrom._listNodeToNodeInfo.Select(x => (NodeToNodeInfo)x.Clone()).ToList();
            }

            // Only the last guard's count reaches the caller.
            return count;
        }

        /// <summary>
        /// Compares collections one at a time and stops at the first mismatch, since each later
        /// step runs only while isEqual is still true. A collection with a count of zero on this
        /// instance is skipped, so it matches whatever the other instance holds.
        /// </summary>
        private bool CompareCollections(SyntheticNodeTest other)
        {
            int count = CountAlertGroupItems;
            bool isEqual = true;

            if (count > 0)
            {
                // Careful order is important, as the list of alert groups is sorted. This means there might be a different order on another server
                isEqual = _listAlertGroupItems.SequenceEqual(other._listAlertGroupItems);
            }

            if (isEqual)
            {
                count = CountApiRealTimeSummaryAlertGroupItems;

                if (count > 0)
                {
                    // Careful order is important, as the list of alert groups is sorted. This means there might be a different order on another server
                    isEqual = _listApiRealTimeSummaryAlertGroupItems.SequenceEqual(other._listApiRealTimeSummaryAlertGroupItems);
                }
            }

            if (isEqual)
            {
                count = CountRequestHeaders;

                if (count > 0)
                {
                    // SequenceEqual is order-sensitive and uses each element's Equals, so the same
                    // headers in a different order compare unequal.
                    isEqual = _listRequestHeaders.SequenceEqual(other._listRequestHeaders);
                }
            }

            if (isEqual)
            {
                count = CountCustomTestDataElements;

                if (count > 0)
                {
                    isEqual = _listCustomTestDataElements.SequenceEqual(other._listCustomTestDataElements);
                }
            }

            if (isEqual)
            {
                count = CountDivisionInsightIndicators;

                if (count > 0)
                {
                    int value;

                    // The loop walks the other instance's keys and looks each one up here. For
                    // example, this {a:1, b:2} against other {a:1} compares equal, because key b
                    // is never visited.
                    foreach (KeyValuePair<string, int> pair in other._dictionaryDivisionInsightIndicators)
                    {
                        // A missing key or a different value ends the loop with isEqual false.
                        isEqual = _dictionaryDivisionInsightIndicators.TryGetValue(pair.Key, out value) && pair.Value.Equals(value);

                        if (!isEqual)
                        {
                            break;
                        }
                    }
                }
            }

            if (isEqual)
            {
                count = CountDivisionInsightTracepoints;

                if (count > 0)
                {
                    int value;

                    foreach (KeyValuePair<string, int> pair in other._dictionaryDivisionInsightTracepoints)
                    {
                        // Same one-directional check as the indicators: keys held only by this
                        // instance are not visited.
                        isEqual = _dictionaryDivisionInsightTracepoints.TryGetValue(pair.Key, out value) && pair.Value.Equals(value);

                        if (!isEqual)
                        {
                            break;
                        }
                    }
                }
            }

            if (isEqual)
            {
                count = CountFileReferences;

                if (count > 0)
                {
                    FeederFileReference value;

                    foreach (KeyValuePair<string, FeederFileReference> pair in other._dictionaryFileReferences)
                    {
                        // Values are matched with FeederFileReference.Equals, called on the other
                        // instance's value.
                        isEqual = _dictionaryFileReferences.TryGetValue(pair.Key, out value) && pair.Value.Equals(value);

                        if (!isEqual)
                        {
                            break;
                        }
                    }
                }
            }

            if (isEqual)
            {
                count = CountAuthenticationUsernamePasswords;

                if (isEqual && count > 0)
                {
                    FeederAuthentication value;

                    // These authentication loops run the opposite way from the dictionaries above:
                    // they walk this instance's keys and look in the other's. A key present only
                    // in the other instance is therefore not visited.
                    foreach (KeyValuePair<string, FeederAuthentication> pair in _dictionaryAuthenticationUsernamePasswords)
                    {
                        isEqual = other._dictionaryAuthenticationUsernamePasswords.TryGetValue(pair.Key, out value) && value.Equals(pair.Value);

                        if (!isEqual)
                        {
                            break;
                        }
                    }
                }
            }

            if (isEqual)
            {
                count = CountAuthenticationTokens;

                if (isEqual && count > 0)
                {
                    FeederAuthentication value;

                    foreach (KeyValuePair<string, FeederAuthentication> pair in _dictionaryAuthenticationTokens)
                    {
                        isEqual = other._dictionaryAuthenticationTokens.TryGetValue(pair.Key, out value) && value.Equals(pair.Value);

                        if (!isEqual)
                        {
                            break;
                        }
                    }
                }
            }

            if (isEqual)
            {
                count = CountApiRealTimeSummaryRequestHeaders;

                if (count > 0)
                {
                    isEqual = _listApiRealTimeSummaryRequestHeaders.SequenceEqual(other._listApiRealTimeSummaryRequestHeaders);
                }
            }

            if (isEqual)
            {
                // The last three checks always run while isEqual holds, with no count guard, and
                // pass both lists straight to ObjectUtility.Equals.
                isEqual = ObjectUtility.Equals(_listLabels, other._listLabels, false);
            }

            if (isEqual)
            {
                isEqual = ObjectUtility.Equals(_listNodeToNodeInfo, other._listNodeToNodeInfo, false);
            }

            if (isEqual)
            {
                isEqual = ObjectUtility.Equals(_listProxyConfig, other._listProxyConfig, false);
            }

            return isEqual;
        }

        /// <summary>
        /// Each version test nests inside the previous one, so a version fills every tier it
        /// passes. For example, a version above HANDSHAKE_VERSION_10 but not above
        /// HANDSHAKE_VERSION_12 gets width and height and the flag-dependent fields, but no runtime
        /// fields.
        /// </summary>
        private void RandomizeV10AndUp(IDictionary<string, RandomizeParameter> parameters, byte version)
        {
            if (version > HANDSHAKE_VERSION_9)
            {
                // The flag-dependent fields read _monitorTypeBitFlags, so they depend on that
                // field already holding its value when this method runs. Without a synthetic port
                // flag, the post-data format keeps its previous value.
                if (_monitorTypeBitFlags.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPort))
                {
                    _requestPostDataFormatType = (AvailableTextFormatType)RandomizeUtility.RandomByte(parameters, RandomizeRequestPostDataFormatType);
                }

                if (_monitorTypeBitFlags.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticSchedulingDns))
                {
                    AdditionalConfigurationData = RandomizeUtility.RandomString(parameters, RandomizeAdditionalConfigurationData);
                }

                if (version > HANDSHAKE_VERSION_10)
                {
                    _width = RandomizeUtility.RandomShort(parameters, RandomizeWidth);
                    _height = RandomizeUtility.RandomShort(parameters, RandomizeHeight);

                    if (version > HANDSHAKE_VERSION_12)
                    {
                        _actualRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntime);
                        _actualRuntimeSpanOffset = RandomizeUtility.RandomTimeSpan(parameters, RandomizeActualRuntimeSpanOffset);
                        _runMinutesFrequency = RandomizeUtility.RandomInt(parameters, RandomizeRunMinutesFrequency);

                        if (version > HANDSHAKE_VERSION_13)
                        {
                            // A byte count caps each random dictionary at 255 requested entries.
                            byte count = RandomizeUtility.RandomByte(parameters, RandomizeCountDivisionInsightIndicators);
                            byte index;

                            if (count > 0)
                            {
                                // For the maximum count of 255 the initial capacity is 511. Random
                                // keys can repeat and the indexer overwrites on a repeat, so the
                                // dictionary may end up with fewer entries than count.
                                _dictionaryDivisionInsightIndicators = new Dictionary<string, int>(1 + 2 * count);

                                for (index = 0; index < count; index++)
                                {
                                    _dictionaryDivisionInsightIndicators[RandomizeUtility.RandomString(parameters, RandomizeInsightToken)] = RandomizeUtility.RandomInt(parameters, RandomizeInsightId);
                                }
                            }

                            // The same count and index locals are reused for the tracepoint
                            // dictionary. A zero count leaves the existing dictionary untouched.
                            count = RandomizeUtility.RandomByte(parameters, RandomizeCountDivisionInsightTracepoints);

                            if (count > 0)
                            {
                                _dictionaryDivisionInsightTracepoints = new Dictionary<string, int>(1 + 2 * count);

                                for (index = 0; index < count; index++)
                                {
                                    _dictionaryDivisionInsightTracepoints[RandomizeUtility.RandomString(parameters, RandomizeInsightToken)] = RandomizeUtility.RandomInt(parameters, RandomizeInsightId);
                                }
                            }

                            _pingAttempts = RandomizeUtility.RandomShort(parameters, RandomizePingAttempts);
                            _pingBufferSize = RandomizeUtility.RandomShort(parameters, RandomizePingBufferSize);

                            if (version > HANDSHAKE_VERSION_14)
                            {
                                _expectedRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeExpectedRuntime);

                                if (version > HANDSHAKE_VERSION_16)
                                {
                                    // Negative random values are clamped, so -7 becomes 0 and the
                                    // override is never below zero.
                                    _waitForNoRequestOverride = Math.Max((short)0, RandomizeUtility.RandomShort(parameters, RandomizeWaitForNoRequestOverride));

                                    if (version > HANDSHAKE_VERSION_17)
                                    {
                                        // Certificate data is set only on a true draw and holds
                                        // the UTF-8 bytes of a random string. On a false draw the
                                        // previous value stays.
                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCertificateData))
                                        {
                                            CertificateData = Encoding.UTF8.GetBytes(RandomizeUtility.RandomString(parameters, RandomizeCertificateData));
                                        }

                                        // The V21 tier is reached only above HANDSHAKE_VERSION_17,
                                        // and it applies its own lower bound of
                                        // HANDSHAKE_VERSION_20.
                                        RandomizeV21AndUp(parameters, version);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Continues the nested version tiers from RandomizeV10AndUp and hands off to
        /// RandomizeV32AndUp for later versions.
        /// </summary>
        private void RandomizeV21AndUp(IDictionary<string, RandomizeParameter> parameters, byte version)
        {
            if (version > HANDSHAKE_VERSION_20)
            {
                MaxStepRuntimeSecOverride = RandomizeUtility.RandomShort(parameters, RandomizeMaxStepRuntimeSecOverride);

                if (version > HANDSHAKE_VERSION_21)
                {
                    // File references have an upper bound as well as a lower one. Versions from
                    // HANDSHAKE_VERSION_42 up skip this block, while the later tiers still run for
                    // them.
                    if (version < HANDSHAKE_VERSION_42)
                    {
                        byte count = RandomizeUtility.RandomByte(parameters, RandomizeCountFileReferences);

                        if (count > 0)
                        {
                            _dictionaryFileReferences = new Dictionary<string, FeederFileReference>(1 + 2 * count);

                            FeederFileReference value;
                            byte index;

                            for (index = 0; index < count; index++)
                            {
                                // Each file reference is a whole object produced by
                                // RandomizeObject, rather than field by field as elsewhere in this
                                // method.
                                value = RandomizeUtility.RandomizeObject<FeederFileReference>(parameters);
                                // Entries are keyed by ReferenceName, so two random references
                                // with the same name leave only the later one.
                                _dictionaryFileReferences[value.ReferenceName] = value;
                            }
                        }
                    }

                    // These thresholds are compared against literal numbers rather than the
                    // HANDSHAKE_VERSION constants.
                    if (version > 23)
                    {
                        ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = RandomizeUtility.RandomByte(parameters, RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlert);

                        if (version > 26)
                        {
                            // CustomizedFormatData is drawn only when the format type is already
                            // Customized. This method never sets that field, so its value must
                            // come from an earlier step.
                            if (_apiPostUrlRealTimeFormatType == AvailableApiPostFormatType.Customized)
                            {
                                CustomizedFormatData = RandomizeUtility.RandomString(parameters, RandomizeCustomizedFormatData);
                            }

                            if (version > 28)
                            {
                                // The cloud-storage override is drawn for every version above 28,
                                // outside the HANDSHAKE_VERSION_29 block.
                                _isUsingCloudStorageOverride = RandomizeUtility.RandomBoolean(parameters, RandomizeIsUsingCloudStorage);

                                if (version > HANDSHAKE_VERSION_29)
                                {
                                    SelfZonePattern = RandomizeUtility.RandomString(parameters, RandomizeSelfZonePattern);
                                    _isSelfZonePatternInRegexFormat = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSelfZonePatternInRegexFormat);
                                    // The regex flags are drawn as an int whether or not the
                                    // regex-format flag came out true.
                                    _selfZoneRegexFlags = RandomizeUtility.RandomInt(parameters, RandomizeSelfZoneRegexFlag);
                                }

                                // RandomizeV32AndUp runs for any version above 28, whether or not
                                // the HANDSHAKE_VERSION_29 block ran.
                                RandomizeV32AndUp(parameters, version);
                            }
                        }
                    }
                }
            }
        }
    }
}

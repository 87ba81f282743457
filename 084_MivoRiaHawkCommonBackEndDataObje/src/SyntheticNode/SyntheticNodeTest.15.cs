/*
 * Provides helper routines that the synthetic node test uses on its collection fields and its
 * version-gated values. CopyCollections fills this instance from another one: it clones list items
 * and authentication entries, rebuilds the other dictionaries, and leaves a field untouched when
 * the source holds nothing for it. CompareCollections checks the same groups in a fixed order and
 * stops testing as soon as one group differs. RandomizeV10AndUp and RandomizeV21AndUp fill fields
 * with random values through RandomizeUtility. Each nested block runs only when the version
 * exceeds its threshold, and the chain ends in RandomizeV32AndUp.
 */
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, IInstantTestDefinition
    {
        #region Support Methods
        /// <summary>
        /// Each collection is copied only when the source has at least one entry, so with a null or
        /// empty source the field here keeps its current value rather than being cleared. List
        /// items and authentication entries go through Clone, so the copy gets its own item
        /// objects. The return value is only the node-to-node count, the last one computed, not a
        /// total of everything copied.
        /// </summary>
        private int CopyCollections(SyntheticNodeTest copyFrom)
        {
            int count = (null != copyFrom._listRequestHeaders) ? copyFrom._listRequestHeaders.Count : 0;
            // The List constructor enumerates the Select projection once, so each header is cloned
            // exactly once into the new list.
            if (0 < count) _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(copyFrom._listRequestHeaders.Select(x => (FeederAssociatedRequestHeaderFlyweight)x.Clone()));

            count = (null != copyFrom._listCustomTestDataElements) ? copyFrom._listCustomTestDataElements.Count : 0;
            if (0 < count) _listCustomTestDataElements = new List<FeederCustomTestDataElementFlyweight>(copyFrom._listCustomTestDataElements.Select(x => (FeederCustomTestDataElementFlyweight)x.Clone()));

            // The user agent type and string are plain assignments and are copied even when empty;
            // the mini HAR log is rebuilt through its copy constructor only when the source has
            // one.
            _emulatedPlusUserAgentType = copyFrom._emulatedPlusUserAgentType;
            _emulatedPlusUserAgentString = copyFrom._emulatedPlusUserAgentString;
            if (null != copyFrom._miniHarLog) _miniHarLog = new MiniHarLog(copyFrom._miniHarLog);

            count = copyFrom.CountDivisionInsightIndicators;
            // ToDictionary builds a new dictionary with the same keys and int values, so adding or
            // removing entries on either instance does not affect the other.
            if (0 < count) _dictionaryDivisionInsightIndicators = copyFrom._dictionaryDivisionInsightIndicators.ToDictionary(x => x.Key, x => x.Value);

            count = copyFrom.CountDivisionInsightTracepoints;
            if (0 < count) _dictionaryDivisionInsightTracepoints = copyFrom._dictionaryDivisionInsightTracepoints.ToDictionary(x => x.Key, x => x.Value);

            count = copyFrom.CountFileReferences;
            // File references and file data are carried over value for value without Clone, unlike
            // the authentication dictionaries below, so both instances hold the same value
            // objects.
            if (0 < count) _dictionaryFileReferences = copyFrom._dictionaryFileReferences.ToDictionary(x => x.Key, x => x.Value);

            count = copyFrom.CountFileReferenceData;
            if (0 < count) _dictionaryFileData = copyFrom._dictionaryFileData.ToDictionary(x => x.Key, x => x.Value);

            count = copyFrom.CountAuthenticationUsernamePasswords;
            // Authentication values are cloned and cast back to FeederAuthentication, so the copy
            // holds separate credential objects.
            if (0 < count) _dictionaryAuthenticationUsernamePasswords = copyFrom._dictionaryAuthenticationUsernamePasswords.ToDictionary(x => x.Key, x => (FeederAuthentication)x.Value.Clone());

            count = copyFrom.CountAuthenticationTokens;
            if (0 < count) _dictionaryAuthenticationTokens = copyFrom._dictionaryAuthenticationTokens.ToDictionary(x => x.Key, x => (FeederAuthentication)x.Value.Clone());

            count = (null != copyFrom._listApiRealTimeSummaryRequestHeaders) ? copyFrom._listApiRealTimeSummaryRequestHeaders.Count : 0;
            if (0 < count) _listApiRealTimeSummaryRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(copyFrom._listApiRealTimeSummaryRequestHeaders.Select(x => (FeederAssociatedRequestHeaderFlyweight)x.Clone()));

            count = copyFrom.CountNodeToNodeInfo;
            if (0 < count) _listNodeToNodeInfo = new List<NodeToNodeInfo>(copyFrom._listNodeToNodeInfo.Select(x => (NodeToNodeInfo)x.Clone()));

            // For example, with two node-to-node entries this returns 2 no matter how many headers
            // or dictionary entries were copied; with none it returns 0.
            return count;
        }

        /// <summary>
        /// result starts as true, and each later group is tested only while it is still true, so
        /// the first mismatch makes the answer false. A group whose count on this instance is zero
        /// is skipped and leaves result true, whatever other holds for that group.
        /// </summary>
        private bool CompareCollections(SyntheticNodeTest other)
        {
            var count = CountAlertGroupItems;
            bool result = true;
            // SequenceEqual compares items pairwise in list order using their Equals, so the same
            // items in a different order do not match.
            if (0 < count) result = _listAlertGroupItems.SequenceEqual(other._listAlertGroupItems);

            if (result)
            {
                count = CountApiRealTimeSummaryAlertGroupItems;
                if (0 < count) result = _listApiRealTimeSummaryAlertGroupItems.SequenceEqual(other._listApiRealTimeSummaryAlertGroupItems);
            }

            if (result)
            {
                count = CountRequestHeaders;
                if (0 < count) result = _listRequestHeaders.SequenceEqual(other._listRequestHeaders);
            }

            if (result)
            {
                count = CountCustomTestDataElements;
                if (0 < count) result = _listCustomTestDataElements.SequenceEqual(other._listCustomTestDataElements);
            }

            if (result)
            {
                count = CountDivisionInsightIndicators;
                int value;
                if (0 < count)
                {
                    // SequenceEqual on two dictionaries compares their key/value pairs in
                    // enumeration order; only if that passes does the loop below look up each of
                    // other's keys here and compare the int values.
                    if (_dictionaryDivisionInsightIndicators.SequenceEqual(other._dictionaryDivisionInsightIndicators))
                    {
                        foreach (var d in other._dictionaryDivisionInsightIndicators)
                        {
                            // Each key from other must exist here with an equal value; a missing
                            // key makes TryGetValue return false and ends the loop.
                            result = _dictionaryDivisionInsightIndicators.TryGetValue(d.Key, out value) && d.Value.Equals(value);
                            if (!result) break;
                        }
                    }
                    else result = false;
                }
            }

            if (result)
            {
                count = CountDivisionInsightTracepoints;
                int value;
                if (0 < count)
                {
                    // Tracepoints are checked only by looking up each of other's keys in this
                    // dictionary, with no order comparison first.
                    foreach (var d in other._dictionaryDivisionInsightTracepoints)
                    {
                        result = _dictionaryDivisionInsightTracepoints.TryGetValue(d.Key, out value) && d.Value.Equals(value);
                        if (!result) break;
                    }
                }
            }

            if (result)
            {
                count = CountFileReferences;
                FeederFileReference otherValue;
                if (0 < count)
                {
                    foreach (var d in other._dictionaryFileReferences)
                    {
                        // d comes from other, and otherValue is the entry found here under the
                        // same key; d.Value.Equals decides the match.
                        result = _dictionaryFileReferences.TryGetValue(d.Key, out otherValue) && d.Value.Equals(otherValue);
                        if (!result) break;
                    }
                }
            }

            if (result)
            {
                count = CountAuthenticationUsernamePasswords;
                FeederAuthentication otherValue;
                if (result && 0 < count)
                {
                    // The direction is reversed here: each credential on this instance is looked
                    // up in other, and Equals on other's value decides the match.
                    foreach (var d in _dictionaryAuthenticationUsernamePasswords)
                    {
                        result = other._dictionaryAuthenticationUsernamePasswords.TryGetValue(d.Key, out otherValue) && otherValue.Equals(d.Value);
                        if (!result) break;
                    }
                }
            }

            if (result)
            {
                count = CountAuthenticationTokens;
                FeederAuthentication otherValue;
                if (result && 0 < count)
                {
                    foreach (var d in _dictionaryAuthenticationTokens)
                    {
                        result = other._dictionaryAuthenticationTokens.TryGetValue(d.Key, out otherValue) && otherValue.Equals(d.Value);
                        if (!result) break;
                    }
                }
            }

            if (result)
            {
                count = CountApiRealTimeSummaryRequestHeaders;
                if (0 < count) result = _listApiRealTimeSummaryRequestHeaders.SequenceEqual(other._listApiRealTimeSummaryRequestHeaders);
            }

            // Labels, node-to-node info and proxy configuration are compared through
            // ObjectUtility.Equals with false as the third argument, and without the count guard
            // used above.
            if (result) result = ObjectUtility.Equals(_listLabels, other._listLabels, false);

            if (result) result = ObjectUtility.Equals(_listNodeToNodeInfo, other._listNodeToNodeInfo, false);

            if (result) result = ObjectUtility.Equals(_listProxyConfig, other._listProxyConfig, false);

            return result;
        }

        /// <summary>
        /// Each nested block runs only when the version exceeds its number, so version 12 can reach
        /// the post data format type, additional configuration data, width and height, and stops
        /// there. The monitor-type bit flags already on the instance decide whether the port and
        /// scheduling DNS fields are touched, so _monitorTypeBitFlags must be set before this is
        /// called.
        /// </summary>
        private void RandomizeV10AndUp(IDictionary<string, RandomizeParameter> parameters, byte version)
        {
            if (version > 9)
            {
                if (Interfaces.DataObjects.SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, Interfaces.DataObjects.SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPort))
                {
                    _requestPostDataFormatType = (AvailableTextFormatType)RandomizeUtility.RandomByte(parameters, RandomizeRequestPostDataFormatType);
                }

                if (Interfaces.DataObjects.SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, Interfaces.DataObjects.SyntheticUtility.MonitorTypeBitFlagsAnySyntheticSchedulingDns))
                {
                    AdditionalConfigurationData = RandomizeUtility.RandomString(parameters, RandomizeAdditionalConfigurationData);
                }

                if (version > 10)
                {
                    _width = RandomizeUtility.RandomShort(parameters, RandomizeWidth);
                    _height = RandomizeUtility.RandomShort(parameters, RandomizeHeight);

                    if (version > 12)
                    {
                        _actualRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntime);
                        _actualRuntimeSpanOffset = RandomizeUtility.RandomTimeSpan(parameters, RandomizeActualRuntimeSpanOffset);
                        _runMinutesFrequency = RandomizeUtility.RandomInt(parameters, RandomizeRunMinutesFrequency);

                        if (version > 13)
                        {
                            byte count = RandomizeUtility.RandomByte(parameters, RandomizeCountDivisionInsightIndicators);
                            if (0 < count)
                            {
                                // The capacity is one more than twice the count, for example 7 for
                                // a count of 3. Keys are random strings written through the
                                // indexer, so a repeated key overwrites the earlier entry and the
                                // dictionary can end up with fewer than count items.
                                _dictionaryDivisionInsightIndicators = new Dictionary<string, int>(1 + (2 * count));
                                for (byte i = 0; i < count; i++)
                                {
                                    _dictionaryDivisionInsightIndicators[RandomizeUtility.RandomString(parameters, RandomizeInsightToken)] = RandomizeUtility.RandomInt(parameters, RandomizeInsightId);
                                }
                            }

                            // The count variable is reused here, and tracepoints draw their tokens
                            // and ids from the same RandomizeInsightToken and RandomizeInsightId
                            // parameters as indicators.
                            count = RandomizeUtility.RandomByte(parameters, RandomizeCountDivisionInsightTracepoints);
                            if (0 < count)
                            {
                                _dictionaryDivisionInsightTracepoints = new Dictionary<string, int>(1 + (2 * count));
                                for (byte i = 0; i < count; i++)
                                {
                                    _dictionaryDivisionInsightTracepoints[RandomizeUtility.RandomString(parameters, RandomizeInsightToken)] = RandomizeUtility.RandomInt(parameters, RandomizeInsightId);
                                }
                            }

                            _pingAttempts = RandomizeUtility.RandomShort(parameters, RandomizePingAttempts);
                            _pingBufferSize = RandomizeUtility.RandomShort(parameters, RandomizePingBufferSize);

                            if (version > 14)
                            {
                                _expectedRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeExpectedRuntime);

                                if (version > 16)
                                {
                                    // Math.Max raises any negative random short to zero, so the
                                    // result lies between 0 and short.MaxValue and the cast back
                                    // to short cannot overflow; for example -5 becomes 0 and 40
                                    // stays 40.
                                    _waitForNoRequestOverride = (short)Math.Max(0, RandomizeUtility.RandomShort(parameters, RandomizeWaitForNoRequestOverride));

                                    // certificate data added
                                    if (version > 17)
                                    {
                                        // Certificate data is set only when a random boolean comes
                                        // out true, and then holds the UTF-8 bytes of a random
                                        // string.
                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCertificateData)) CertificateData = System.Text.Encoding.UTF8.GetBytes(RandomizeUtility.RandomString(parameters, RandomizeCertificateData));

                                        // The chain continues only from inside the version > 17
                                        // block, so lower versions never reach the later fields.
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
        /// Continues the version-gated randomization for versions above 20 and hands off to
        /// RandomizeV32AndUp from inside the JsonSizeV6 gate.
        /// </summary>
        private void RandomizeV21AndUp(IDictionary<string, RandomizeParameter> parameters, byte version)
        {
            if (version > 20)
            {
                MaxStepRuntimeSecOverride = RandomizeUtility.RandomShort(parameters, RandomizeMaxStepRuntimeSecOverride);

                if (version > 21)
                {
                    // File references are randomized only for versions 22 through 41. From 42 up
                    // this block is skipped, but the later blocks still run.
                    if (version < 42)
                    {
                        byte count = RandomizeUtility.RandomByte(parameters, RandomizeCountFileReferences);
                        if (0 < count)
                        {
                            _dictionaryFileReferences = new Dictionary<string, FeederFileReference>(1 + (2 * count));
                            FeederFileReference item;
                            for (byte i = 0; i < count; i++)
                            {
                                item = RandomizeUtility.RandomizeObject<FeederFileReference>(parameters);
                                // Each random item is stored under its own ReferenceName, so when
                                // two items share a name only the later one remains.
                                _dictionaryFileReferences[item.ReferenceName] = item;
                            }
                        }
                    }

                    if (version > JsonSizeV2)
                    {
                        ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = RandomizeUtility.RandomByte(parameters, RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlert);

                        // customized format data added
                        if (version > JsonSizeV4)
                        {
                            // Customized format data is filled only when the format type already
                            // on the instance is Customized; this method does not change that
                            // type.
                            if (_apiPostUrlRealTimeFormatType == AvailableApiPostFormatType.Customized) CustomizedFormatData = RandomizeUtility.RandomString(parameters, RandomizeCustomizedFormatData);
                            if (version > JsonSizeV6)
                            {
                                _isUsingCloudStorageOverride = RandomizeUtility.RandomBoolean(parameters, RandomizeIsUsingCloudStorage);
                                // The self-zone fields need a version above 29 on top of the
                                // JsonSizeV6 gate, and RandomizeV32AndUp is called whether or not
                                // that inner block ran.
                                if (version > 29)
                                {
                                    SelfZonePattern = RandomizeUtility.RandomString(parameters, RandomizeSelfZonePattern);
                                    _isSelfZonePatternInRegexFormat = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSelfZonePatternInRegexFormat);
                                    _selfZoneRegexFlags = RandomizeUtility.RandomInt(parameters, RandomizeSelfZoneRegexFlag);
                                }

                                RandomizeV32AndUp(parameters, version);
                            }
                        }
                    }
                }
            }
        }

        #endregion // Support Methods
    }
}

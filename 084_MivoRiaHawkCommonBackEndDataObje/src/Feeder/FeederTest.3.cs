/*
 * Computes the scheduling math for feeder tests and serializes a test to JSON. The math covers
 * report-window alignment, per-test start offsets, run-frequency divisors, interval counts since
 * the start of the week, and round-robin choice of synthetic locations. GetRoundRobinIntervals
 * builds on GetRunFrequencyDivisor, and both branch on IsRunMinutesMinuteBased. Bulk-plus tests
 * skip the minute-based branches and work in raw milliseconds. The static helpers read only their
 * arguments and the offset tables; Write reads the instance fields and calls EncryptUserName when
 * the user name is stored encrypted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /*
      this object is serialized in tens of thousands of bulk queue jobs of each type per hour
      be conscious of the practical implications of adding, mutating existing or removing
      serializable properties, and avoid anything that dramatically inflates the size of the
      overall serialized object in memory (we do not want this object ballooning in memory)
    */
    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>,
        IFeederTest, IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings, IHasBulkUrls,
        IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations,
        ITestAuthenticationSettings, IAssociatedAdvancedSettings
    {
        /* ===== PUBLIC METHODS ===== */

        public static byte[] EncryptUserName(string userName, byte[] key, bool doNotRaiseExceptions = true,
            string objectType = null, long objectId = 0)
        {
            // Returns null when the user name is null or empty, when the key is null, or when
            // encryption throws. A thrown exception is logged and swallowed rather than
            // propagated. objectType and objectId only label the log entry, and objectType falls
            // back to "object" when null.
            byte[] result = null;
            if (!string.IsNullOrEmpty(userName) && key != null)
            {
                try
                {
                    result = SyntheticNodeTest.EncryptSymmetricRinjdael.EncryptWithExistingKey(userName, key,
                        doNotRaiseExceptions);
                }
                catch (Exception ex)
                {
                    // The null-conditional call means nothing is logged when no logger instance is
                    // set, yet the exception is still swallowed.
                    LoggerSingleton.ILog?.Error(@"{0} - {1} ({2}={3})
{4}", ex.GetType().Name, ex.Message, objectType ?? "object", objectId, ex.StackTrace);
                }
            }

            return result;
        }

        public override object Clone()
        {
            // Copies through the copy constructor, so a clone carries whatever state that
            // constructor copies.
            return new FeederTest(this);
        }

        public static string DecryptUserName(byte[] value, byte[] key)
        {
            // Unlike EncryptUserName, this method does not check for a null value or key before
            // calling the decryptor.
            return SyntheticNodeTest.EncryptSymmetricRinjdael.DecryptString(value, key);
        }

        public static long[] CreateAvailableUtilizeSettingTypeArray()
        {
            // A new array is built on every call, so callers may modify it freely. It holds the
            // three setting types as long values.
            return new[]
            {
                (long)AvailableUtilizeSettingType.ThisTestOnly, (long)AvailableUtilizeSettingType.Unspecified,
                (long)AvailableUtilizeSettingType.EntireAccount,
            };
        }

        /// <summary>
        /// Divides the run interval in seconds by the location count. For example, 60000 ms over 4
        /// locations gives 15 seconds. A count of zero gives double division by zero, which yields
        /// infinity (or NaN when runMSecs is also zero) rather than an exception.
        /// </summary>
        public static double GetAdditionalSecondsSpreadFactor(long runMSecs, int countSyntheticLocations)
        {
            //time = 60 / # nodes
            return runMSecs / (1000d * countSyntheticLocations);
        }

        public static bool DetermineReportWindowAgainstRunMSecs(DateTime utcTimestamp, long runMSecs,
            long runMinuteBitFlags, out DateTime utcReportWindowTime, bool isBulkPlus, bool doRunMinutesCheck = false)
        {
            // Bulk-plus windows are whole multiples of runMSecs counted from Sunday 00:00 of the
            // timestamp's week. For example, a 2-hour interval (7,200,000 ms) with a Monday 03:30
            // timestamp gives 99,000,000 ms elapsed. That leaves a remainder of 5,400,000, so the
            // window is 93,600,000 ms after the week start, which is Monday 02:00.
            if (isBulkPlus)
            {
                DateTime utcDateWeekStarts = utcTimestamp.Date.AddDays(-(int)utcTimestamp.DayOfWeek);
                long msSinceStartOfWeek = (long)(utcTimestamp - utcDateWeekStarts).TotalMilliseconds;
                utcReportWindowTime = utcDateWeekStarts.AddMilliseconds(msSinceStartOfWeek - (msSinceStartOfWeek % runMSecs));
            }
            else
            {
                int countRunMinutes =
                    (int)FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);

                if (IsRunMinutesMinuteBased(runMSecs))
                {
                    // Floors the minute to a multiple of the run interval. For example, a
                    // 15-minute interval at 10:47 gives floor(47/15)*15 = 45, so the window is
                    // 10:45. An interval of 1 keeps the minute as is.
                    int normalizedMinute = 1 == countRunMinutes ? utcTimestamp.Minute : ((int)Math.Floor(utcTimestamp.Minute / (double)countRunMinutes) * countRunMinutes);
                    // With the check enabled, bit normalizedMinute of runMinuteBitFlags must be
                    // set. For example, minute 45 tests mask 1L << 45. When the bit is clear, the
                    // MinValue sentinel makes the method return false.
                    if (doRunMinutesCheck && 0 == ((1L << normalizedMinute) & runMinuteBitFlags))
                    {
                        utcReportWindowTime = DateTime.MinValue; // leave it for the next 1 minute cycle
                    }
                    else
                    {
                        utcReportWindowTime =
                            utcTimestamp.Date.AddHours(
                                utcTimestamp.Hour).AddMinutes(normalizedMinute);
                    }
                }
                else if (countRunMinutes == (int)RunMinutes.EveryHour)
                {
                    // Hourly tests align to the top of the current hour.
                    utcReportWindowTime = utcTimestamp.Date.AddHours(utcTimestamp.Hour);
                }
                else //2h, 3h, 4h, 6h, or 12h
                {
                    // Converts the run minutes to whole hours and floors the hour to a multiple of
                    // that. For example, 360 minutes gives t = 6, and hour 14 gives floor(14/6)*6
                    // = 12, so the window is 12:00 that day.
                    int t = (int)Math.Round(countRunMinutes / 60d, 0);
                    int normalizedHour = (int)Math.Floor(utcTimestamp.Hour / (double)t) * t;
                    utcReportWindowTime = utcTimestamp.Date.AddHours(normalizedHour);
                }
            }

            // False only in the minute-based branch when the run-minute bit check rejects the
            // minute. The other branches always produce a real time.
            return !utcReportWindowTime.Equals(DateTime.MinValue);
        }

        public static DateTime GetNextExpectedRunTime(DateTime utcMatch, long runMSecs, long testId,
            bool spreadEvenly, byte roundRobinAmount, bool isBulkPlus)
        {
            // Bulk-plus tests skip every offset and return utcMatch unchanged.
            DateTime nextExpectedRun = utcMatch;
            if (!isBulkPlus)
            {
                RunMinutes runMinutes = FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);
                // Fixed offset tables apply when round robin is off (amount 0) or spreading is
                // disabled. Otherwise the else branch derives the offset arithmetically.
                if (0 == roundRobinAmount || !spreadEvenly)
                {
                    /* Where a pattern has more than one test, we spread running of tests so as to balance load on the QRoulette processes and task server.
                        ie. if a test runs once every 30 minutes, offset that test by 1 or 2 minutes (dependent upon the test id).
                        if a test runs once every hour, offset that test by 1 - 5 minutes (dependent upon the test id).
                        if a test is running more than once an hour, don't bother with offsetting them therefore
                        - if the group has more than one frequency, each will start at the top of the hour
                        - if the group has one frequency, tests will execute order spread evenly over the hour
                    */
                    switch (runMinutes)
                    {
                        case RunMinutes.EveryFiveMinutes:
                            // Each table is indexed by testId modulo a fixed size, so tests with
                            // the same remainder share an offset. For example, test 17 on a
                            // 5-minute schedule uses entry 2.
                            nextExpectedRun = nextExpectedRun.AddMinutes(Offset5MinuteTestsByMinute[testId % 5]);
                            break;
                        case RunMinutes.EveryTenMinutes:
                            nextExpectedRun = nextExpectedRun.AddMinutes(Offset10MinuteTestsByMinute[testId % 10]);
                            break;
                        case RunMinutes.EveryFifteenMinutes:
                            nextExpectedRun = nextExpectedRun.AddMinutes(Offset15MinuteTestsByMinute[testId % 15]);
                            break;
                        case RunMinutes.EveryTwentyMinutes:
                            nextExpectedRun = nextExpectedRun.AddMinutes(Offset20MinuteTestsByMinute[testId % 20]);
                            break;
                        case RunMinutes.EveryThirtyMinutes:
                            nextExpectedRun = nextExpectedRun.AddMinutes(Offset30MinuteTestsByMinute[testId % 30]);
                            break;
                        case RunMinutes.EveryFourMinutes:
                            nextExpectedRun = nextExpectedRun.AddMinutes(Offset4MinuteTestsByMinute[testId % 4]);
                            break;
                        case RunMinutes.EveryThreeMinutes:
                            // Sub-5-minute schedules offset in seconds rather than minutes, and
                            // use their own table sizes (6 or 12) as the modulus.
                            nextExpectedRun = nextExpectedRun.AddSeconds(Offset3MinuteTestsBySecond[testId % 6]);
                            break;
                        case RunMinutes.EveryTwoMinutes:
                            nextExpectedRun = nextExpectedRun.AddSeconds(Offset2MinuteTestsBySecond[testId % 12]);
                            break;
                        case RunMinutes.EveryMinute:
                            nextExpectedRun = nextExpectedRun.AddSeconds(Offset1MinuteTestsBySecond[testId % 6]);
                            break;
                        default:
                            // Hourly and longer schedules first take a minute offset from the
                            // 60-entry hourly table.
                            nextExpectedRun = nextExpectedRun.AddMinutes(Offset1HourTestsByMinute[testId % 60]);
                            //2h, 3h, 4h, 6h, or 12h
                            if (runMinutes != RunMinutes.EveryHour)
                            {
                                // Multi-hour schedules also shift by whole hours. For example, a
                                // 6-hour schedule (360 minutes, rounding to 6) with test 14 adds
                                // 14 % 6 = 2 hours on top of the minute offset. Math.Max keeps the
                                // modulus at least 1.
                                nextExpectedRun = nextExpectedRun.AddHours(testId % Math.Max(1, (int)Math.Round((int)runMinutes / 60d, 0)));
                            }

                            break;
                    }
                }
                else
                {
                    // if "Spread evenly" is failing to calculate nextExpectedRunTime correctly.
                    if (runMinutes == RunMinutes.NotSpecified)
                    {
                        // Without this substitution, NotSpecified would feed its own enum value
                        // into the division below.
                        runMinutes = RunMinutes.EveryHour;
                    }

                    // Splits the interval into roundRobinAmount slots and offsets by testId modulo
                    // the slot length in minutes. For example, 60 minutes with an amount of 4
                    // gives 15, and test 37 starts 37 % 15 = 7 minutes late. Math.Max stops a zero
                    // modulus when the amount exceeds the interval.
                    nextExpectedRun =
                        nextExpectedRun.AddMinutes(testId %
                                                   Math.Max(1,
                                                       (int)Math.Round((int)runMinutes /
                                                                       (double)roundRobinAmount)));
                }
            }

            return nextExpectedRun;
        }

        public static double GetRunFrequencyDivisor(long runMSecs, long runMinuteBitFlags, bool isBulkPlus,
            out bool isRunMinutesMinuteBased)
        {
            // The default of 1 stays for hourly tests, which fall through every branch below. This
            // means GetRoundRobinIntervals counts one interval per hour for them.
            double runFrequency = 1;
            if (isBulkPlus)
            {
                isRunMinutesMinuteBased = false;
                // For bulk plus, the divisor is the raw millisecond interval, and
                // GetRoundRobinIntervals divides milliseconds by it.
                runFrequency = runMSecs;
            }
            else
            {
                RunMinutes runMinutes = FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);
                isRunMinutesMinuteBased = IsRunMinutesMinuteBased(runMSecs);
                if (isRunMinutesMinuteBased)
                {
                    switch (runMinutes)
                    {
                        case RunMinutes.EveryFiveMinutes:
                            int countUsed = 0;
                            if (runMinuteBitFlags ==
                                37191016277640225) //forceduniformdistribution of 5 minutes between 12 minute cycles
                            {
                                // For the flag value named in the comment, the divisor is the
                                // interval itself, as if every 5-minute slot ran.
                                runFrequency = (int)runMinutes;
                            }
                            else
                            {
                                // Tests bits 0, 5, 10, …, 55, one per 5-minute slot in the hour,
                                // over 12 iterations.
                                for (long mask = 1, i = 0; i < 12; i++, mask <<= 5)
                                {
                                    if (0 < (runMinuteBitFlags & mask))
                                    {
                                        countUsed++;
                                    }
                                }

                                // The hour is divided among the slots actually used. For example,
                                // bits 0 and 30 set gives 60/2 = 30. No set bits gives 60, which
                                // is one interval per hour.
                                runFrequency = 0 == countUsed ? 60 : 60d / countUsed;
                            }

                            break;
                        case RunMinutes.EveryMinute:
                            int minutetCountUsed = 0;
                            // This exact flag value short-circuits to a divisor of 1 and skips the
                            // 60-bit count below.
                            if (runMinuteBitFlags == 1152921504606846975)
                            {
                                runFrequency = 1;
                            }
                            else
                            {
                                // Counts bits 0 through 59, one per minute of the hour.
                                for (long mask = 1, i = 0; i < 60; i++, mask <<= 1)
                                {
                                    if (0 < (runMinuteBitFlags & mask))
                                    {
                                        minutetCountUsed++;
                                    }
                                }

                                // For example, 15 set bits gives a divisor of 60/15 = 4. No set
                                // bits falls back to 60.
                                runFrequency = 0 == minutetCountUsed ? 60 : 60d / minutetCountUsed;
                            }
                            break;
                        default:
                            // Other sub-hour schedules divide by their interval length in minutes.
                            runFrequency = (int)runMinutes; //hour check will apply the runminuteflags
                            break;
                    }
                }
                else if (runMinutes != RunMinutes.EveryHour)
                {
                    // Multi-hour schedules divide by the interval in hours. For example, 360
                    // minutes gives 6.
                    runFrequency = Math.Round((int)runMinutes / 60d, 0);
                }
            }

            return runFrequency;
        }

        public static int GetRoundRobinIntervals(DateTime utcReportWindowTime, long runMilliseconds,
            long runMinuteBitFlags, bool isBulkPlus)
        {
            int roundRobinIntervals = 0;

            // Intervals count from Sunday 00:00 of the window's week, the same origin the
            // bulk-plus branch of DetermineReportWindowAgainstRunMSecs uses.
            DateTime utcDateWeekStarts = utcReportWindowTime.Date.AddDays(-(int)utcReportWindowTime.DayOfWeek);
            TimeSpan span = utcReportWindowTime - utcDateWeekStarts;

            bool isRunMinutesMinuteBased;
            // The out flag chooses the time unit below so it matches the unit of the divisor.
            double runFrequencyDivisor = GetRunFrequencyDivisor(runMilliseconds, runMinuteBitFlags, isBulkPlus,
                out isRunMinutesMinuteBased);
            // For example, an hourly test at Monday 02:00 gives 26 hours / 1 = 26. A 6-hour test
            // at Monday 00:00 gives 24/6 = 4. A 15-minute test at Sunday 01:30 gives 90/15 = 6.
            if (isBulkPlus)
                roundRobinIntervals = (int)Math.Round(span.TotalMilliseconds / runFrequencyDivisor, 0);
            else if (isRunMinutesMinuteBased)
                roundRobinIntervals = (int)Math.Round(span.TotalMinutes / runFrequencyDivisor, 0);
            else
                roundRobinIntervals = (int)Math.Round(span.TotalHours / runFrequencyDivisor, 0);


            return roundRobinIntervals;
        }

        public static bool IsExpiredTest(FeederTest feederTest, DateTime utcNow)
        {
            // A null or inactive test counts as expired without checking its end time.
            bool returnValue = null == feederTest || !feederTest.IsActive;
            if (!returnValue)
            {
                DateTime endTime = feederTest.EndTime;
                // MinValue means no end time was set. Otherwise the test expires once its end time
                // is at or before utcNow.
                returnValue = !endTime.Equals(DateTime.MinValue) && endTime <= utcNow;
            }

            return returnValue;
        }


        public static bool IsRunMinutesMinuteBased(long runMSecs)
        {
            // Compares against the EveryHour value scaled from minutes to milliseconds, so
            // anything shorter than that counts as minute-based.
            return runMSecs < (int)RunMinutes.EveryHour * 1000L * 60;
        }
        
        public static bool IsTargetingSyntheticLocationByRoundRobin(int intervals, short syntheticLocationId,
            long testId, int roundRobinAmount, IDictionary<short, int> dictionarySyntheticLocationIds,
            ref int? roundRobinIntervalIndex)
        {
            bool isTargetingByRoundRobin = false;
            // The dictionary values are node positions. An absent location or an empty or null
            // dictionary means the location is not targeted.
            if (dictionarySyntheticLocationIds?.Count > 0 &&
                dictionarySyntheticLocationIds.TryGetValue(syntheticLocationId, out int nodeIndex))
            {
                // The window of roundRobinAmount consecutive positions starts at a point that
                // moves by roundRobinAmount each interval and is shifted by testId. For example,
                // with 5 locations, an amount of 2, 7 intervals and test 3, the window starts at
                // (14+3) % 5 = 2 and ends at 3.
                int firstIndex = (int)(roundRobinAmount * intervals + testId) % dictionarySyntheticLocationIds.Count;
                int lastIndex = firstIndex + (roundRobinAmount - 1);
                // A window that fits inside the positions is checked as a plain range. In the
                // example above, node position 3 is targeted and gets interval index 1.
                if (lastIndex < dictionarySyntheticLocationIds.Count)
                {
                    isTargetingByRoundRobin = firstIndex <= nodeIndex && !(lastIndex < nodeIndex);
                    if (isTargetingByRoundRobin)
                    {
                        roundRobinIntervalIndex = nodeIndex - firstIndex;
                    }
                }
                else
                {
                    // The window wraps past the end. For example, with 5 locations, an amount of 3
                    // and a start at 4, the end becomes 6 - 5 = 1, so positions 4, 0 and 1 are
                    // targeted.
                    lastIndex -= dictionarySyntheticLocationIds.Count;
                    if (firstIndex <= nodeIndex)
                    {
                        isTargetingByRoundRobin = true;
                        roundRobinIntervalIndex = nodeIndex - firstIndex;
                    }
                    else if (!(lastIndex < nodeIndex))
                    {
                        isTargetingByRoundRobin = true;
                        // Wrapped positions get an index that continues past the end. In the
                        // example above, position 0 gets index 0 + 5 - 4 = 1, and position 4 gets
                        // index 0.
                        roundRobinIntervalIndex = nodeIndex + dictionarySyntheticLocationIds.Count - firstIndex;
                    }
                }
            }

            // roundRobinIntervalIndex is written only when the result is true. Otherwise the
            // caller's value is left untouched.
            return isTargetingByRoundRobin;
        }

        /* ===== PRIVATE METHODS ===== */
        private static bool CompareEqualLengthLists<T>(int count, IList<T> ours, IList<T> others)
            where T : IEquatable<T>
        {
            /* interior lists must be of equal length, or we exit with false anyway */
            bool result = true;
            // The caller supplies count and must ensure both lists have at least that many items.
            // A count of zero compares nothing and returns true.
            if (0 < count)
            {
                for (int i = 0; i < count; i++)
                {
                    T ours1 = ours[i];
                    T others1 = others[i];

                    // Stops at the first unequal pair, so the result reflects only the elements up
                    // to that point.
                    result = ours1.Equals(others1);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        public static bool HasCrossLevelTestFlag(int crossLevelTestBitFlags,
            AvailableCrossLevelTestFlag flag)
        {
            // Converts the enum to its byte value and defers to the byte overload.
            return HasCrossLevelTestFlag(crossLevelTestBitFlags, (byte)flag);
        }

        public static bool HasCrossLevelTestFlag(int crossLevelTestBitFlags, byte flag)
        {
            // The flag is a 1-based bit position. Flag 3 tests mask 4, and flag 0 always returns
            // false.
            return 0 < flag && 0 < (crossLevelTestBitFlags & (1 << (flag - 1)));
        }

        public static bool IsTestTypeBulkAny(AvailableTestType testType)
        {
            // True for both bulk HTTP variants.
            return testType == AvailableTestType.BulkHttp || testType == AvailableTestType.BulkHttpPlus;
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder serializationBuilder = new JsonSerializationBuilder(writer);
            // The builder and the base class both write into the same dictionary, so base entries
            // come first, followed by this class's entries.
            base.Write(writer);

            serializationBuilder
            .AddEntry(JsonKeyAdditionalConfigurationData, _additionalConfigurationData)
            .AddEntry(JsonKeyApiPostUrlRealTime, _apiPostUrlRealTime)
            .AddEntry(JsonKeyApiPostUrlRealTimeFormatType, (long)_apiPostUrlRealTimeFormatType, (long)AvailableApiPostFormatType.NotSpecified)
            .AddEntry(JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert, _apiPostUrlRealTimeNumOfAttemptsBeforeAlert)
            .AddEntry(JsonKeyApiPushTemplateRealTimeId, _apiPushTemplateRealTimeId)
            .AddEntry(JsonKeyApiTransactionScriptType, (long?)_apiTransactionScriptType)
            .AddEntry(JsonKeyApplicationVersionId, _applicationVersionId)
            .AddEntry(JsonKeyApplicationVersionType, (long?)_applicationVersionType)
            .AddEntry(JsonKeyAuthenticationMethodTypeId, _authenticationMethodTypeId)
            .AddEntry(JsonKeyAuthenticationPassword, _authenticationPassword)
            .AddEntry(JsonKeyAuthenticationPasswordKey, _authenticationPasswordKey)
            .AddEntry(JsonKeyCaptureSnapshotFilmStripFreq, _captureSnapshotFilmStripFreq)
            .AddEntry("C", _certificateData)
            .AddEntry(JsonKeyCertificateIsActive, CertificateIsActive)
            .AddEntry(JsonKeyCertificateThumbprint, _certificateThumbprint)
            .AddEntry(JsonKeyCrossLevelTestBitFlags, _crossLevelTestBitFlags)
            .AddEntry(JsonKeyContinuousFrequencyMSec, ContinuousFrequencyMSec)
            .AddEntry(JsonKeyDataWebhookPushApiEndpointId, DataWebhookPushApiEndpointId)
            .AddEntryAsList<short, bool>(JsonKeyDictionarySyntheticLocationIds, _dictionarySyntheticLocationIds)
            .AddEntry(JsonKeyDisplayTestType, (long)_displayTestType,
                (long)AvailableDisplayTestType.NotSpecified)
            .AddEntry(JsonKeyDnsQueryAttempts, DnsQueryAttempts)
            .AddEntry(JsonKeyDnsQueryTimeout, DnsQueryTimeout)
            .AddEntry(JsonKeyDnsQueryTypeId, _dnsQueryTypeId)
            .AddEntry(JsonKeyDscpValue, _dscpValue)
            .AddEntry(JsonKeyEcnValue, _ecnValue)
            .AddEntry(JsonKeyEmulatedPlusUserAgentType, _emulatedPlusUserAgentType)
            .AddEntry(JsonKeyEndTime, _endTime)
            .AddEntry(JsonKeyFileReferenceId, _fileReferenceId)
            .AddEntry(JsonKeyFtpTestBitFlags, _ftpTestBitFlags)
            .AddEntry("F", _ftpTestUploadFileSize)
            .AddEntry("H", _height)
            .AddEntry(JsonKeyHttpMethodTypeId, _httpMethodTypeId)
            .AddEntry(JsonKeyHttpSettings, HttpSettingsId)
            .AddEntry(JsonKeyIsSelfZonePatternInRegexFormat, _isSelfZonePatternInRegexFormat)
            .AddEntry(JsonKeyLastHopProbeCount, _lastHopProbeCount)
            .AddEntry(JsonKeyListAuthenticationIds, _listAuthenticationIds)
            .AddEntry(JsonKeyListProxyConfigIds, _listProxyConfigIds)
            .AddEntry(JsonKeyListCustomTestDataElementIds, _listCustomTestDataElementIds)
            .AddEntry(JsonKeyListRequestHeaders, _listRequestHeaders)
            .AddEntry(JsonKeyListSyntheticLocationGroupIds, _listSyntheticLocationGroupIds)
            .AddEntry(JsonKeyListTargetedPopulationIds, _listTargetedPopulationIds)
            .AddEntry(JsonKeyPingsPerHop, _pingsPerHop)
            .AddEntry(JsonKeyPlaybackTime, PlaybackTime)
            .AddEntry(JsonKeyMaintenanceScheduleId, _maintenanceScheduleId)
            .AddEntry("M", _maxStepRuntimeSecOverride)
            .AddEntry(JsonKeyMiniHarGzip, _miniHarGzip)
            .AddEntry(JsonKeyPingAttempts, _pingAttempts)
            .AddEntry(JsonKeyPingBufferSize, _pingBufferSize)
            .AddEntry(JsonKeyPingOverride, _pingOverride)
            .AddEntry(JsonKeyPublicKeyThumbprint, _publicKeyThumbprint)
            .AddEntry(JsonKeyPublishMessage, _publishMessage)
            .AddEntry(JsonKeyPublishTopic, _publishTopic)
            .AddEntry(JsonKeyRealUserUrl, _realUserUrl)
            .AddEntry(JsonKeyRequestPostData, _requestPostData)
            .AddEntry("R", (long)_requestPostDataFormatType, (long)AvailableTextFormatType.NotSpecified)
            .AddEntry(JsonKeyRoundRobinAmount, _roundRobinAmount)
            .AddEntry(JsonKeyRoundRobinType, (long)_roundRobinType)
            .AddEntry(JsonKeyRunMinuteBitFlags, _runMinuteBitFlags)
            .AddEntry(JsonKeySelfZonePattern, _selfZonePattern)
            .AddEntry("S", _selfZoneRegexFlags)
            .AddEntry(JsonKeyStartTime, _startTime)
            .AddEntry(JsonKeySubscribeTopic, _subscribeTopic)
            .AddEntry(JsonKeyTestBitFlags, _testBitFlags)
            .AddEntry(JsonKeyTestScheduleId, _testScheduleId)
            .AddEntry(JsonKeyTestTypeId, _testTypeId)
            .AddEntry(JsonKeyTestVersion, _testVersion, (byte)1)
            .AddEntry(JsonKeyThresholdForContinuousFailingHops, _thresholdForContinuousFailingHops)
            .AddEntry("U", _url)
            .AddEntry(JsonKeyUtilizeCustomTestDataSettingTypeId, _utilizeCustomTestDataSettingTypeId)
            .AddEntry(JsonKeyUtilizeAdvancedSettingTypeId, _utilizeAdvancedSettingTypeId)
            .AddEntry(JsonKeyUtilizeRequestSettingTypeId, _utilizeRequestSettingTypeId)
            .AddEntry(JsonKeyUtilizeScheduleSettingTypeId, _utilizeScheduleSettingTypeId)
            .AddEntry(JsonKeyVersionFull, _versionFull)
            .AddEntry(JsonKeyWaitForNoRequestOverride, _waitForNoRequestOverride)
            .AddEntry("W", _width)
            .AddEntry(JsonKeyListBulkUrls, _listBulkUrls);

            // Only one of the two user-name keys is written. In the encrypted case, the name is
            // re-encrypted with the stored key. Passing false asks the encryptor to raise errors,
            // which EncryptUserName logs under the "test" label and this test's Id before yielding
            // null.
            if (_hasEncryptedUserName)
                serializationBuilder.AddEntry(JsonKeyAuthenticationEncryptedUserName,
                    EncryptUserName(AuthenticationUserName, AuthenticationPasswordKey, false, "test", Id));
            else
                serializationBuilder.AddEntry(JsonKeyAuthenticationUserName, _authenticationUserName);
        }
    }
}

/*
 * Supplies the timing and serialization logic for a feeder test, mostly as static helpers that
 * take the run interval in milliseconds and an isBulkPlus switch. Bulk-plus tests are measured in
 * raw milliseconds from the start of the week, and other tests are measured in minute or hour
 * slots from the interval's numeric value. GetRoundRobinIntervals calls GetRunFrequencyDivisor to
 * count how many run slots have passed since the week began. That count feeds
 * IsTargetingSyntheticLocationByRoundRobin, which decides whether a location is in the current
 * round-robin window. Write adds this class's fields after the base entries and stores the user
 * name in either encrypted or plain form.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.DataObjects;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.BackEndDataObjects.Job;
using MivoRia.Hawk.Common.Interfaces.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederTest
        : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings
        , IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations
        , ITestAuthenticationSettings, IAssociatedAdvancedSettings
    {
        #region Public static methods
        /// <summary>
        /// Utility method to determine whether the test is running minute-based
        /// versus hourly
        /// </summary>
        /// <param name="runMSecs"></param>
        /// <returns>true if minute-based run time; false if hourly run time</returns>
        public static bool IsRunMinutesMinuteBased(long runMSecs)
        {
            // Anything under one hour is minute-based: 1,800,000 ms is 0.5 h and returns true,
            // while 3,600,000 ms is exactly 1 h and returns false, so a sixty-minute interval
            // counts as hourly.
            return TimeSpan.FromMilliseconds(runMSecs).TotalHours < 1;
        }
        /// <summary>
        /// Utility method to determine if the snapshot's time would fall within the current
        /// test -- based on the test's configuration
        /// </summary>
        /// <param name="utcTimestamp">DateTime to determine if it falls within the current test</param>
        /// <param name="runMSecs"></param>
        /// <param name="runMinuteBitFlags"></param>
        /// <param name="utcReportWindowTime"></param>
        /// <returns></returns>
        public static bool DetermineReportWindowAgainstRunMSecs
            (DateTime utcTimestamp, long runMSecs, long runMinuteBitFlags, out DateTime utcReportWindowTime
            , bool isBulkPlus, bool doRunMinutesCheck = false)
        {
            // Bulk-plus windows are aligned to Sunday 00:00 of the timestamp's week, because
            // DayOfWeek.Sunday is 0. The elapsed milliseconds are then floored to a multiple of
            // runMSecs. For example, Wednesday 10:07 with 900,000 ms gives 295,620,000 ms elapsed
            // and a remainder of 420,000, so the window is Wednesday 10:00.
            if (isBulkPlus)
            {
                DateTime utcReportWeekFirstDay = utcTimestamp.Date.AddDays(-1 * (int)utcTimestamp.DayOfWeek); // Day, but at UTC time
                long totalRunMSecs = (long)(utcTimestamp - utcReportWeekFirstDay).TotalMilliseconds;
                utcReportWindowTime = utcReportWeekFirstDay.AddMilliseconds(totalRunMSecs - (totalRunMSecs % runMSecs));
            }
            else
            {
                int runMinutes = (int)FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);
                if (IsRunMinutesMinuteBased(runMSecs))
                {
                    // A one-minute interval keeps the exact minute; other intervals floor to a
                    // multiple of the interval, so 10:37 with a 15-minute interval gives offset 30
                    // and a window of 10:30.
                    int minuteOffset =
                        runMinutes == 1
                        ? utcTimestamp.Minute
                        : (int)Math.Floor((double)utcTimestamp.Minute / runMinutes) * runMinutes;
                    // When the check is requested, bit minuteOffset of runMinuteBitFlags must be
                    // set (offset 30 tests bit 30). Otherwise the window becomes the MinValue
                    // sentinel that the return statement turns into false.
                    if (!doRunMinutesCheck || (0 < ((1L << minuteOffset) & runMinuteBitFlags)))
                    {
                        utcReportWindowTime = utcTimestamp.Date.AddHours(utcTimestamp.Hour).AddMinutes(minuteOffset);
                    }
                    else
                    {
                        utcReportWindowTime = DateTime.MinValue;
                    }
                }
                else // hour-based
                {
                    // Hour-based intervals that are not exactly sixty minutes fall through to
                    // block alignment from midnight.
                    if ((int)RunMinutes.SixtyMinuteInterval == runMinutes)
                    {
                        utcReportWindowTime = utcTimestamp.Date.AddHours(utcTimestamp.Hour);
                    }
                    else
                    {
                        // The interval is rounded to whole hours and the hour is floored to a
                        // multiple of it. An interval value of 180 gives 3-hour blocks, so 14:xx
                        // aligns to 12:00.
                        int hourOffset =
                            (int)Math.Floor((double)utcTimestamp.Hour / (int)Math.Round(runMinutes / 60d, 0))
                            * (int)Math.Round(runMinutes / 60d, 0);
                        utcReportWindowTime = utcTimestamp.Date.AddHours(hourOffset);
                    }
                }
            }

            // A MinValue window, such as the one set by a rejected run-minute check, is reported
            // as not falling in a run window.
            return !utcReportWindowTime.Equals(DateTime.MinValue);
        }
        /// <summary>
        /// Determines next expected run time
        /// </summary>
        /// <param name="runMSecs">How frequently the test runs</param>
        /// <param name="testId"></param>
        /// <param name="spreadEvenly"></param>
        /// <param name="roundRobinAmount"></param>
        /// <returns></returns>
        public static DateTime GetNextExpectedRunTime(DateTime utcMatch, long runMSecs, long testId, bool spreadEvenly, byte roundRobinAmount, bool isBulkPlus)
        {
            // Bulk-plus tests return utcMatch unchanged; only other tests get a stagger offset.
            DateTime dateNextRunUtc = utcMatch;
            if (!isBulkPlus)
            {
                RunMinutes runMinutes = FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);

                // Without round robin, or when spreading is off, each test is staggered by a table
                // offset chosen by testId modulo the table size. This spreads tests that share an
                // interval across it instead of starting them all on the boundary.
                if (0 == roundRobinAmount
                    || !spreadEvenly)
                {
                    switch (runMinutes)
                    {
                        case RunMinutes.FiveMinuteInterval:
                            dateNextRunUtc = dateNextRunUtc.AddMinutes(FeederTest.Offset5MinuteTestsByMinute[testId % 5]);
                            break;
                        case RunMinutes.TenMinuteInterval:
                            dateNextRunUtc = dateNextRunUtc.AddMinutes(FeederTest.Offset10MinuteTestsByMinute[testId % 10]);
                            break;
                        case RunMinutes.FifteenMinuteInterval:
                            dateNextRunUtc = dateNextRunUtc.AddMinutes(FeederTest.Offset15MinuteTestsByMinute[testId % 15]);
                            break;
                        case RunMinutes.TwentyMinuteInterval:
                            dateNextRunUtc = dateNextRunUtc.AddMinutes(FeederTest.Offset20MinuteTestsByMinute[testId % 20]);
                            break;
                        case RunMinutes.ThirtyMinuteInterval:
                            dateNextRunUtc = dateNextRunUtc.AddMinutes(FeederTest.Offset30MinuteTestsByMinute[testId % 30]);
                            break;
                        case RunMinutes.FourMinuteInterval:
                            dateNextRunUtc = dateNextRunUtc.AddMinutes(FeederTest.Offset4MinuteTestsByMinute[testId % 4]);
                            break;
                        // Intervals of three minutes or less use second-based tables, with 6, 12
                        // and 6 entries for three, two and one minute, instead of minute-based
                        // ones.
                        case RunMinutes.ThreeMinuteInterval:
                            dateNextRunUtc = dateNextRunUtc.AddSeconds(FeederTest.Offset3MinuteTestsBySecond[testId % 6]);
                            break;
                        case RunMinutes.TwoMinuteInterval:
                            dateNextRunUtc = dateNextRunUtc.AddSeconds(FeederTest.Offset2MinuteTestsBySecond[testId % 12]);
                            break;
                        case RunMinutes.OneMinuteInterval:
                            dateNextRunUtc = dateNextRunUtc.AddSeconds(FeederTest.Offset1MinuteTestsBySecond[testId % 6]);
                            break;
                        default:
                            // The default case covers hourly and multi-hour intervals and first
                            // applies the 60-entry minute table.
                            dateNextRunUtc = dateNextRunUtc.AddMinutes(FeederTest.Offset1HourTestsByMinute[testId % 60]);
                            // Multi-hour intervals also shift by testId modulo the whole hour
                            // count. With a value of 240 (4 hours), testId 10 adds 2 hours.
                            // Math.Max keeps the modulus at least 1 when rounding gives 0.
                            if (RunMinutes.SixtyMinuteInterval != runMinutes)
                            {
                                dateNextRunUtc = dateNextRunUtc.AddHours(testId % Math.Max(1, (int)Math.Round((int)runMinutes / 60d, 0)));
                            }
                            break;
                    }
                }
                else
                {
                    if (RunMinutes.Hourly == runMinutes) // If using Round Robin, then set it to once per hour
                    {
                        // The substitution makes the division below use the sixty-minute value
                        // instead of the Hourly enum value.
                        runMinutes = RunMinutes.SixtyMinuteInterval;
                    }
                    // The round-robin stagger is testId modulo the interval divided by
                    // roundRobinAmount, in minutes. With an interval value of 60 and an amount of
                    // 4, the divisor is 15, so testId 37 is shifted by 7 minutes. Math.Max
                    // prevents a zero modulus.
                    dateNextRunUtc = dateNextRunUtc.AddMinutes(testId % Math.Max(1, (int)Math.Round((double)(int)runMinutes / roundRobinAmount)));
                }
            }
            return dateNextRunUtc;
        }
        /// <summary>
        /// Determines run frequency divisor
        /// </summary>
        /// <param name="runMSecs"></param>
        /// <param name="runMinuteBitFlags"></param>
        /// <param name="isRunMinutesMinuteBased"></param>
        /// <returns></returns>
        public static double GetRunFrequencyDivisor(long runMSecs, long runMinuteBitFlags, bool isBulkPlus, out bool isRunMinutesMinuteBased)
        {
            // The divisor is in the unit GetRoundRobinIntervals divides by: milliseconds for
            // bulk-plus, minutes for minute-based tests and hours otherwise.
            double runFrequencyDivisor = 1;
            if (isBulkPlus)
            {
                isRunMinutesMinuteBased = false;
                // For bulk-plus, the divisor is the interval in milliseconds itself, so the
                // interval count is the elapsed milliseconds divided by runMSecs.
                runFrequencyDivisor = runMSecs;
            }
            else
            {
                RunMinutes runMinutes = FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);
                isRunMinutesMinuteBased = IsRunMinutesMinuteBased(runMSecs);
                if (isRunMinutesMinuteBased)
                {
                    switch (runMinutes)
                    {
                        case RunMinutes.FiveMinuteInterval:
                            int fiveMinutes = 0;
                            // The constant stands for the fully populated five-minute flag
                            // pattern. Any other pattern is measured by counting its selected
                            // slots.
                            if (37191016277640225L == runMinuteBitFlags)
                            { // if all set, infer that it's 5 minutes
                                runFrequencyDivisor = 5;
                            }
                            else
                            {
                                // The loop checks bits 0, 5, 10 and so on up to 55, one per
                                // five-minute slot of the hour, 12 in total. With three slots set
                                // the divisor is 60/3 = 20 minutes, and with none set it falls
                                // back to 60.
                                long offset = 1L;
                                for (int i = 0; i < 12; i++, offset <<= 5)
                                {
                                    if (0 < (runMinuteBitFlags & offset))
                                    {
                                        fiveMinutes++;
                                    }
                                }
                                runFrequencyDivisor = 0 == fiveMinutes ? 60 : 60D / fiveMinutes;
                            }
                            break;
                        case RunMinutes.OneMinuteInterval:
                            int oneMinute = 0;
                            if (1152921504606846975L == runMinuteBitFlags)
                            { // if all set, infer that it's 1 minute
                                runFrequencyDivisor = 1;
                            }
                            else
                            {
                                // Each of the 60 bits stands for one minute of the hour. With 15
                                // set the divisor is 60/15 = 4 minutes, and with none set it is
                                // 60.
                                long offset = 1L;
                                for (int i = 0; i < 60; i++, offset <<= 1)
                                {
                                    if (0 < (runMinuteBitFlags & offset))
                                    {
                                        oneMinute++;
                                    }
                                }
                                runFrequencyDivisor = 0 == oneMinute ? 60 : 60D / oneMinute;
                            }
                            break;
                        default:
                            // For other minute-based intervals, the enum's numeric value is used
                            // directly as the divisor in minutes.
                            runFrequencyDivisor = (int)runMinutes;
                            break;
                    }
                }
                else
                {
                    // A sixty-minute interval keeps the divisor of 1 hour; longer intervals use
                    // their rounded hour count, so a value of 180 gives 3.
                    if (RunMinutes.SixtyMinuteInterval != runMinutes)
                    {
                        runFrequencyDivisor = Math.Round((int)runMinutes / 60d, 0);
                    }
                }
            }
            return runFrequencyDivisor;
        }
        /// <summary>
        /// Determines round robin "intervals" state:
        /// </summary>
        /// <param name="utcReportWindowTime">The report window target; Must be in UTC</param>
        /// <param name="runMilliseconds">The run frequency in milliseconds</param>
        /// <param name="runMinuteBitFlags"></param>
        /// <param name="isBulkPlus"></param>
        public static int GetRoundRobinIntervals(DateTime utcReportWindowTime, long runMilliseconds, long runMinuteBitFlags, bool isBulkPlus)
        {
            int intervals = 0;
            // Intervals are counted from Sunday 00:00 of the window's week, the same anchor the
            // bulk-plus branch of DetermineReportWindowAgainstRunMSecs uses.
            DateTime utcReportWeekFirstDay = utcReportWindowTime.Date.AddDays(-1 * (int)utcReportWindowTime.DayOfWeek);
            TimeSpan tsMatch = utcReportWindowTime - utcReportWeekFirstDay;
            bool isRunMinutesMinuteBased;
            double runFrequencyDivisor = GetRunFrequencyDivisor(runMilliseconds, runMinuteBitFlags, isBulkPlus, out isRunMinutesMinuteBased);
            if (isBulkPlus)
            {
                intervals = (int)Math.Round(tsMatch.TotalMilliseconds / runFrequencyDivisor, 0);
            }
            else if (isRunMinutesMinuteBased)
            {
                // The elapsed time is converted to the divisor's unit and rounded to the nearest
                // slot. Monday 01:00 with a 15-minute divisor is 1,500 minutes after Sunday 00:00,
                // which gives 100 intervals.
                intervals = (int)Math.Round(tsMatch.TotalMinutes / runFrequencyDivisor, 0);
            }
            else
            {
                intervals = (int)Math.Round(tsMatch.TotalHours / runFrequencyDivisor, 0);
            }
            return intervals;
        }

        /// <summary>
        /// Determines "IsUsingSyntheticLocation" for round-robin tests:
        /// </summary>
        /// <param name="intervals"></param>
        /// <param name="syntheticLocationId"></param>
        /// <param name="testId"></param>
        /// <param name="roundRobinAmount"></param>
        /// <param name="dictionarySyntheticLocationIds"></param>
        /// <returns></returns>
        public static bool IsTargetingSyntheticLocationByRoundRobin
            (int intervals, short syntheticLocationId, long testId, int roundRobinAmount, IDictionary<short,int> dictionarySyntheticLocationIds, ref int? roundRobinIntervalIndex)
        {
            // The dictionary maps each location id to its position, and the test targets a window
            // of roundRobinAmount consecutive positions. Each interval moves that window forward
            // by roundRobinAmount, and testId offsets the starting point. roundRobinIntervalIndex
            // receives the location's place inside the window and is written only when the result
            // is true.
            bool isTargetingSyntheticLocationByRoundRobin = false;
            int countSyntheticLocationIds = dictionarySyntheticLocationIds == null ? 0 : dictionarySyntheticLocationIds.Count;
            int indexSyntheticLocation;
            // A null or empty dictionary, or a location id not in it, returns false and leaves
            // roundRobinIntervalIndex untouched.
            if (0 < countSyntheticLocationIds && dictionarySyntheticLocationIds.TryGetValue(syntheticLocationId, out indexSyntheticLocation))
            {
                // For example, with 5 locations, an amount of 2, 3 intervals and testId 1, the
                // start is (6+1)%5 = 2 and the end is 3, so positions 2 and 3 are targeted.
                int indexStart = (int)(roundRobinAmount * intervals + testId) % countSyntheticLocationIds;
                int indexEnd = indexStart + (roundRobinAmount - 1);

                if (indexEnd < countSyntheticLocationIds)
                {
                    isTargetingSyntheticLocationByRoundRobin = indexStart <= indexSyntheticLocation && indexEnd >= indexSyntheticLocation;
                    if (isTargetingSyntheticLocationByRoundRobin)
                        roundRobinIntervalIndex = indexSyntheticLocation - indexStart;
                }
                else // An overflow occured and we must check against possibilities
                {
                    // The window wraps past the last position, so the end is moved back into range
                    // and the window becomes start..last plus 0..end. With 5 locations, an amount
                    // of 2, 4 intervals and testId 1, the start is 4 and the end wraps to 0.
                    indexEnd -= countSyntheticLocationIds;
                    if (indexStart <= indexSyntheticLocation) // i.e. The Test target actually starts on this or the next sequential Synthetic Location (very edge case, but possible)
                    {
                        isTargetingSyntheticLocationByRoundRobin = true;
                        roundRobinIntervalIndex = indexSyntheticLocation - indexStart;
                    }
                    else
                    {
                        // On the wrapped part, the index counts on from the start across the wrap:
                        // position 0 in the example above gets 0 + 5 - 4 = 1.
                        if (indexEnd >= indexSyntheticLocation)
                        {
                            isTargetingSyntheticLocationByRoundRobin = true;
                            roundRobinIntervalIndex = (indexSyntheticLocation + countSyntheticLocationIds) - indexStart;
                        }
                    }
                }
            }
            return isTargetingSyntheticLocationByRoundRobin;
        }
        public static bool HasCrossLevelTestFlag(int crossLevelTestBitFlags, AvailableCrossLevelTestFlag flag)
        {
            // The enum is converted to its byte value, so flag numbering follows the enum's
            // numeric values.
            return HasCrossLevelTestFlag(crossLevelTestBitFlags, (byte)flag);
        }
        public static bool HasCrossLevelTestFlag(int crossLevelTestBitFlags, byte flag)
        {
            // Flag n is stored in bit n-1, so flag 3 tests the value 4. Flag 0 never matches.
            return 0 < flag && 0 < (crossLevelTestBitFlags & (1 << (flag - 1)));
        }
        /// <summary>
        /// Determines how many additional seconds need to be added to account for latency of execution across synthetic locations
        /// Must NOT be used for Real User or Bulk!
        /// </summary>
        /// <param name="runMSecs"></param>
        /// <param name="countSyntheticLocations"></param>
        /// <returns></returns>
        public static double GetAdditionalSecondsSpreadFactor(long runMSecs, int countSyntheticLocations)
        {
            // Returns the interval in seconds divided by the location count, so 300,000 ms over 10
            // locations gives 30 seconds.
            return ((double)runMSecs / (1000 * countSyntheticLocations));
        }
        #region EncryptUserName
        /// <summary>
        /// ASSUMPTION: key must already exist
        /// You cannot assign BOTH authenticationUserName and AuthenticationEncryptedUserName
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="key"></param>
        /// <param name="doNotRaiseExceptions"></param>
        /// <param name="objectType"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public static byte[] EncryptUserName(string userName, byte[] key, bool doNotRaiseExceptions = true, string objectType = null, long objectId = 0)
        {
            // A null or empty user name, or a null key, yields null without attempting encryption.
            byte[] value = null;
            if (!String.IsNullOrEmpty(userName)
                && null != key)
            {
                try
                {
                    // doNotRaiseExceptions is passed to the encryptor. Any exception that still
                    // escapes is logged with the object type (defaulting to "object") and id, and
                    // null is returned instead.
                    value = SyntheticNodeTest.EncryptSymmetricRinjdael.EncryptWithExistingKey(userName, key, doNotRaiseExceptions);
                }
                catch (Exception ex)
                {
                    LoggerSingleton.ILog?.Error("{0} - {1} ({2}={3})\r\n{4}"
                        , new object[] { ex.GetType().Name, ex.Message, objectType ?? "object", objectId, ex.StackTrace });
                }
            }
            return value;
        }
        #endregion
        #region DecryptUserName
        /// <summary>
        /// Must call the method by passing in key
        /// CALLING CODE:
        /// if (hasEncryptedUserName && AuthenticationEncryptedUserName != null)
        ///	userName = DecryptUserName(AuthenticationEncryptedUserName, AuthenticationPasswordKey);
        /// </summary>
        /// <param name="value"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DecryptUserName(byte[] value, byte[] key)
        {
            // Decryption goes straight to the same encryptor type that EncryptUserName uses, so
            // the same key must be supplied.
            return SyntheticNodeTest.EncryptSymmetricRinjdael.DecryptString(value, key);
        }
        #endregion

        /// <summary>
        /// Boxes the Available Utilize Request Setting Type IDs into an array
        /// </summary>
        /// <returns></returns>
        public static long[] CreateAvailableUtilizeSettingTypeArray()
        {
            // The order is fixed as custom, none, then template, each as its long value.
            return new long[] { (long)AvailableUtilizeRequestSettingType.CustomRequestSetting
                , (long)AvailableUtilizeRequestSettingType.None
                , (long)AvailableUtilizeRequestSettingType.TemplateRequestSetting };
        }

        public static bool IsTestTypeBulkAny(AvailableTestType testType)
        {
            // Only the two bulk-plus types count; other test types return false.
            return (AvailableTestType.BulkHttpPlus == (AvailableTestType)testType
                || AvailableTestType.BulkTransactionPlus == (AvailableTestType)testType);
        }
        #endregion

        #region Private static methods
        private static bool CompareEqualLengthLists<T>(int count, List<T> ours, List<T> others)
            where T : IEquatable<T>
        {
            // The caller must pass a count no larger than either list's length. The items in ours
            // are compared with their own Equals, so they must be non-null. A count of 0 gives
            // true.
            bool hasEqualContent = true;

            if (0 < count)
                for (int i = 0; i < count; i++)
                {
                    T item = ours[i];
                    T other = others[i];
                    // The comparison stops at the first mismatch, so the result reflects only the
                    // first differing pair.
                    hasEqualContent = item.Equals(other);
                    if (!hasEqualContent)
                        break;
                }
            return hasEqualContent;
        }
        #endregion

        #region Public methods
        public override object Clone()
        {
            // Cloning goes through the copy constructor, which takes this instance.
            return new FeederTest(this);
        }
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // The builder wraps the same writer the base Write fills, so this class's entries are
            // added to the dictionary after the base fields.
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

            base.Write(writer);
            // The third argument of each AddEntry is that entry's default value. Most are zero or
            // null, but the test version uses 1. Some entries use single-letter literal keys
            // instead of the JsonKey constants.
            builder
                .AddEntry(JsonKeyAdditionalConfigurationData, _additionalConfigurationData, null)
                .AddEntry(JsonKeyApiPostUrlRealTime, _apiPostUrlRealTime, null)
                .AddEntry(JsonKeyApiPostUrlRealTimeFormatType, (long)_apiPostUrlRealTimeFormatType, 0L)
                .AddEntry(JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert, _apiPostUrlRealTimeNumOfAttemptsBeforeAlert, (byte)0)
                .AddEntry(JsonKeyApiPushTemplateRealTimeId, _apiPushTemplateRealTimeId, null)
                .AddEntry(JsonKeyApiTransactionScriptType, (long?)_apiTransactionScriptType, null)
                .AddEntry(JsonKeyApplicationVersionId, _applicationVersionId, null)
                .AddEntry(JsonKeyApplicationVersionType, (long?)_applicationVersionType, null)
                .AddEntry(JsonKeyAuthenticationMethodTypeId, _authenticationMethodTypeId, (byte)0)
                .AddEntry(JsonKeyAuthenticationPassword, _authenticationPassword, null)
                .AddEntry(JsonKeyAuthenticationPasswordKey, _authenticationPasswordKey, null)
                .AddEntry(JsonKeyCaptureSnapshotFilmStripFreq, _captureSnapshotFilmStripFreq, (short)0)
                .AddEntry("C", _certificateData, null)
                .AddEntry(JsonKeyCertificateIsActive, CertificateIsActive, false)
                .AddEntry(JsonKeyCertificateThumbprint, _certificateThumbprint, null)
                .AddEntry(JsonKeyCrossLevelTestBitFlags, _crossLevelTestBitFlags, 0)
                .AddEntry(JsonKeyContinuousFrequencyMSec, ContinuousFrequencyMSec, null)
                .AddEntry(JsonKeyDataWebhookPushApiEndpointId, DataWebhookPushApiEndpointId, 0)
                .AddEntryAsList(JsonKeyDictionarySyntheticLocationIds, _dictionarySyntheticLocationIds, null)
                .AddEntry(JsonKeyDisplayTestType, (long)_displayTestType, 0)
                .AddEntry(JsonKeyDnsQueryAttempts, DnsQueryAttempts, null)
                .AddEntry(JsonKeyDnsQueryTimeout, DnsQueryTimeout, null)
                .AddEntry(JsonKeyDnsQueryTypeId, _dnsQueryTypeId, (ushort)0)
                .AddEntry(JsonKeyDscpValue, _dscpValue, null)
                .AddEntry(JsonKeyEcnValue, _ecnValue, null)
                .AddEntry(JsonKeyEmulatedPlusUserAgentType, _emulatedPlusUserAgentType, (short)0)
                .AddEntry(JsonKeyEndTime, _endTime, default(DateTime))
                .AddEntry(JsonKeyFileReferenceId, _fileReferenceId, null)
                .AddEntry(JsonKeyFtpTestBitFlags, _ftpTestBitFlags, 0)
                .AddEntry("F", _ftpTestUploadFileSize, 0)
                .AddEntry("H", _height, (short)0)
                .AddEntry(JsonKeyHttpMethodTypeId, _httpMethodTypeId, (byte)0)
                .AddEntry(JsonKeyHttpSettings, HttpSettingsId, (byte)0)
                .AddEntry(JsonKeyIsSelfZonePatternInRegexFormat, _isSelfZonePatternInRegexFormat, false)
                .AddEntry(JsonKeyLastHopProbeCount, _lastHopProbeCount, (byte)0)
                .AddEntry(JsonKeyListAuthenticationIds, _listAuthenticationIds, null)
                .AddEntry(JsonKeyListProxyConfigIds, _listProxyConfigIds, null)
                .AddEntry(JsonKeyListCustomTestDataElementIds, _listCustomTestDataElementIds, null)
                .AddEntry(JsonKeyListRequestHeaders, _listRequestHeaders, null)
                .AddEntry(JsonKeyListSyntheticLocationGroupIds, _listSyntheticLocationGroupIds, null)
                .AddEntry(JsonKeyListTargetedPopulationIds, _listTargetedPopulationIds, null)
                .AddEntry(JsonKeyPingsPerHop, _pingsPerHop, (byte)0)
                .AddEntry(JsonKeyPlaybackTime, PlaybackTime, null)
                .AddEntry(JsonKeyMaintenanceScheduleId, _maintenanceScheduleId, 0)
                .AddEntry("M", _maxStepRuntimeSecOverride, (short)0)
                .AddEntry(JsonKeyMiniHarGzip, _miniHarGzip, null)
                .AddEntry(JsonKeyPingAttempts, _pingAttempts, null)
                .AddEntry(JsonKeyPingBufferSize, _pingBufferSize, null)
                .AddEntry(JsonKeyPingOverride, _pingOverride, null)
                .AddEntry(JsonKeyPublicKeyThumbprint, _publicKeyThumbprint, null)
                .AddEntry(JsonKeyPublishMessage, _publishMessage, null)
                .AddEntry(JsonKeyPublishTopic, _publishTopic, null)
                .AddEntry(JsonKeyRealUserUrl, _realUserUrl, null)
                .AddEntry(JsonKeyRequestPostData, _requestPostData, null)
                .AddEntry("R", (long)_requestPostDataFormatType, 0L)
                .AddEntry(JsonKeyRoundRobinAmount, _roundRobinAmount, (byte)0)
                .AddEntry(JsonKeyRoundRobinType, (long)_roundRobinType, 0)
                .AddEntry(JsonKeyRunMinuteBitFlags, _runMinuteBitFlags, 0)
                .AddEntry(JsonKeySelfZonePattern, _selfZonePattern, null)
                .AddEntry("S", _selfZoneRegexFlags, null)
                .AddEntry(JsonKeyStartTime, _startTime, default(DateTime))
                .AddEntry(JsonKeySubscribeTopic, _subscribeTopic, null)
                .AddEntry(JsonKeyTestBitFlags, _testBitFlags, 0L)
                .AddEntry(JsonKeyTestScheduleId, _testScheduleId, 0)
                .AddEntry(JsonKeyTestTypeId, _testTypeId, (byte)0)
                .AddEntry(JsonKeyTestVersion, _testVersion, (byte)1)
                .AddEntry(JsonKeyThresholdForContinuousFailingHops, _thresholdForContinuousFailingHops, (byte)0)
                .AddEntry("U", _url, null)
                .AddEntry(JsonKeyUtilizeCustomTestDataSettingTypeId, _utilizeCustomTestDataSettingTypeId, (byte)0)
                .AddEntry(JsonKeyUtilizeAdvancedSettingTypeId, _utilizeAdvancedSettingTypeId, (byte)0)
                .AddEntry(JsonKeyUtilizeRequestSettingTypeId, _utilizeRequestSettingTypeId, (byte)0)
                .AddEntry(JsonKeyUtilizeScheduleSettingTypeId, _utilizeScheduleSettingTypeId, (byte)0)
                .AddEntry(JsonKeyVersionFull, _versionFull, (byte)0)
                .AddEntry(JsonKeyWaitForNoRequestOverride, _waitForNoRequestOverride, (short)0)
                .AddEntry("W", _width, (short)0)
                .AddEntry(JsonKeyListBulkUrls, _listBulkUrls, null)
                ;
            // Exactly one user name entry is written. When the flag is set, the plain user name is
            // encrypted with the password key using the "test" type and Id for logging, and on
            // failure the value is null. When the flag is clear, the plain field is written under
            // its own key.
            if (_hasEncryptedUserName)
                builder.AddEntry(JsonKeyAuthenticationEncryptedUserName, EncryptUserName(AuthenticationUserName, AuthenticationPasswordKey, false, "test", Id), null);
            else
                builder.AddEntry(JsonKeyAuthenticationUserName, _authenticationUserName, null);
        }
        #endregion
    }
}

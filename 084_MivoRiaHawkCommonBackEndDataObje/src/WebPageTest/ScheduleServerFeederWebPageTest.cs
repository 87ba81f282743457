/*
 * Extends a feeder test with the state a scheduler needs to run web page tests: the associated web
 * page test folder, a maintenance schedule, a time zone and a per-location dictionary.
 * UpdateCurrentMembers replaces that state under one lock. CurrentAssociatedWebPageTest and
 * GetCurrentScheduleMembers read it under the same lock, while the TimeZone, MaintenanceSchedule
 * and location dictionary getters read their fields without it. CreateTestKey and
 * CreateAgentRunConfig dereference the associated folder with the null-forgiving operator, so a
 * folder must be set before they are called. IsValidTestConfig accepts only the web and
 * transaction display types, and only when the input each of them needs is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#nullable enable

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    public class ScheduleServerFeederWebPageTest : FeederTest
    {
        /// <summary>
        /// Guards the current-folder fields, so that the four assignments in UpdateCurrentMembers
        /// and the three reads in GetCurrentScheduleMembers each happen as one unit.
        /// </summary>
        private readonly object _lockCurrent = new();

        private FeederTimeZone? _currentTimeZone;

        private int _webPageTestFolderId = 0;

        private FeederSchedule? _currentMaintenanceSchedule;

        private FeederWebPageTestFolder? _currentWebPageTest;

        /// <summary>
        /// Built in UpdateCurrentMembers from the synthetic location dictionary and exposed
        /// unlocked through CurrentWebPageTestLocationIds.
        /// </summary>
        private IDictionary<short, int>? _dictionaryCurrentWebPageTestLocationIds;

        /// <summary>
        /// The folder id that the web page test belongs to.
        /// </summary>
        public int WebPageTestFolderId
        {
            get { return _webPageTestFolderId; }
            set { _webPageTestFolderId = value; }
        }

        public FeederSchedule? MaintenanceSchedule { get { return _currentMaintenanceSchedule; } }

        /// <summary>
        /// The Api TimeZone for the SaasTest
        /// </summary>
        public FeederTimeZone? TimeZone
        {
            get { return _currentTimeZone; }
            set { _currentTimeZone = value; }
        }
        /// <summary>
        /// Set independently of other properties because the AssociatedWebPageTest may change without the schedule changing
        /// </summary>
        public FeederWebPageTestFolder? CurrentAssociatedWebPageTest
        {
            get
            {
                lock (_lockCurrent)
                {
                    return _currentWebPageTest;
                }
            }
            set
            {
                lock (_lockCurrent)
                {
                    _currentWebPageTest = value;
                }
            }
        }

        /// <summary>
        /// Dictionary of Synthetic Location ID as key, and represent the value of of the synthetic location ID in the hawk_synthetic_location_webpage_test table
        /// </summary>
        public IDictionary<short, int>? CurrentWebPageTestLocationIds
        {
            get { return _dictionaryCurrentWebPageTestLocationIds; }
        }

        public string? CreateTestKey(DateTime utcNow, int nodeId, int deviceTypeId)
        {
            // The key is generated from the time, node, associated folder id, this test's Id and
            // device type; if no folder has been set, reading its Id throws.
            return WebPageTestUtility.GenerateUniqueTestKey(utcNow, nodeId, _currentWebPageTest!.Id, Id, deviceTypeId);
        }

        public bool IsValidTestConfig()
        {
            var isTransaction = IsTestTypeWebPageTestTransaction();
            var isWeb = IsTestTypeWebPageTestWeb();
            // Valid only for the transaction or web type with its input present; for example, a
            // transaction with empty RequestPostData fails, a web test with empty Url fails, and
            // any other display type fails through the last term.
            return (!isTransaction || !string.IsNullOrEmpty(RequestPostData)) && (!isWeb || !string.IsNullOrEmpty(Url)) && (isTransaction || isWeb);
        }

        public WebPageTestAgentRunConfigBuilder CreateAgentRunConfig(
            int nodeId,
            string testKey,
            FeederWebPageTestDeviceType? testDeviceType,
            string? browserName,
            FeederWebPageTestConnectionType? connectionType,
            DateTime startIntervalUtc,
            DateTime endIntervalUtc)
        {
            // Sets the base run settings: node, test key, this test's Id, device type id, the
            // Lighthouse flag 1 and the report window; testDeviceType's Id is read here, so a
            // device type must be supplied.
            var agentRunConfig = WebPageTestAgentRunConfigBuilder.Create
                                .AddSaasNodeId(nodeId)
                                .AddTestId(testKey)
                                .AddSaasTestId(Id)
                                .AddSaasDeviceTypeId(testDeviceType!.Id)
                                .AddLighthouse(1)
                                .AddSaasReportWindow(startIntervalUtc, endIntervalUtc);

            // Transaction tests send their script and every other type sends the URL.
            if (IsTestTypeWebPageTestTransaction())
            {
                agentRunConfig.AddScript(RequestPostData);
            }
            else
            {
                agentRunConfig.AddUrl(Url);
            }

            // The run count comes from the folder, read through the locked property.
            var foundWebPageTest = CurrentAssociatedWebPageTest!;
            agentRunConfig.AddRuns(foundWebPageTest.RunRepetitions);

            if (testDeviceType is not null)
            {
                if (testDeviceType.IsEmulated)
                {
                    agentRunConfig.AddMobile(1);
                }

                if (testDeviceType.ScreenResHeight.HasValue)
                {
                    agentRunConfig.AddBrowserHeight(testDeviceType.ScreenResHeight.Value);
                }

                if (testDeviceType.ScreenResWidth.HasValue)
                {
                    agentRunConfig.AddBrowserWidth(testDeviceType.ScreenResWidth.Value);
                }

                if (!string.IsNullOrEmpty(testDeviceType.UserAgent))
                {
                    agentRunConfig.AddUaString(testDeviceType.UserAgent);
                }

                if (testDeviceType.PixelRatio.HasValue)
                {
                    agentRunConfig.AddDpr(testDeviceType.PixelRatio.Value);
                }

                if (testDeviceType.ThrottleCpu.HasValue)
                {
                    agentRunConfig.AddThrottleCpu(testDeviceType.ThrottleCpu.Value);
                }

                // Latency is added only when a connection type is given and its round trip time is
                // above zero; the pattern is false when connectionType is null.
                if (connectionType?.RoundTripTime is > 0)
                {
                    agentRunConfig.AddLatency(connectionType.RoundTripTime);
                }

                // Unlike latency, browser and bandwidth are added unconditionally, so browserName
                // and connectionType must be supplied.
                agentRunConfig.AddBrowser(browserName!);
                agentRunConfig.AddBwIn(connectionType!.DownloadSpeed);
                agentRunConfig.AddBwOut(connectionType!.UploadSpeed);
            }

            return agentRunConfig;
        }

        public bool IsTestTypeWebPageTestWeb()
        {
            return DisplayTestType == AvailableDisplayTestType.WebPageTestWeb;
        }

        /// <summary>
        /// Is the underlying object type the transaction type
        /// </summary>
        /// <returns></returns>
        public bool IsTestTypeWebPageTestTransaction()
        {
            return DisplayTestType == AvailableDisplayTestType.WebPageTestTransactionAccelerated;
        }

        /// <summary>
        /// Copies the interval list so the caller can iterate it outside the lock; the time zone
        /// comes from the folder's TestTimeZone, not from the TimeZone property, and falls back to
        /// FeederTimeZone.DefaultTimeZone when the folder has none.
        /// </summary>
        public void GetCurrentScheduleMembers(out short scheduleDailyIntervalGranularity, out List<FeederWebPageTestScheduleInterval> scheduleIntervals, out FeederTimeZone timeZone)
        {
            lock (_lockCurrent)
            {
                scheduleDailyIntervalGranularity = _currentWebPageTest!.ScheduleDayIntervalGranularity;
                scheduleIntervals = _currentWebPageTest.ListScheduledIntervals!.ToList();
                timeZone = _currentWebPageTest.TestTimeZone ?? FeederTimeZone.DefaultTimeZone;
            }
        }

        public ScheduleServerFeederWebPageTest()
        {
        }

        /// <summary>
        /// Copies these members from copyFrom after the base constructor runs; the current-folder
        /// state isn't copied and stays null, and WebPageTestFolderId stays 0, until set later.
        /// </summary>
        public ScheduleServerFeederWebPageTest(ScheduleServerFeederTest copyFrom) : base(copyFrom)
        {
            RequestPostData = copyFrom.RequestPostData;
            Url = copyFrom.Url;
            ApiTransactionScriptType = copyFrom.ApiTransactionScriptType;
            EndTime = copyFrom.EndTime;
            MaintenanceScheduleId = copyFrom.MaintenanceScheduleId;
            TestFolderId = copyFrom.TestFolderId;
            UtilizeScheduleSettingTypeId = copyFrom.UtilizeScheduleSettingTypeId;
            DictionarySyntheticLocationIds = copyFrom.DictionarySyntheticLocationIds;
            DisplayTestType = copyFrom.DisplayTestType;
            SyntheticNetworkTypeId = copyFrom.SyntheticNetworkTypeId;
        }

        public ScheduleServerFeederWebPageTest(long id) : base(id)
        {
        }

        public void UpdateCurrentMembers(FeederWebPageTestFolder currentFeederWebPageTest,
                                         IDictionary<short, FeederSyntheticLocation>? dictionaryCurrentSyntheticLocations,
                                         FeederSchedule? currentMaintenanceSchedule,
                                         FeederTimeZone? currentTimeZone)
        {
            // Replacing all four fields under the lock keeps locked readers from seeing a folder
            // from one update mixed with state from another.
            lock (_lockCurrent)
            {
                // Converts the supplied synthetic locations into the short-to-int dictionary
                // through CreateSyntheticLocationDictionaryForRoundRobin.
                _dictionaryCurrentWebPageTestLocationIds = FeederSyntheticLocationJob.CreateSyntheticLocationDictionaryForRoundRobin(dictionaryCurrentSyntheticLocations!);
                // this one is the current maintenance schedule that can be found by looking up the schedule with the maintenance id
                _currentMaintenanceSchedule = currentMaintenanceSchedule;

                _currentWebPageTest = currentFeederWebPageTest;

                // The Api timezone of the schedule that is gotten by looking up via schedule's 
                _currentTimeZone = currentTimeZone;
            }
        }
    }
}

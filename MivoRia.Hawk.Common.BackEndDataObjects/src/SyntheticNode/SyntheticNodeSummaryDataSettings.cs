/*
 * Holds the settings behind a synthetic node summary: the content zone and host collection count
 * flags, expected runs per report window, monitor type bit flags, run timing, URL truncation, and
 * targeted node and BGP peer counts. Update(test) fills them from a ReportFeederTestFlyweight and
 * then calls the overloads for the test's run settings and its associated advanced settings.
 * Update(SyntheticNodeSummaryDataSettings) can then fill counts that are still zero or negative
 * from another instance. The monitor header, content and footer methods render the values as HTML
 * key/value table rows. Clear restores the same defaults as the field initializers.
 */
using System;
using System.Linq;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class SyntheticNodeSummaryDataSettings : ICloneable, IMonitorHeaderContentFooter
    {
        #region fields

        /// <summary>
        /// Starts true, and Clear resets it to true; Update sets it false only when the test's
        /// client reports the UnlimitedUrlLength feature.
        /// </summary>
        private bool _pageUrlTruncationEnabled = true;
        private bool _doCountContentZones;
        private bool _doCountHostCollections;
        private bool _runAtDifferentTimesBySyntheticLocation = true;
        private bool _preventSyntheticNodeBrowserRawData;
        private int _expectedSyntheticTestRunsPerReportWindow;
        /// <summary>
        /// Defaults to 60, and Clear restores 60; Update(ITestRunSettings) replaces it with the
        /// minutes derived from the run minute bit flags.
        /// </summary>
        private int _runMinutes = 60;
        private int _totalTargetedBgpPeers;
        private int _totalTargetedSyntheticNodes;
        /// <summary>
        /// Built by Update(test, advancedSettings) as the OR of the test's and the advanced
        /// settings' flags. It decides whether BGP peer counts are shown in the report and filled
        /// from another instance.
        /// </summary>
        private long _monitorTypeBitFlags;

        #endregion

        public AvailableDisplayTestType DisplayTestType { get; set; }

        /// <summary>
        ///     Used to determine if count per content zone label is to be generated.
        /// </summary>
        public bool DoCountContentZones
        {
            get { return _doCountContentZones; }
            set { _doCountContentZones = value; }
        }

        /// <summary>
        ///     Used to determine if count per host collection label is to be generated.
        /// </summary>
        public bool DoCountHostCollections
        {
            get { return _doCountHostCollections; }
            set { _doCountHostCollections = value; }
        }

        /// <summary>
        ///     Expected Synthetic Test Runs Per Report Window.
        /// </summary>
        public int ExpectedSyntheticTestRunsPerReportWindow
        {
            get { return _expectedSyntheticTestRunsPerReportWindow; }
            set { _expectedSyntheticTestRunsPerReportWindow = value; }
        }

        public long MonitorTypeBitFlags
        {
            get { return _monitorTypeBitFlags; }
            set { _monitorTypeBitFlags = value; }
        }

        public bool PageUrlTruncationEnabled
        {
            get { return _pageUrlTruncationEnabled; }
            set { _pageUrlTruncationEnabled = value; }
        }

        /// <summary>
        ///     Used to determine if browser raw data is not collected.
        /// </summary>
        public bool PreventSyntheticNodeBrowserRawData
        {
            get { return _preventSyntheticNodeBrowserRawData; }
            set { _preventSyntheticNodeBrowserRawData = value; }
        }

        public bool RunAtDifferentTimesBySyntheticLocation
        {
            get { return _runAtDifferentTimesBySyntheticLocation; }
            set { _runAtDifferentTimesBySyntheticLocation = value; }
        }

        /// <summary>
        ///     A combination of CrossLevelTestFlag.RunMinutesWithMultiRunEachObjectAllPeers and Run Time of Base Object.
        /// </summary>
        public int RunMinutes
        {
            get { return _runMinutes; }
            set { _runMinutes = value; }
        }

        /// <summary>
        ///     Synthetic Location Targeted for BGP.
        /// </summary>
        public int TotalTargetedBgpPeers
        {
            get { return _totalTargetedBgpPeers; }
            set { _totalTargetedBgpPeers = value; }
        }

        /// <summary>
        ///     Synthetic Location Targeted.
        /// </summary>
        public int TotalTargetedSyntheticNodes
        {
            get { return _totalTargetedSyntheticNodes; }
            set { _totalTargetedSyntheticNodes = value; }
        }


        public SyntheticNodeSummaryDataSettings()
        {
        }

        /// <summary>
        /// Fields not passed here keep their initializer defaults, such as 60 run minutes and
        /// truncation enabled.
        /// </summary>
        public SyntheticNodeSummaryDataSettings(
            bool allowContentZones, bool allowHostCollections, bool preventSyntheticNodeBrowserData = false)
        {
            _doCountContentZones = allowContentZones;
            _doCountHostCollections = allowHostCollections;
            _preventSyntheticNodeBrowserRawData = preventSyntheticNodeBrowserData;
        }

        /// <summary>
        /// Copies every field, including DisplayTestType. A new field must be added here, in Clear
        /// and, if it should be reported, in GetMonitorContent. A null copyFrom throws when its
        /// fields are read.
        /// </summary>
        public SyntheticNodeSummaryDataSettings(SyntheticNodeSummaryDataSettings copyFrom)
        {
            _doCountContentZones = copyFrom._doCountContentZones;
            _doCountHostCollections = copyFrom._doCountHostCollections;
            _expectedSyntheticTestRunsPerReportWindow = copyFrom._expectedSyntheticTestRunsPerReportWindow;
            _monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
            _pageUrlTruncationEnabled = copyFrom._pageUrlTruncationEnabled;
            _preventSyntheticNodeBrowserRawData = copyFrom._preventSyntheticNodeBrowserRawData;
            _runAtDifferentTimesBySyntheticLocation = copyFrom._runAtDifferentTimesBySyntheticLocation;
            _runMinutes = copyFrom._runMinutes;
            DisplayTestType = copyFrom.DisplayTestType;
            _totalTargetedBgpPeers = copyFrom._totalTargetedBgpPeers;
            _totalTargetedSyntheticNodes = copyFrom._totalTargetedSyntheticNodes;
        }

        /// <summary>
        /// A null test leaves every field at its default, because Update returns before changing
        /// anything.
        /// </summary>
        public SyntheticNodeSummaryDataSettings(ReportFeederTestFlyweight test)
        {
            Update(test);
        }

        public object Clone()
        {
            return new SyntheticNodeSummaryDataSettings(this);
        }


        /// <summary>
        ///     Get the monitor report header.
        /// </summary>
        /// <param name="format"></param>
        /// <returns> Monitor Report Headers. </returns>
        public string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        /// <summary>
        ///     Get the monitor report contents.
        /// </summary>
        /// <param name="format"></param>
        /// <returns> Monitor Report Contents. </returns>
        public string GetMonitorContent(MonitorFormat format)
        {
            // Rows are written in a fixed order. PageUrlTruncationEnabled and DisplayTestType are
            // not written, and the BGP peer row is added only when the bit flags include a
            // synthetic BGP type.
            var reportString = new HtmlWriter();
            reportString.TableKeyValueRecord("Do-Count-Content-Zones", _doCountContentZones);
            reportString.TableKeyValueRecord("Do-Count-Host-Collections", _doCountHostCollections);
            reportString.TableKeyValueRecord(
                "Expected-Synthetic-Test-Runs-Per-Report-Window", _expectedSyntheticTestRunsPerReportWindow);
            reportString.TableKeyValueRecord(
                "Monitor-Type-Bit-Flags", SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
            reportString.TableKeyValueRecord(
                "Prevent-Synthetic-Node-Browser-Raw-Data", _preventSyntheticNodeBrowserRawData);
            reportString.TableKeyValueRecord(
                "Run-At-Different-Times-By-Synthetic-Location", _runAtDifferentTimesBySyntheticLocation);
            reportString.TableKeyValueRecord(
                "Run-Minutes", _runMinutes);
            reportString.TableKeyValueRecord(
                "Total-Targeted-Synthetic-Nodes", _totalTargetedSyntheticNodes);

            // Has some type of Synthetic BGP.
            if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(
                _monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp))
            {
                reportString.TableKeyValueRecord(
                    "Total-Targeted-BGP-Peers", _totalTargetedBgpPeers);
            }

            return reportString.ToString();
        }

        public string GetMonitorFooter(MonitorFormat format)
        {
            // Ends the table that the content rows belong to.
            return HtmlUtility.TableEnd();
        }


        /// <summary>
        /// Resets each field to the same value the field initializers give, so a cleared instance
        /// matches a newly built one.
        /// </summary>
        public void Clear()
        {
            DisplayTestType = 0;

            _doCountContentZones = false;
            _doCountHostCollections = false;
            _expectedSyntheticTestRunsPerReportWindow = 0;
            _monitorTypeBitFlags = 0;
            _pageUrlTruncationEnabled = true;
            _preventSyntheticNodeBrowserRawData = false;
            _runAtDifferentTimesBySyntheticLocation = true;
            _runMinutes = 60;
            _totalTargetedBgpPeers = 0;
            _totalTargetedSyntheticNodes = 0;
        }

        /// <summary>
        ///     Update parameters based on the test.
        /// </summary>
        /// <param name="test"></param>
        public void Update(ReportFeederTestFlyweight test)
        {
            // A null test leaves all current values unchanged, including the run settings and
            // advanced settings values.
            if (test == null)
            {
                return;
            }

            //! This value is only for reporting.
            _pageUrlTruncationEnabled = test.Client?.HasFeature(AvailableFeatures.UnlimitedUrlLength) != true;

            // Reads the test's own monitor type flags, not the combined flags that the advanced
            // settings overload stores later.
            _preventSyntheticNodeBrowserRawData = SyntheticUtility.HasMonitorTypeEmulatedPlus(test.MonitorTypeBitFlags);

            _expectedSyntheticTestRunsPerReportWindow = test.ExpectedSyntheticTestRunsPerReportWindow;
            _totalTargetedSyntheticNodes = test.TotalTargetedSyntheticNodes;

            _totalTargetedBgpPeers = test.TotalTargetedBgpPeers;

            DisplayTestType = test.DisplayTestType;

            // If Synthetic NODE not set, update.
            if (_totalTargetedSyntheticNodes <= 0)
            {
                // The location count is used only when the test gives no positive node count. With
                // 3 locations the value becomes 3, and with no dictionary it becomes 1, so after
                // this step the count is always at least 1.
                _totalTargetedSyntheticNodes = Math.Max ( 1, test.DictionarySyntheticLocations?.Count ?? 0 );
            }

            // If Synthetic BGP not set, update.
            if ((_totalTargetedBgpPeers <= 0)
                && (test.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp)))
            {
                // Calls out to the peer job only when no positive peer count came with the test.
                UpdateTotalTargetedBgpPeeers(test);
            }

            // Run settings are applied first, and the advanced settings overload then overwrites
            // the counting flags and monitor type bit flags.
            Update(test.TestRunSettings);
            Update ( test, test.AssociatedAdvancedSettings );
        }

        public void UpdateTotalTargetedBgpPeeers(ReportFeederTestFlyweight test)
        {
            // The test URL counts as IPv6-specific only when it parses as a CIDR and is IPv6, and
            // that choice is passed to the peer count lookup.
            RestrictedIPData isThisV6Specific =  new RestrictedIPData(test.Url);
            bool isThisSpecificallyForIPv6 = isThisV6Specific.IsAddressCidr && isThisV6Specific.IsIPv6;

            // A missing job instance or a null result gives 0 peers. The third argument is true
            // when the test is not enabled for basic BGP.
            _totalTargetedBgpPeers = FeederBgpPeerJob.Instance?.GetPeerCountFromNodes(
                test.DictionarySyntheticLocations?.Keys, isThisSpecificallyForIPv6,
                !test.IsEnabledForBgpBasic) ?? 0;
        }

        public void Update(ReportFeederTestFlyweight test, IAssociatedAdvancedSettingsLight associatedAdvancedSettings)
        {
            // When advanced settings exist, their test bit flags replace the test's flags
            // entirely. Monitor type flags, by contrast, are combined below.
            long crossLevelTestFlags = associatedAdvancedSettings != null 
                ? associatedAdvancedSettings.TestBitFlags
                : test.TestBitFlags;
            
            // Each counting flag is read from the chosen flags, so an advanced setting can turn
            // hourly counting on or off regardless of the test's own flags.
            _doCountContentZones      = FeederTestFlyweight.HasFlag (crossLevelTestFlags, (int)AvailableTestBitFlags.ContentZoneCountHourly);
            _doCountHostCollections   = FeederTestFlyweight.HasFlag (crossLevelTestFlags, (int)AvailableTestBitFlags.HostCollectionCountHourly);

            // OR-combines the flags, so a type targeted by either side is kept. For example, test
            // flags 0b01 with advanced flags 0b10 give 0b11; without advanced settings only the
            // test's flags remain.
            _monitorTypeBitFlags = test.MonitorTypeBitFlags | (associatedAdvancedSettings != null ? associatedAdvancedSettings.MonitorTypeBitFlags : 0);
        }

        public void Update(ITestRunSettings testRunSettings)
        {
            // Null run settings leave the current run timing values, or their defaults, in place.
            if (testRunSettings != null)
            {
                // The field takes the state of the NotRunMinuteBlockedAlerting cross level flag,
                // not a separately named setting.
                _runAtDifferentTimesBySyntheticLocation = FeederTest.HasCrossLevelTestFlag(testRunSettings.CrossLevelTestBitFlags, AvailableCrossLevelTestFlag.NotRunMinuteBlockedAlerting);
                // Narrows the derived minute count to int to match the field.
                _runMinutes = (int) FeederTestFlyweight.GetRunMinutes(testRunSettings.RunMinuteBitFlags);
            }
        }

        /// <summary>
        ///     Dependent on result having the monitor types.  Expected to be called after update from test.
        /// </summary>
        /// <param name="summaryDataSettings"></param>
        public void Update(SyntheticNodeSummaryDataSettings summaryDataSettings)
        {
            // Each count is only filled when missing, never overwritten, so a null source changes
            // nothing.
            if (summaryDataSettings != null)
            {
                // A positive value is kept: 0 here with 12 in the source gives 12, while 4 here
                // stays 4.
                if (_expectedSyntheticTestRunsPerReportWindow <= 0)
                {
                    _expectedSyntheticTestRunsPerReportWindow = summaryDataSettings._expectedSyntheticTestRunsPerReportWindow;
                }

                // Update(test) normally leaves this at least 1, so the source value is used only
                // when Update(test) was not called or was given null.
                if (_totalTargetedSyntheticNodes <= 0)
                {
                    _totalTargetedSyntheticNodes = summaryDataSettings._totalTargetedSyntheticNodes;
                }

                // Has some type of Synthetic BGP.
                if ((_totalTargetedBgpPeers <= 0)
                    && SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(
                        _monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp))
                {
                    // Copied only when this instance's combined flags target a BGP type, so
                    // non-BGP settings keep a peer count of 0.
                    _totalTargetedBgpPeers = summaryDataSettings._totalTargetedBgpPeers;
                }
            }
        }
    }
}

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
#if !SERVER_BACKEND_FRONTEND
    /// <summary>
    /// Summary data settings for a Synthetic Node 
    /// </summary>
    public class SyntheticNodeSummaryDataSettings : ICloneable, IMonitorHeaderContentFooter
    {
        private bool _pageUrlTruncationEnabled = true;
        private bool _doCountContentZones;
        private bool _doCountHostCollections;
        private bool _preventSyntheticNodeBrowserRawData;
        private bool _runAtDifferentTimesBySyntheticLocation = true;
        private int _expectedSyntheticTestRunsPerReportWindow;
        private int _runMinutes = 60;
        private int _totalTargetedBgpPeers;
        private int _totalTargetedSyntheticNodes;
        private long _monitorTypeBitFlags;

        /// <summary>
        /// Display type.
        /// </summary>
        public AvailableDisplayTestType DisplayTestType { get; set; }
        /// <summary>
        /// Measure content zone counters.
        /// </summary>
        public bool DoCountContentZones { get { return _doCountContentZones; } set { _doCountContentZones = value; } }

        /// <summary>
        /// Measure host collection counters.
        /// </summary>
        public bool DoCountHostCollections { get { return _doCountHostCollections; } set { _doCountHostCollections = value; } }

        public int ExpectedSyntheticTestRunsPerReportWindow { get { return _expectedSyntheticTestRunsPerReportWindow; } set { _expectedSyntheticTestRunsPerReportWindow = value; } }

        public long MonitorTypeBitFlags { get { return _monitorTypeBitFlags; } set { _monitorTypeBitFlags = value; } }

        /// <summary>
        /// Page Url Truncation Enabled. Truncate page urls when client is not configured for that.
        /// </summary>
        public bool PageUrlTruncationEnabled { get { return _pageUrlTruncationEnabled; } set { _pageUrlTruncationEnabled = value; } }

        /// <summary>
        /// Don't share browser tab raw data. Enforce per node aggregation.
        /// </summary>
        public bool PreventSyntheticNodeBrowserRawData { get { return _preventSyntheticNodeBrowserRawData; } set { _preventSyntheticNodeBrowserRawData = value; } }

        /// <summary>
        /// With this setting we do not see that one of the feeder instances is too overloaded, has to catch up and overlaps observation interval buckets.
        /// </summary>
        public bool RunAtDifferentTimesBySyntheticLocation { get { return _runAtDifferentTimesBySyntheticLocation; } set { _runAtDifferentTimesBySyntheticLocation = value; } }

        /// <summary>
        /// Run minutes of test is read from <see cref="FeederTestFlyweight.GetRunMinutes(byte)"/>
        /// </summary>
        public int RunMinutes { get { return _runMinutes; } set { _runMinutes = value; } }

        /// <summary>
        /// Maximum number of BGP Peer counters per test run is derived from targeted peer routers multiplied by <see cref="TotalTargetedSyntheticNodes"/>
        /// </summary>
        public int TotalTargetedBgpPeers { get { return _totalTargetedBgpPeers; } set { _totalTargetedBgpPeers = value; } }

        /// <summary>
        /// Maximum number of host counters per test run is derived from <see cref="ExpectedSyntheticTestRunsPerReportWindow"/> multiplied by <see cref="TotalTargetedSyntheticNodes"/>
        /// </summary>
        public int TotalTargetedSyntheticNodes { get { return _totalTargetedSyntheticNodes; } set { _totalTargetedSyntheticNodes = value; } }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SyntheticNodeSummaryDataSettings()
        {
        }

        /// <summary>
        /// Constructor from an already available test.
        /// </summary>
        /// <param name="allowContentZones"></param>
        /// <param name="allowHostCollections"></param>
        /// <param name="preventSyntheticNodeBrowserData"></param>
        public SyntheticNodeSummaryDataSettings(bool allowContentZones, bool allowHostCollections, bool preventSyntheticNodeBrowserData = false)
        {
            _doCountContentZones = allowContentZones;
            _doCountHostCollections = allowHostCollections;
            _preventSyntheticNodeBrowserRawData = preventSyntheticNodeBrowserData;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom"></param>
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
        /// Initialize constructor.
        /// </summary>
        /// <param name="test"></param>
        public SyntheticNodeSummaryDataSettings(ReportFeederTestFlyweight test)
        {
            Update(test);
        }

        #region ICloneable
        /// <summary>
        /// Create a new instance as a copy.
        /// </summary>
        /// <returns>Copy</returns>
        public object Clone()
        {
            return new SyntheticNodeSummaryDataSettings(this);
        }
        #endregion

        #region IMonitorHeaderContentFooter

        /// <summary>
        /// Not for GUI output.
        /// <para>
        /// MonitorCommentHeaderContentFooter is textual, KeyValuePair has to be implemented, separate format 
        /// is required, to not overwrite tags with similar keywords in a single pool of settings made by query.
        /// </para>
        /// </summary>
        /// <returns></returns>
        public string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        public string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter fmt = new HtmlWriter();
            fmt.TableKeyValueRecord("Do-Count-Content-Zones", _doCountContentZones);
            fmt.TableKeyValueRecord("Do-Count-Host-Collections", _doCountHostCollections);
            fmt.TableKeyValueRecord("Expected-Synthetic-Test-Runs-Per-Report-Window", _expectedSyntheticTestRunsPerReportWindow);
            fmt.TableKeyValueRecord("Monitor-Type-Bit-Flags", SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
            fmt.TableKeyValueRecord("Prevent-Synthetic-Node-Browser-Raw-Data", _preventSyntheticNodeBrowserRawData);
            fmt.TableKeyValueRecord("Run-At-Different-Times-By-Synthetic-Location", _runAtDifferentTimesBySyntheticLocation);
            fmt.TableKeyValueRecord("Run-Minutes", _runMinutes);
            fmt.TableKeyValueRecord("Total-Targeted-Synthetic-Nodes", _totalTargetedSyntheticNodes);

            if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp))
                fmt.TableKeyValueRecord("Total-Targeted-BGP-Peers", _totalTargetedBgpPeers);

            return fmt.ToString();
        }

        public string GetMonitorFooter(MonitorFormat format)
        {
            return HtmlUtility.TableEnd();
        }

        #endregion

        /// <summary>
        /// Clear. Not the function of this class. Just available for uniform subclass implementation.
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
        /// Main update function, to be called from database driven places like feeder.
        /// </summary>
        /// <param name="test"></param>
        public void Update(ReportFeederTestFlyweight test)
        {
            if (null == test)
                return;

            _pageUrlTruncationEnabled = null == test.Client || !test.Client.HasFeature(AvailableFeatures.PageUrlTruncation);
            _preventSyntheticNodeBrowserRawData = test.MonitorTypeBitFlags.HasMonitorTypeEmulatedPlus();

            _expectedSyntheticTestRunsPerReportWindow = test.ExpectedSyntheticTestRunsPerReportWindow;
            _totalTargetedSyntheticNodes = test.TotalTargetedSyntheticNodes;
            _totalTargetedBgpPeers = test.TotalTargetedBgpPeers;

            DisplayTestType = test.DisplayTestType;

            if (0 >= _totalTargetedSyntheticNodes)
                _totalTargetedSyntheticNodes = Math.Max(1, test.DictionarySyntheticLocations?.Count ?? 0);

            if (0 >= _totalTargetedBgpPeers && test.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp))
                UpdateTotalTargetedBgpPeeers(test);

            Update(test.TestRunSettings);
            Update(test, test.AssociatedAdvancedSettings);
        }
        /// <summary>
        /// Count the number of peers from test with tag selection. This variant does not read tag membership information of test. 
        /// </summary>
        /// <param name="test"></param>
        public void UpdateTotalTargetedBgpPeeers(ReportFeederTestFlyweight test)
        {
            var restrictedIpData = new MivoRia.Common.Server.Restricted.RestrictedIPData(test.Url);
            bool family = restrictedIpData.IsAddressCidr && restrictedIpData.IsIPv6;

            _totalTargetedBgpPeers = FeederBgpPeerJob.Instance?.GetPeerCountFromNodes(test.DictionarySyntheticLocations?.Keys, family, !test.IsEnabledForBgpBasic) ?? 0;
        }

        /// <summary>
        /// Update the report settings from basic test and any associated advanced setting.
        /// </summary>
        /// <param name="test">Mandatory.</param>
        /// <param name="associatedAdvancedSettings">Optional. Advanced settings are added to basic test.</param>
        public void Update(ReportFeederTestFlyweight test, IAssociatedAdvancedSettingsLight associatedAdvancedSettings)
        {
            var testBitFlags = associatedAdvancedSettings != null ? associatedAdvancedSettings.TestBitFlags : test.TestBitFlags;
            _doCountContentZones = FeederTestFlyweight.HasFlag(testBitFlags, 24);
            _doCountHostCollections = FeederTestFlyweight.HasFlag(testBitFlags, 23);
            _monitorTypeBitFlags = test.MonitorTypeBitFlags | (null != associatedAdvancedSettings ? associatedAdvancedSettings.MonitorTypeBitFlags : 0);
        }

        /// <summary>
        /// Based on feeder test test run settings.
        /// </summary>
        /// <param name="testRunSettings"></param>
        public void Update(ITestRunSettings testRunSettings)
        {
            if (null != testRunSettings)
            {
                _runAtDifferentTimesBySyntheticLocation = testRunSettings.CrossLevelTestBitFlags.HasCrossLevelTestFlag(AvailableCrossLevelTestFlag.EnableRandomizeAtOffset);
                _runMinutes = (int)FeederTestFlyweight.GetRunMinutes(testRunSettings.RunMinuteBitFlags);
            }
        }

        /// <summary>
        /// Fill the expected test runs and the targeted node count from other settings where they are not set yet.
        /// </summary>
        /// <param name="summaryDataSettings"></param>
        public void Update(SyntheticNodeSummaryDataSettings summaryDataSettings)
        {
            if (null != summaryDataSettings)
            {
                if (0 >= _expectedSyntheticTestRunsPerReportWindow)
                    _expectedSyntheticTestRunsPerReportWindow = summaryDataSettings._expectedSyntheticTestRunsPerReportWindow;

                if (0 >= _totalTargetedSyntheticNodes)
                    _totalTargetedSyntheticNodes = summaryDataSettings._totalTargetedSyntheticNodes;
            }
        }
    }
#endif
}

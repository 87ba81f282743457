using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
  /// <summary>This type is used internally by the Fortis Deque(s), Job(s), and Thread(s) in the Fortis Scheduler.</summary>
  [Serializable]
  public class ScheduleServerFeederTest : FeederTest
  {
    [NonSerialized]
    private object _lockCurrent = new object();

    [OnDeserialized]
    private void OnDeserializedCreateLockCurrent( StreamingContext context )
    {
      _lockCurrent = new object();
    }

    [NonSerialized]
    private bool _isTargetingSyntheticPopulation = false;
    [NonSerialized]
    private ITestAuthenticationSettings _currentTestAuthenticationSettings = null;
    [NonSerialized]
    private ITestRunSettings _currentTestRunSettings = null;
    [NonSerialized]
    private FeederAlertGroup _currentAlertGroup = null;
    [NonSerialized]
    private FeederAlertGroup _currentApiRealTimeSummaryAlertGroup = null;
    [NonSerialized]
    private FeederBandwidthThrottleSettings _currentBandwidthThrottleSettings = null;
    [NonSerialized]
    private FeederClient _currentClient = null;
    [NonSerialized]
    private FeederDivision _currentDivision = null;
    [NonSerialized]
    private FeederPushApiEndpoint _feederPushApiEndpoint = null;
    [NonSerialized]
    private FeederSchedule _currentMaintenanceSchedule = null;
    [NonSerialized]
    private FeederSchedule _currentTestSchedule = null;
    [NonSerialized]
    private FeederTimeZone _currentTimeZone = null;
    [NonSerialized]
    private IDictionary<short, int> _dictionaryCurrentSyntheticLocationIds = null; //- used with a.Round-Robin-Amount greater than 0 which means you will want an index to the single location.
    [NonSerialized]
    private IDictionary<int, IDictionary<short, int>> _dictionaryCurrentSyntheticLocationIdsForCityOrIsp = null; // Contains child based on cityId for city-based round-robin.
    [NonSerialized]
    private IList<FeederAuthentication> _currentListAuthenticationTokens = null;
    [NonSerialized]
    private List<FeederProxyConfig> _currentListProxyConfig = null;
    [NonSerialized]
    private IList<FeederAuthentication> _currentListAuthenticationUsernamePasswords = null;
    [NonSerialized]
    private IList<FeederAssociatedRequestHeaderFlyweight> _currentListRequestHeaders = null;
    [NonSerialized]
    private IList<FeederCustomTestDataElementFlyweight> _currentListCustomTestDataElements = null;
    [NonSerialized]
    private IList<SyntheticNodeTest.NodeToNodeInfo> _currentListNodeToNodeInfo = null;
    [NonSerialized]
    private long _currentRunMSecs = 0L;
    [NonSerialized]
    private long _currentRunMSecsOriginal = 0L;
    [NonSerialized]
    private MiniHarLog _currentMiniHarLog = null;
    [NonSerialized]
    private double _currentAdditionalSecondsFactor = 0.0; // Use GetSyntheticLocationAdditionalSeconds for the value(s).
    [NonSerialized]
    private AvailableRoundRobinType _currentRoundRobinType = 0x00;
    [NonSerialized]
    private int _currentRoundRobinAmount = 0;
    [NonSerialized]
    private IAssociatedAdvancedSettings _currentAssociatedAdvancedSettings = null;
    [NonSerialized]
    private AvailableMonitorType? _monitorTypePrimary = null;

    public FeederClient CurrentClient
    {
      get { return _currentClient; }
    }

    public int CountCurrentSyntheticLocations
    {
      get
      {
        lock( _lockCurrent )
        {
          return ( ( _dictionaryCurrentSyntheticLocationIds != null ) ? _dictionaryCurrentSyntheticLocationIds.Count : 0 );
        }
      }
    }

    public int CountCurrentNodeToNodeInfo
    {
      get
      {
        lock( _lockCurrent )
        {
          return _currentListNodeToNodeInfo?.Count ?? 0;
        }
      }
    }

    public int CurrentRoundRobinAmount
    {
      get
      {
        lock( _lockCurrent )
        {
          return _currentRoundRobinAmount;
        }
      }
    }

    public RunMinutes CurrentRunMinutes
    {
      get
      {
        lock( _lockCurrent )
        {
          return FeederTestFlyweightJob.ConvertToRunMinutes( _currentRunMSecs );
        }
      }
    }

    public long CurrentRunMSecs
    {
      get
      {
        lock( _lockCurrent )
        {
          return _currentRunMSecs;
        }
      }
    }

    public bool HasMiniHarLogObject
    {
      get
      {
        lock( _lockCurrent )
        {
          return ( _currentMiniHarLog != null );
        }
      }
    }

    public bool IsTargetingSyntheticPopulation
    {
      get
      {
        lock( _lockCurrent )
        {
          return _isTargetingSyntheticPopulation;
        }
      }
    }

    public bool IsResponseRetryRestricted
    {
      get
      {
        RunMinutes runMinutes = FeederTestFlyweight.GetRunMinutes( _currentTestRunSettings?.RunMinuteBitFlags ?? 0L );
        switch( runMinutes )
        {
          case RunMinutes.RunMinutes1:
          case RunMinutes.RunMinutes2:
          case RunMinutes.RunMinutes3:
            AvailableSyntheticNetworkType networkType = (AvailableSyntheticNetworkType)( _currentTestRunSettings?.SyntheticNetworkTypeId ?? 0x00 );
            if( ( networkType != AvailableSyntheticNetworkType.Agent )
                && ( networkType != AvailableSyntheticNetworkType.Enterprise )
                && ( networkType != AvailableSyntheticNetworkType.Private ) )
            {
              return true;
            }
            break;
        }

        return false;
      }
    }

    public AvailableMonitorType MonitorTypePrimary
    {
      get
      {
        if( !_monitorTypePrimary.HasValue )
        {
          _monitorTypePrimary = SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags( this.MonitorTypeBitFlags, false );
        }

        return _monitorTypePrimary.Value;
      }
    }

    public List<FeederProxyConfig> CurrentListProxyConfigForUnitTest
    {
      get
      {
        return _currentListProxyConfig;
      }
    }

    #region -- BulkUrls --

    public static int GetCurrentBulkUrl( List<string> listBulkUrls, long runMSecs, DateTime utcTimestamp )
    {
      int count = listBulkUrls?.Count ?? 0;
      if( ( count == 0 ) || ( 0 >= runMSecs ) )
      {
        return -1;
      }

      DateTime todayDateTime = utcTimestamp.Date;
      DateTime sundayDateTime = todayDateTime.AddDays( -(int)todayDateTime.DayOfWeek ); // Assumes 'Sunday' is 0x00 of 'DateTime.Dayofweek'; this requires monitor UTC time
      int utcEpochTimestampRelativeToZero = (int)( utcTimestamp - sundayDateTime ).TotalMilliseconds;
      
      long intervalOfWeekRelativeToZero = ( utcEpochTimestampRelativeToZero / runMSecs ); // Rounded-down due to long.
      int index = (int)( intervalOfWeekRelativeToZero % count );
      return index;
    }

    #endregion // -- BulkUrls --

    #region -- Dictionary(ies) --

    private static bool AreNodeDictionariesTheSame( IDictionary<short, int> nodes, IDictionary<short, int> otherNodes )
    {
      int count = ( nodes?.Count ?? 0 );
      int otherCount = ( otherNodes?.Count ?? 0 );

      bool areSame = ( count == otherCount );
      if( areSame && ( 0 < otherCount ) )
      {
        int unusedValue;
        foreach( KeyValuePair<short, int> kvp in nodes )
        {
          areSame = otherNodes.TryGetValue( kvp.Key, out unusedValue );
          if( !areSame )
            break;
        }
      }

      return areSame;
    }

    #endregion // -- Dictionary(ies) --

    #region -- MethodsPublic --

    protected override string GetMonitorContentTestIdRecord( MonitorFormat format )
    {
      string record;
      SyntheticNodeEmulatedPlusJobData data = SyntheticNodeEmulatedPlusJob.Instance?[ Id.GetTestKey() ];
      if( data == null )
      {
        SyntheticNodeFeoJobData feoData = SyntheticNodeFeoJob.Instance?[ Id.GetTestKeyScheduled() ];
        if( feoData != null )
        {
          record = HtmlUtility.TableKeyValueRecord( "ID", MonitorQuerySingleton.GetMonitorAnchor( SyntheticNodeFeoJob.Instance, Id ) );
        }
        else
        {
          record = base.GetMonitorContentTestIdRecord( format );
        }
      }
      else
      {
        record = HtmlUtility.TableKeyValueRecord( "ID", MonitorQuerySingleton.GetMonitorAnchor( SyntheticNodeEmulatedPlusJob.Instance, Id ) );
      }

      return record;
    }

    public override string GetMonitorContent( MonitorFormat format )
    {
      HtmlWriter hw = new HtmlWriter();
      hw.Append( base.GetMonitorContent( format ) );

      hw.Tr().Td( "Current-Members" ).Td().Append( MonitorQuerySingleton.GetMonitorHeaderKeyValue( format ) );
      {
        lock( _lockCurrent )
        {
          hw.TableKeyValueRecord( "Run-Minutes", FeederTestFlyweightJob.ConvertToRunMinutes( _currentRunMSecs ) );
          if( _currentRunMSecs != _currentRunMSecsOriginal )
          {
            hw.TableKeyValueRecord( "Run-Minutes (Original)", FeederTestFlyweightJob.ConvertToRunMinutes( _currentRunMSecsOriginal ) );
          }

          if( _currentTestRunSettings != null )
          {
            hw.TableKeyValueRecord( "Test-Run-Settings-Level", ( _currentTestRunSettings is FeederProduct ) ? "Product" : ( _currentTestRunSettings is FeederTestFolder ) ? "Folder" : "Test" );
          }

          if( _currentAssociatedAdvancedSettings != null )
          {
            hw.TableKeyValueRecord( "Associated-Advanced-Settings-Level", ( _currentAssociatedAdvancedSettings is FeederProduct ) ? "Product" : ( _currentAssociatedAdvancedSettings is FeederTestFolder ) ? "Folder" : "Test" );
          }

          if( _currentAlertGroup != null )
          {
            hw.TableKeyValueRecord( "Alert-Group-ID", MonitorQuerySingleton.GetMonitorAnchor( FeederAlertGroupJob.Instance, (long)_currentAlertGroup.Id ) );
          }

          if( _currentApiRealTimeSummaryAlertGroup != null )
          {
            hw.TableKeyValueRecord( "API-Real-Time-Summary-Alert-Group-ID", MonitorQuerySingleton.GetMonitorAnchor( FeederAlertGroupJob.Instance, (long)_currentApiRealTimeSummaryAlertGroup.Id ) );
          }

          if( _currentBandwidthThrottleSettings != null )
          {
            hw.TableKeyValueRecord( "Bandwidth-Throttle-Settings-ID", MonitorQuerySingleton.GetMonitorAnchor( FeederBandwidthThrottleSettingsJob.Instance, (long)_currentBandwidthThrottleSettings.Id ) );
          }

          if( _currentClient != null )
          {
            hw.TableKeyValueRecord( "Client-ID", MonitorQuerySingleton.GetMonitorAnchor( FeederClientJob.Instance, (long)_currentClient.Id ) );
          }

          if( _currentDivision != null )
          {
            hw.TableKeyValueRecord( "Division-ID", MonitorQuerySingleton.GetMonitorAnchor( FeederDivisionJob.Instance, (long)_currentDivision.Id ) );
          }

          if( _currentMaintenanceSchedule != null )
          {
            hw.TableKeyValueRecord( "Maintenance-Schedule-ID", MonitorQuerySingleton.GetMonitorAnchor( FeederScheduleJob.Instance, (long)_currentMaintenanceSchedule.Id ) );
          }

          if( _currentTestSchedule != null )
          {
            hw.TableKeyValueRecord( "Test-Schedule-ID", MonitorQuerySingleton.GetMonitorAnchor( FeederScheduleJob.Instance, (long)_currentTestSchedule.Id ) );
          }

          if( _currentTimeZone != null )
          {
            hw.TableKeyValueRecord( "Time-Zone-ID", MonitorQuerySingleton.GetMonitorAnchor( FeederTimeZoneJob.Instance, (long)_currentTimeZone.Id ) );
          }

          hw.TableKeyValueRecord( "Additional-Seconds-Spread-Factor", _currentAdditionalSecondsFactor );
          if( 0 < _currentRoundRobinAmount )
          {
            hw.TableKeyValueRecord( "Round-Robin-Type", _currentRoundRobinType );
            hw.TableKeyValueRecord( "Round-Robin-Amount", _currentRoundRobinAmount );
          }

          string join = ",".Append( HtmlUtility.Br() );
          if( _dictionaryCurrentSyntheticLocationIds != null )
          {
            hw.TableKeyValueRecord( "Dictionary-Synthetic-Location-IDs (for-Round-Robin) ({0})".FormatThis( _dictionaryCurrentSyntheticLocationIds.Count ), String.Join( join, _dictionaryCurrentSyntheticLocationIds ) );
          }

          if( _dictionaryCurrentSyntheticLocationIdsForCityOrIsp != null )
          {
            hw.TableKeyValueRecord( "Dictionary-Synthetic-Location-IDs-For-City-Or-ISP (for-Round-Robin) ({0})".FormatThis( _dictionaryCurrentSyntheticLocationIdsForCityOrIsp.Count ), String.Join( join, _dictionaryCurrentSyntheticLocationIdsForCityOrIsp ) );
          }

          // authentication
          if( _currentListAuthenticationTokens != null )
          {
            hw.TableKeyValueRecord( "List-Authentication-Tokens ({0})".FormatThis( _currentListAuthenticationTokens.Count ), MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted( format, _currentListAuthenticationTokens ) );
          }
          if( _currentListAuthenticationUsernamePasswords != null )
          {
            hw.TableKeyValueRecord( "List-Authentication-Username-Passwords ({0})".FormatThis( _currentListAuthenticationUsernamePasswords.Count ), MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted( format, _currentListAuthenticationUsernamePasswords ) );
          }

          // Misc
          if( _currentListRequestHeaders != null )
          {
            hw.TableKeyValueRecord( "List-Request-Headers ({0})".FormatThis( _currentListRequestHeaders.Count ), MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted( format, _currentListRequestHeaders ) );
          }

          if( _currentListCustomTestDataElements != null )
          {
            hw.TableKeyValueRecord( "List-Custom-Test-Data-Elements ({0})".FormatThis( _currentListCustomTestDataElements.Count ), MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted( format, _currentListCustomTestDataElements ) );
          }

          if( _currentListNodeToNodeInfo != null )
          {
            hw.TableKeyValueRecord( "List-Node-To-Node-Info ({0})".FormatThis( _currentListNodeToNodeInfo.Count ), MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted( format, _currentListNodeToNodeInfo ) );
          }

          if( _currentListProxyConfig != null )
          {
            hw.TableKeyValueRecord( "List-Proxy-Config ({0})".FormatThis( _currentListProxyConfig.Count ), MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted( format, _currentListProxyConfig ) );
          }

          if( _currentMiniHarLog != null )
          {
            hw.TableKeyValueRecord( "Mini-Har-Log", MonitorQuerySingleton.GetMonitorHeaderContentFooter( format, _currentMiniHarLog ) );
          }
        }
      }
      hw.TdEnd().TrEnd();

      return hw.ToString();
    }

    public double GetSyntheticLocationAdditionalSeconds( short syntheticLocationId, IDictionary<short, int> dictionaryTmp, int? roundRobinIntervalIndex )
    {
      int adjustmentAmount;
      double result = 0.0;

      lock( _lockCurrent )
      {
        if( !roundRobinIntervalIndex.HasValue )
        {
          if( _dictionaryCurrentSyntheticLocationIds != null )
          {
            if( _dictionaryCurrentSyntheticLocationIds.TryGetValue( syntheticLocationId, out adjustmentAmount ) )
              result = adjustmentAmount * _currentAdditionalSecondsFactor;
          }
          else if( dictionaryTmp != null )
          {
            if( dictionaryTmp.TryGetValue( syntheticLocationId, out adjustmentAmount ) )
              result = adjustmentAmount * GetAdditionalSecondsSpreadFactor( _currentRunMSecs, dictionaryTmp.Count );
          }
        }
        else if( 0 < roundRobinIntervalIndex.Value )
        {
          if( _dictionaryCurrentSyntheticLocationIds != null )
            result = ( roundRobinIntervalIndex.Value * _currentAdditionalSecondsFactor );
          else if( ( dictionaryTmp != null ) && ( 1 < dictionaryTmp.Count ) && ( 1 < _currentRoundRobinAmount ) )
            result = ( roundRobinIntervalIndex.Value * FeederTest.GetAdditionalSecondsSpreadFactor( _currentRunMSecs, Math.Min( _currentRoundRobinAmount, dictionaryTmp.Count ) ) );
        }
      }

      return result;
    }

    public bool IsTargetingSyntheticLocation( short syntheticLocationId )
    {
      bool result = false;
      lock( _lockCurrent )
      {
        if( _dictionaryCurrentSyntheticLocationIds != null )
        {
          if( 0 < syntheticLocationId )
          {
            int tmp;
            result = _dictionaryCurrentSyntheticLocationIds.TryGetValue( syntheticLocationId, out tmp );
          }
          else
          {
            result = ( 0 < _dictionaryCurrentSyntheticLocationIds.Count );
          }
        }
      }

      return result;
    }

    public bool IsTargetingSyntheticLocationByRoundRobin( int intervals, short syntheticLocationId, int geographyCityId, int ispId, ref int? roundRobinIntervalIndex )
    {
      IDictionary<short, int> tmp;
      byte roundRobinAmount;
      return this.IsTargetingSyntheticLocationByRoundRobin( intervals, syntheticLocationId, geographyCityId, ispId, out tmp, out roundRobinAmount, ref roundRobinIntervalIndex );
    }

    public bool IsTargetingSyntheticLocationByRoundRobin( int intervals, short syntheticLocationId, int geographyCityId, int ispId, out IDictionary<short, int> dictionaryTmp, out byte roundRobinAmount, ref int? roundRobinIntervalIndex )
    {
      bool result = false;
      dictionaryTmp = null;
      lock( _lockCurrent )
      {
        AvailableRoundRobinType roundRobinType = AvailableRoundRobinType.None;
        if( _currentTestRunSettings != null )
        {
          roundRobinType = _currentTestRunSettings.RoundRobinType;
          roundRobinAmount = _currentTestRunSettings.RoundRobinAmount;
        }
        else
        {
          roundRobinAmount = 0x00;
        }

        switch( roundRobinType )
        {
          default:      // No round-robin, hit everyone.
            dictionaryTmp = null;
            result = FeederTest.IsTargetingSyntheticLocationByRoundRobin( intervals, syntheticLocationId, Id, roundRobinAmount, _dictionaryCurrentSyntheticLocationIds, ref roundRobinIntervalIndex );
            break;
          case AvailableRoundRobinType.City:    // City Round-Robin
            if( _dictionaryCurrentSyntheticLocationIdsForCityOrIsp?.TryGetValue( geographyCityId, out dictionaryTmp ) ?? false )
            {
              result = FeederTest.IsTargetingSyntheticLocationByRoundRobin( intervals, syntheticLocationId, Id, roundRobinAmount, dictionaryTmp, ref roundRobinIntervalIndex );
            }
            break;
          case AvailableRoundRobinType.ISP:     // ISP Round-Robin
            if( _dictionaryCurrentSyntheticLocationIdsForCityOrIsp?.TryGetValue( ispId, out dictionaryTmp ) ?? false )
            {
              result = FeederTest.IsTargetingSyntheticLocationByRoundRobin( intervals, syntheticLocationId, Id, roundRobinAmount, dictionaryTmp, ref roundRobinIntervalIndex );
            }
            break;
        }
      }

      return result;
    }

    public void GetCurrentReadyMembers( DateTime reportWindowTime, short syntheticLocationId, int geographyCityId, int ispId, out FeederAlertGroup alertGroup, out FeederAlertGroup apiRealTimeSummaryAlertGroup, out FeederDivision division, out FeederClient client, out IList<FeederAssociatedRequestHeaderFlyweight> listRequestHeaders, out IList<FeederCustomTestDataElementFlyweight> listCustomTestDataElements, out byte authenticationMethodTypeId, out string authenticationUserName, out bool hasEncryptedUserName, out byte[] authenticationPassword, out byte[] authenticationPasswordKey, out MiniHarLog miniHarLog, out long runMSecs, out int runIntervalOfWeek, out int countTargetedNodesPerScheduleWindow, out int sortedNodeIndex, out byte[] certificateData, out IList<FeederAuthentication> listAuthenticationUsernamePasswords, out FeederBandwidthThrottleSettings bandwidthThrottleSettings, out IAssociatedAdvancedSettings associatedAdvancedSettings, out string emulatedPlusUserAgentString, out string monitorVersion, out FeederPushApiEndpoint feederPushApiEndpoint, out IList<SyntheticNodeTest.NodeToNodeInfo> listNodeToNodeInfo, out IList<FeederAuthentication> listAuthenticationTokens, out List<FeederProxyConfig> listProxyConfig )
    {
      lock( _lockCurrent )
      {
        alertGroup = _currentAlertGroup;
        apiRealTimeSummaryAlertGroup = _currentApiRealTimeSummaryAlertGroup;
        division = _currentDivision;
        client = _currentClient;
        listRequestHeaders = _currentListRequestHeaders;
        listCustomTestDataElements = _currentListCustomTestDataElements;
        miniHarLog = _currentMiniHarLog;
        runMSecs = _currentRunMSecs;

        long runMinuteBitFlags = _currentTestRunSettings?.RunMinuteBitFlags ?? 0L;

        runIntervalOfWeek = ( !reportWindowTime.Equals( DateTime.MinValue ) ) ? FeederTest.GetRoundRobinIntervals( reportWindowTime, _currentRunMSecs, runMinuteBitFlags, ( this.TestType == AvailableTestType.Advance ) ) : 0;

        if( _dictionaryCurrentSyntheticLocationIds != null )
        {
          countTargetedNodesPerScheduleWindow = _dictionaryCurrentSyntheticLocationIds.Count;

          _dictionaryCurrentSyntheticLocationIds.TryGetValue( syntheticLocationId, out sortedNodeIndex );
          if( 0 < _currentRoundRobinAmount && _currentRoundRobinAmount < countTargetedNodesPerScheduleWindow )
          {
            int? index = 0;
            IDictionary<short, int> dictionaryTmp;
            byte roundRobinAmount;
            if( this.IsTargetingSyntheticLocationByRoundRobin( runIntervalOfWeek, syntheticLocationId, geographyCityId, ispId, out dictionaryTmp, out roundRobinAmount, ref index ) )
            {
              sortedNodeIndex = index.Value;
              if( dictionaryTmp != null )
              {
                countTargetedNodesPerScheduleWindow = dictionaryTmp.Count;
              }
            }
          }
        }
        else
        {
          countTargetedNodesPerScheduleWindow = 0;
          sortedNodeIndex = 0;
        }

        // Authentication
        if( _currentTestAuthenticationSettings != null )
        {
          authenticationMethodTypeId = _currentTestAuthenticationSettings.AuthenticationMethodTypeId;
          authenticationPassword = _currentTestAuthenticationSettings.AuthenticationPassword;
          authenticationPasswordKey = _currentTestAuthenticationSettings.AuthenticationPasswordKey;
          authenticationUserName = _currentTestAuthenticationSettings.AuthenticationUserName;
          hasEncryptedUserName = _currentTestAuthenticationSettings.HasEncryptedUserName;
          certificateData = _currentTestAuthenticationSettings.CertificateData;
        }
        else
        {
          authenticationMethodTypeId = 0x00;
          authenticationPassword = null;
          authenticationPasswordKey = null;
          authenticationUserName = null;
          hasEncryptedUserName = false;
          certificateData = null;
        }
        listAuthenticationUsernamePasswords = _currentListAuthenticationUsernamePasswords;
        listAuthenticationTokens = _currentListAuthenticationTokens;

        bandwidthThrottleSettings = _currentBandwidthThrottleSettings;
        associatedAdvancedSettings = _currentAssociatedAdvancedSettings;
        emulatedPlusUserAgentString = SyntheticNodeTest.GetUserAgentString( this.EmulatedPlusUserAgentTypeId ); // 'UserAgent' overrides all.

        if( this.ApplicationVersionId != null && FeederApplicationVersionJob.Instance != null )
        {
          FeederApplicationVersion feederApplicationVersion = FeederApplicationVersionJob.Instance[ ApplicationVersionId.Value ];
          monitorVersion = ( feederApplicationVersion != null ) ? feederApplicationVersion.VersionName : null;
        }
        else
          monitorVersion = null;

        feederPushApiEndpoint = _feederPushApiEndpoint;
        listNodeToNodeInfo = _currentListNodeToNodeInfo;
        listProxyConfig = _currentListProxyConfig;
      }
    }

    public void GetCurrentScheduleMembers( out bool canDoRoundRobin, out FeederSchedule testSchedule, out FeederSchedule maintenanceSchedule, out FeederTimeZone timeZone, out long runMinuteBitFlags, out int crossLevelTestBitFlags, out long runMSecs )
    {
      lock( _lockCurrent )
      {
        if( _currentTestRunSettings != null )
        {
          canDoRoundRobin = ( 0 < _currentRoundRobinAmount && _currentRoundRobinAmount < this.CountCurrentSyntheticLocations );
          runMinuteBitFlags = _currentTestRunSettings.RunMinuteBitFlags;
          crossLevelTestBitFlags = _currentTestRunSettings.CrossLevelTestBitFlags;
        }
        else
        {
          canDoRoundRobin = false;
          runMinuteBitFlags = 0L;
          crossLevelTestBitFlags = 0x00;
        }
        testSchedule = _currentTestSchedule;
        maintenanceSchedule = _currentMaintenanceSchedule;
        timeZone = _currentTimeZone ?? FeederTimeZone.DefaultTimeZone;
        runMSecs = _currentRunMSecs;
      }
    }

    public string GetCurrentBulkUrl( DateTime utcTimestamp )
    {
      List<string> listBulkUrls = this.ListBulkUrls;
      int index = GetCurrentBulkUrl( listBulkUrls, _currentRunMSecs, utcTimestamp );
      return ( 0 <= index ) ? listBulkUrls[ index ] : null;
    }

    public bool CanNodeToNodeListBeQueued( short syntheticLocationId )
    {
      lock( _lockCurrent )
      {
        if( this.TestType != AvailableTestType.NodeToNode )
        {
          return true;
        }

        if( this.CountCurrentNodeToNodeInfo > 0 )
        {
          return SyntheticNodeTest.HasAllowedNodeToNodeTargets( syntheticLocationId, _currentListNodeToNodeInfo );
        }

        return false;
      }
    }

    public bool IsValidRuntimeAndSchedule( DateTime utcTimestamp )
    {
      FeederSchedule testSchedule, maintenanceSchedule;
      FeederTimeZone timeZone;
      bool canDoRoundRobin;
      long runMinuteBitFlags;
      int crossLevelTestBitFlags;
      long runMSecs;
      GetCurrentScheduleMembers( out canDoRoundRobin, out testSchedule, out maintenanceSchedule, out timeZone, out runMinuteBitFlags, out crossLevelTestBitFlags, out runMSecs );
      return IsValidRuntimeAndSchedule( testSchedule, maintenanceSchedule, utcTimestamp, timeZone );
    }

    public bool IsValidRuntimeAndSchedule( FeederSchedule testSchedule, FeederSchedule maintenanceSchedule, DateTime utcTimestamp, FeederTimeZone timeZone )
    {
      bool isValidEpochTimestamp = IsValidRuntime( utcTimestamp );

      if( isValidEpochTimestamp )
      {
        if( ( testSchedule != null ) || ( maintenanceSchedule != null ) )
        {
          DateTime time = timeZone.ToLocalTime( utcTimestamp );
          isValidEpochTimestamp = ( ( testSchedule == null ) || ( testSchedule.IsReadyForRunning( time ) ) ) && ( ( maintenanceSchedule == null ) || ( !maintenanceSchedule.IsReadyForRunning( time ) ) );
        }
      }

      return isValidEpochTimestamp;
    }

    public static Dictionary<short, FeederSyntheticLocation> GetNodeToNodeLocations( IDictionary<short, FeederSyntheticLocation> dictionarySyntheticLocations )
    {
      return GetNodeToNodeLocations( dictionarySyntheticLocations, false, out IList<SyntheticNodeTest.NodeToNodeInfo> list );
    }

    public static Dictionary<short, FeederSyntheticLocation> GetNodeToNodeLocations( IDictionary<short, FeederSyntheticLocation> dictionarySyntheticLocations, bool createNodeToNodeInfo, out IList<SyntheticNodeTest.NodeToNodeInfo> list )
    {
      int maxNodeToNodeLocations = ScheduleServerFeederTestJob.MaxNodeToNodeLocations;
      int count = Math.Min( maxNodeToNodeLocations, dictionarySyntheticLocations.Count );

      ICollection<FeederSyntheticLocation> values;
      if( dictionarySyntheticLocations.Count > maxNodeToNodeLocations )
      {
        List<FeederSyntheticLocation> listValues = dictionarySyntheticLocations.Values.ToList();
        // IMPORTANT:  Required for UNIT TEST, and also will allow sorting of random synthetic locations by preferred sorting order.
        listValues.Sort();
        values = listValues;
      }
      else
      {
        values = dictionarySyntheticLocations.Values;
      }

      Dictionary<short, FeederSyntheticLocation> result = new Dictionary<short, FeederSyntheticLocation>( count );
      list = ( createNodeToNodeInfo ) ? new List<SyntheticNodeTest.NodeToNodeInfo>( count ) : null;

      foreach( FeederSyntheticLocation syntheticLocation in values )
      {
        short syntheticLocationId = syntheticLocation.Id;
        string ipAddress = syntheticLocation.NodeToNodeAddress;
        if( string.IsNullOrEmpty( ipAddress ) && !( FeederMachineJob.Instance?.TryGetAgentMachineIpAddressExternal( syntheticLocationId, out ipAddress ) ?? false ) )
        {
          continue;
        }

        result[ syntheticLocationId ] = syntheticLocation;
        list?.Add( new SyntheticNodeTest.NodeToNodeInfo( syntheticLocationId, ipAddress ) );
        
        if( result.Count >= maxNodeToNodeLocations )
        {
          break;
        }
      }

      return result;
    }

    public void UpdateCurrentMembers( bool isTargetingSyntheticPopulation, IDictionary<short, FeederSyntheticLocation> dictionaryCurrentSyntheticLocations, ITestRunSettings currentTestRunSettings, ITestAuthenticationSettings currentTestAuthenticationSettings, FeederSchedule currentTestSchedule, FeederSchedule currentMaintenanceSchedule, FeederTimeZone currentTimeZone, FeederAlertGroup currentAlertGroup, FeederAlertGroup currentApiRealTimeSummaryAlertGroup, FeederDivision currentDivision, FeederClient currentClient, IList<FeederAssociatedRequestHeaderFlyweight> currentListRequestHeaders, IList<FeederCustomTestDataElementFlyweight> currentListCustomTestDataElements, MiniHarLog currentMiniHarLog, ScheduleServerFeederTest testPrev, IList<FeederAuthentication> currentListAuthenticationUsernamePasswords, out bool didVitalSchedulingSettingsChange, IAssociatedAdvancedSettings associatedAdvancedSettings = null, FeederBandwidthThrottleSettings currentBandwidthThrottleSettings = null, FeederPushApiEndpoint feederPushApiEndpoint = null, IList<FeederAuthentication> currentListAuthenticationTokens = null, List<FeederProxyConfig> listProxyConfigs = null )
    {
      didVitalSchedulingSettingsChange = false;

      int count = ( dictionaryCurrentSyntheticLocations != null ) ? dictionaryCurrentSyntheticLocations.Count : 0;
      IDictionary<short, int> prevDictionaryCurrentSyntheticLocationIds = null;
      AvailableRoundRobinType prevCurrentRoundRobinType = 0x00;
      int prevCurrentRoundRobinAmount = 0;
      long prevCurrentRunMSecs = 0L;
      FeederSchedule prevCurrentTestSchedule = null;
      FeederSchedule prevCurrentMaintenanceSchedule = null;

      lock( _lockCurrent )
      {
        if( testPrev != null )
        {
          prevDictionaryCurrentSyntheticLocationIds = testPrev._dictionaryCurrentSyntheticLocationIds;
          prevCurrentRoundRobinAmount = testPrev._currentRoundRobinAmount;
          prevCurrentRoundRobinType = testPrev._currentRoundRobinType;
          prevCurrentRunMSecs =  testPrev._currentRunMSecs;
          prevCurrentTestSchedule = testPrev._currentTestSchedule;
          prevCurrentMaintenanceSchedule = testPrev._currentMaintenanceSchedule;
        }

        _isTargetingSyntheticPopulation = isTargetingSyntheticPopulation;

        _currentTestRunSettings = currentTestRunSettings;
        _currentTestAuthenticationSettings = currentTestAuthenticationSettings;
        _currentTestSchedule = currentTestSchedule;
        _currentMaintenanceSchedule = currentMaintenanceSchedule;
        _currentTimeZone = currentTimeZone;

        RunMinutes runMinutes = FeederTestFlyweight.GetRunMinutes( _currentTestRunSettings?.RunMinuteBitFlags ?? 0L );

        _currentRunMSecsOriginal = FeederTestFlyweightJob.ConvertToRunMSec( runMinutes );
        _currentRunMSecsOriginal = this.GetRunFrequencyByBulkUrl( _currentRunMSecsOriginal);
        _currentRunMSecs = _currentRunMSecsOriginal;

        // Fix run frequency when accounting for most hits by minute or enterprise/private agent(s).
        switch( runMinutes )
        {
          case RunMinutes.RunMinutes1:
          case RunMinutes.RunMinutes2:
          case RunMinutes.RunMinutes3:
            {
              AvailableSyntheticNetworkType networkType = (AvailableSyntheticNetworkType)( _currentTestRunSettings?.SyntheticNetworkTypeId ?? 0x00 );
              if( ( TestType == AvailableTestType.NodeToNode ) && ( runMinutes == RunMinutes.RunMinutes1 ) )
              {
                bool isEnterpriseOrPrivate = IsEnterpriseOrPrivate( AvailableSyntheticNetworkType.AllPrivate, dictionaryCurrentSyntheticLocations );
                bool hasSyntheticPing = ( this.MonitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing ) > 0L;
                if( !isEnterpriseOrPrivate || !hasSyntheticPing )
                {
                  _currentRunMSecs = FeederTestFlyweightJob.ConvertToRunMSec( RunMinutes.RunMinutes5 );
                }
              }
              else if( ( 0L >= ( this.MonitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsForMinuteFreq ) )
                  && ( TestType != AvailableTestType.Advance )
                  && !IsEnterpriseOrPrivate( networkType, dictionaryCurrentSyntheticLocations ) )
              {
                _currentRunMSecs = FeederTestFlyweightJob.ConvertToRunMSec(RunMinutes.RunMinutes5);
              }
              break;
            }
        }

        _currentAlertGroup = currentAlertGroup;
        _currentApiRealTimeSummaryAlertGroup = currentApiRealTimeSummaryAlertGroup;
        _currentBandwidthThrottleSettings = currentBandwidthThrottleSettings;
        _currentClient = currentClient;
        _currentDivision = currentDivision;
        _currentListCustomTestDataElements = currentListCustomTestDataElements;
        _currentListRequestHeaders = currentListRequestHeaders;
        _dictionaryCurrentSyntheticLocationIdsForCityOrIsp = null;
        _dictionaryCurrentSyntheticLocationIds = null;
        _currentMiniHarLog = currentMiniHarLog;
        _currentAdditionalSecondsFactor = 0.0; // Use GetSyntheticLocationAdditionalSeconds for the value(s).
        _currentRoundRobinAmount = 0;
        _currentRoundRobinType = AvailableRoundRobinType.None;
        _currentAssociatedAdvancedSettings = associatedAdvancedSettings;
        _currentListNodeToNodeInfo = null;

        if( 0 < count )
        {
          if( _currentTestRunSettings != null ) // Determine if round-robin is in effect!
          {
            _currentRoundRobinType = _currentTestRunSettings.RoundRobinType;
            _currentRoundRobinAmount = _currentTestRunSettings.RoundRobinAmount;
          }

          if( ( TestType == AvailableTestType.NodeToNode ) && IsEnabledForTraceRouteOrPingOnly )
          {
            // Note:  'dictionaryCurrentSyntheticLocations' also has an updated reference.
            dictionaryCurrentSyntheticLocations = GetNodeToNodeLocations( dictionaryCurrentSyntheticLocations, true, out _currentListNodeToNodeInfo );
            if( _currentListNodeToNodeInfo.Count == 0 )
            {
              _currentListNodeToNodeInfo = null;
            }
          }

          _dictionaryCurrentSyntheticLocationIds = FeederSyntheticLocationJob.CreateSyntheticLocationDictionaryForRoundRobin( dictionaryCurrentSyntheticLocations );

          switch( _currentRoundRobinType )
          {
            default: // None.
#if DEBUG
              if( _dictionaryCurrentSyntheticLocationIds == null )
                System.Diagnostics.Debugger.Break();
#endif
              if( ( _dictionaryCurrentSyntheticLocationIds != null ) && ( 1 < count ) )
              {
                if( _currentRoundRobinAmount == 0 )
                  _currentAdditionalSecondsFactor = GetAdditionalSecondsSpreadFactor( _currentRunMSecs, count );
                else if( 1 < _currentRoundRobinAmount )
                  _currentAdditionalSecondsFactor = GetAdditionalSecondsSpreadFactor( _currentRunMSecs, Math.Min( _currentRoundRobinAmount, count ) );
              }
              break;
            case AvailableRoundRobinType.City: // City
            case AvailableRoundRobinType.ISP: // ISP
              _dictionaryCurrentSyntheticLocationIdsForCityOrIsp = FeederSyntheticLocationJob.CreateSyntheticLocationDictionaryForRoundRobinCityOrIsp( dictionaryCurrentSyntheticLocations, _currentRoundRobinType );
              break;
          }
        }

        _currentListAuthenticationUsernamePasswords = currentListAuthenticationUsernamePasswords;
        _currentListAuthenticationTokens = currentListAuthenticationTokens;
        _currentListProxyConfig = listProxyConfigs;

        _feederPushApiEndpoint = feederPushApiEndpoint;

        if( testPrev != null )
        {
          // IMPORTANT:  These are the only critical scheduling changed values that can force a scheduled LanbeRa.Test record to expire from the 'Active' window received from CaptureServer. //
          if( ( _currentRunMSecs != prevCurrentRunMSecs ) || ( _currentRoundRobinAmount != prevCurrentRoundRobinAmount ) || ( _currentRoundRobinType != prevCurrentRoundRobinType ) || !ObjectUtility.Equals( currentTestSchedule, prevCurrentTestSchedule ) || !ObjectUtility.Equals( currentMaintenanceSchedule, prevCurrentMaintenanceSchedule ) || !AreNodeDictionariesTheSame( _dictionaryCurrentSyntheticLocationIds, prevDictionaryCurrentSyntheticLocationIds ) )
          {
            didVitalSchedulingSettingsChange = true;
          }
        }
      }
    }

    internal void UpdateTestUrlFromBulkUrls( SyntheticNodeTest syntheticNodeTest, DateTime utcTimestamp )
    {
      string url = this.IsBulkAny ? GetCurrentBulkUrl( utcTimestamp ) : null;
      if( url != null )
      {
        syntheticNodeTest.Url = url;
      }
    }
    #endregion // -- MethodsPublic --

    #region -- MethodsPrivate --

    private bool IsEnterpriseOrPrivate( AvailableSyntheticNetworkType networkType, IDictionary<short, FeederSyntheticLocation> dictionaryCurrentSyntheticLocations )
    {
      switch( networkType )
      {
        case AvailableSyntheticNetworkType.Enterprise:
        case AvailableSyntheticNetworkType.Agent:
        case AvailableSyntheticNetworkType.Private:
          return true;
        case AvailableSyntheticNetworkType.AllPrivate:
#pragma warning disable IDE0046 // Convert to conditional expression
          if( ( dictionaryCurrentSyntheticLocations != null ) && ( dictionaryCurrentSyntheticLocations.Count > 0 ) )
          {
            return dictionaryCurrentSyntheticLocations.Values.All( syntheticLocation => syntheticLocation.IsSyntheticNetworkTypeEnterpriseAny || syntheticLocation.IsSyntheticNetworkTypePrivate );
          }
#pragma warning restore IDE0046 // Convert to conditional expression
          return false;
        default:
          return false;
      }
      
    }

    #endregion // -- MethodsPrivate --

  }

}

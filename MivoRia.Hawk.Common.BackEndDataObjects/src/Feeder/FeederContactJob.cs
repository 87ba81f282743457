/*
 * Runs the contact feeder as a process-wide singleton that builds FeederContact records from the
 * Contact table, either fully or as a delta since a stored watermark. AddParameters registers
 * configuration entries whose callbacks copy values into static fields; Initialize later copies
 * those statics onto the job, so AddParameters must run before the job initializes, and Init may
 * be called only once. Each write query loads rows into the job, adds id-only records for contacts
 * the change log reports deleted, then persists the new watermark and last-feed time through the
 * stored parameter container. A successful write is sent on to partition updater services.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
// ReSharper disable once InconsistentNaming
public class FeederContactJob : DictionaryDeltaFullFeederJob<int, FeederContact>
{
    #region <<Singleton>>

    /// <summary>
    /// Set once by Init under _lockContact; stays null until then, which FeederContactGroup's
    /// monitor output reads it through.
    /// </summary>
    private static FeederContactJob _instance;

    public static FeederContactJob Instance { get { return _instance; } }

    #endregion

    #region <<Constants>>

    public const string ClassName = "FeederContactJob";

    #endregion

    #region <<Constants (Configuration)>>

    /// <summary>
    /// Names embed FeederJobType, e.g. "LastDeltaFeedContactUtc", so each feeder job keeps its own
    /// settings.
    /// </summary>
    private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

    private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

    private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
    private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

    private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
    private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

    private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

    private static readonly string ParameterRunFreqSecRead = string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecReadDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);

    private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

    #endregion

    #region <<Constants (Per Class)>>

    private const string FeederJobType = "Contact";
    /// <summary>
    /// Output file name; the constructor sets IsCompressed to match the .gz suffix.
    /// </summary>
    private const string FeederFileName = "feeder_contact.dat.gz";

    #endregion

    #region <<Data Members>>

    /// <summary>
    /// Static holders fed by the configuration callbacks in AddParameters, starting at the limits'
    /// defaults; Initialize copies them onto the instance.
    /// </summary>
    private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

    private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
    private static int _runFreqSecReadStatic = DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority.DefaultInt;
    private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

    /// <summary>
    /// Kept from AddParameters so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write their
    /// values back to configuration.
    /// </summary>
    private static ConfigParameterContainer _parameters;

    private static DateTime _lastDeltaFeedUtcStatic;
    private static DateTime _lastFullFeedUtcStatic;
    private static DateTime _maxChangeDatePrevUtcStatic;

    private FeederMachineJob _feederMachineJob;

    /// <summary>
    /// Guards the check-and-create in Init.
    /// </summary>
    private static object _lockContact = new object();

    #endregion

    #region <<Monitor>>

    public override string MonitorName { get { return "contact"; } }
    public override string MonitorDescription { get { return string.Format(CultureInfo.InvariantCulture,
        "Displays either the {0} totals or a specific {0}'s detailed information "+
        " via the parameter 'id', provided that the process is not a feeder process." + 
        "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter "+
        "'name', provided the class type possesses an 'IName' interface." + 
        "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, "+
        "such as: json, csv, binary, binarygzip", FeederJobType); } }

    #endregion

    #region --Public (Non-Static)--

    protected FeederContactJob(bool useConnection, bool useConnectionWithDictionary) :
        base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
        IsCompressed = true;
    }

    #endregion

    #region ++Public++

    /// <summary>
    /// When isHost is false it registers the delta and full frequencies and the three timestamps,
    /// the only entries UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc write; when isHost is true
    /// it registers only the read frequency. Both register the cached-metrics limit, and each
    /// callback copies the new value into its static field.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
    {
        _parameters = parameters;

        if (!isHost)
        {
            ConfigParameter parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
            parameter.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
            parameter.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
            parameter.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
            parameter.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
            parameter.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter) sender).ValueDateTime;
            parameters.Add(parameter);
        }
        else
        {
            parameters.Add(new IntConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority, x => _runFreqSecReadStatic = x));
        }

        ConfigParameter parameterCachedMeasurements = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
        parameterCachedMeasurements.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt;
        parameters.Add(parameterCachedMeasurements);
    }

    /// <summary>
    /// Same as the two-argument overload with useConnectionWithDictionary set to false.
    /// </summary>
    public static FeederContactJob Init(bool useConnection)
    {
        return Init(useConnection, false);
    }

    /// <summary>
    /// Creates the singleton and registers it with the monitor query registry; any later call
    /// throws SingletonAlreadyInitializedException instead of returning the existing job.
    /// </summary>
    public static FeederContactJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
        lock (_lockContact)
        {
            if (_instance == null)
            {
                _instance = new FeederContactJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            else
            {
                throw new SingletonAlreadyInitializedException(ClassName);
            }
        }

        return _instance;
    }

    #endregion

    #region ++Protected (Non-Static)++

    /// <summary>
    /// With a connection, the stored timestamps are clamped through ChangeDateLimits and written
    /// back to the statics before being copied onto the job with both run frequencies; without one,
    /// only the read frequency applies. base.Initialize runs last so it sees these values.
    /// </summary>
    protected override void Initialize()
    {
        MaxCachedMetrics = _maxCachedMetricsStatic;

        if (UseConnection)
        {
            _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

            LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
            LastFullFeedUtc = _lastFullFeedUtcStatic;
            MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

            RunFreqSecDelta = _runFreqSecDeltaStatic;
            RunFreqSecFull = _runFreqSecFullStatic;
        }
        else
        {
            RunFrequencySec = _runFreqSecReadStatic;
        }

        _feederMachineJob = FeederMachineJob.Instance;

        base.Initialize();
    }

    #endregion

    #region --Protected (Non-Static)--

    /// <summary>
    /// The file header carries FeederContact's version rather than this job's.
    /// </summary>
    protected override IBinaryReaderWriter CreateHeader() { return new DeltaFullFeederFileHeader(FeederContact.CurrentVersionValue); }

    /// <summary>
    /// Skips writing when machine-job validation fails. Otherwise it returns the base result and,
    /// only if that is true and a machine job exists, sends the output file to partition updater
    /// services.
    /// </summary>
    protected override bool DoWorkWriting()
    {
        if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) { return false; }

        bool sendToAllMachines = base.DoWorkWriting();

        if (sendToAllMachines && _feederMachineJob != null) { _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices); }

        return sendToAllMachines;
    }

    /// <summary>
    /// A delta pulls rows whose change date falls between the buffered watermark and a little past
    /// now, plus change-log deletions; a full feed pulls every active contact. Timestamps advance
    /// only when the run produced records.
    /// </summary>
    protected override void DoWorkWritingQuery()
    {
        bool isDelta = CurrentIsDelta;
        ILogger log = Log;
        LoggerTimer timer = new LoggerTimer(log, "("+(isDelta?"delta":"full")+")");
        IDbConnection connection = Connection;
        HawkDataContext hawkDataContext = new HawkDataContext(connection);
        IQueryable<Contact> queryableContact = hawkDataContext.Contact;
        
        FeederContact value;
        IQueryable<Contact> results;

        DateTime utcQueryStart = timer.UtcStartTime;
        // The upper bound sits DeltaFeedFutureBufferSec past the start, so rows stamped slightly
        // ahead of this clock are still included.
        DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
        DateTime maxChangeDate = DateTime.MinValue;
        DateTime maxChangeDatePrev = MaxChangeDatePrevUtc;
        DateTime maxChangeDatePrevChangeDatePrevEx = DateTime.MinValue;
        List<long> deletedIds = null;
        bool countChange = false;
        // The lower bound is pulled back by DeltaFeedBackwardsBufferSec, so rows near the previous
        // watermark are read again; with a watermark of 12:00:00 and a buffer of B seconds, the
        // query starts at 12:00:00 minus B.
        DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

        hawkDataContext.CommandTimeout = 300;
        // Delta uses the half-open window [lower bound, utcQueryEnd) regardless of status; full
        // takes only StatusTypeId 0.
        results = isDelta
            ? queryableContact.Where(o => o.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && o.ChangeDate < utcQueryEnd)
            : queryableContact.Where(o => o.StatusTypeId == 0);

        foreach (Contact result in results)
        {
            // Marks that the delta returned at least one changed row; deletions found later do not
            // set it.
            if (isDelta) { countChange = true; }

            value = new FeederContact(result);
            Add(value);

            if (value.ChangeDate > maxChangeDate) { maxChangeDate = value.ChangeDate; }
        }

        // Handle "deleted" records on delta feed
        if (isDelta)
        {
            deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Contact, connection, log, ref maxChangeDatePrevChangeDatePrevEx);
            if (deletedIds != null)
            {
                foreach (long id in deletedIds)
                {
                    // Deleted contacts are sent as records carrying only the id.
                    value = new FeederContact((int)id);
                    Add(value);
                }
            }
        }

        // A delta that found only deletions adds records but leaves both the watermark and the
        // last-feed time unchanged.
        if ((0 < CountList) && ((!isDelta) || countChange))
        {
            if (!maxChangeDate.Equals(DateTime.MinValue))
            {
                // For the utc-signature, use the current utc-date_now (start-date), in case
                // of either a large feed request or a low-volume operation over a long time-frame;
                // for example, if last-utc=8/11@5pm, but change-time is 8/15@1pm utc, then the signature
                // for 8/15 will catch up the incremental feed for that time period.
                UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDate));
            }

            UpdateLastFeedUtc(isDelta);

            timer.Counter = CountList;
        }

        timer.Stop();
    }

    protected override DateTime GetChangeDate(FeederContact value) { return value.ChangeDate; }

    /// <summary>
    /// Monitor ids arrive as long and are cast to the dictionary's int key.
    /// </summary>
    protected override object GetMonitorItem(long id) { return this[(int)id]; }

    #endregion

    #region --Private (Non-Static)--

    /// <summary>
    /// Writes CurrentFeedTimeUtc to the matching configuration entry, which exists only if
    /// AddParameters ran with isHost false.
    /// </summary>
    private void UpdateLastFeedUtc(bool isDelta)
    {
        if (isDelta)
        {
            _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
        }
        else
        {
            _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }
    }

    /// <summary>
    /// Updates both the job property used by the next delta and the configuration entry, so the
    /// watermark survives a restart.
    /// </summary>
    private void UpdateMaxChangeDatePrevUtc(DateTime value)
    {
        MaxChangeDatePrevUtc = value;
        _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }

    #endregion
}
}

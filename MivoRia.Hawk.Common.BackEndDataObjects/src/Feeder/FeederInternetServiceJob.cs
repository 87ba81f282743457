using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using SafeRegex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeds the system internet services (internet_service table with their details) and keeps
    /// the system lookup group built from the details: IP prefixes, ASNs, hosts, host and URL
    /// patterns and "is down" service names, which InternetServiceLookupJob matches test results
    /// against.
    /// </summary>
    public class FeederInternetServiceJob : DictionaryDeltaFullFeederJob<short, FeederInternetService>
    {
        public const string ClassName = "FeederInternetServiceJob";
        private const string FeederJobType = "InternetService";
        private const string FeederFileName = "feeder_internet_service.dat.gz";

        /// <summary>
        /// Names come out as, for example, "LastDeltaFeedInternetServiceUtc" and
        /// "MaxCachedFeederMetricsInternetService".
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly object _lockInstance = new object();
        private static FeederInternetServiceJob _instance;
        private static ConfigParameterContainer _parameters;
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        protected FeederInternetServiceJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        public static FeederInternetServiceJob Instance => _instance;

        /// <summary>
        /// Lookup tables of the system services, rebuilt after each read.
        /// </summary>
        public InternetServiceDetailsLookupGroup LookupGroup { get; private set; } = new InternetServiceDetailsLookupGroup(true, true);

        public override string MonitorName => "internet-service";

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information via the parameter 'id'; search by name via the parameter 'name'.", FeederJobType);

        /// <summary>
        /// The three feed-time parameters are registered only when isHost is false. Each OnSetValue
        /// copies its value into a static field that Initialize reads, so values must be set before
        /// Initialize runs.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;
            ConfigParameter configParameter;
            if (!isHost)
            {
                configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, "Most recent time (utc) of the delta feed of the internet services.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterLastFullFeedUtc, "Most recent time (utc) of the full feed of the internet services.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, "Maximum change date (utc) of the last internet-service feed; delta feeds resume from it.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
            }
            configParameter = new ConfigParameter(ParameterMaxCachedMetrics, "Max number of cached internet-service feeder metrics.", MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, args) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
        }

        public static FeederInternetServiceJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // Only one instance may exist. A second Init throws
            // SingletonAlreadyInitializedException. Before Init, Instance is null.
            lock (_lockInstance)
            {
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
                _instance = new FeederInternetServiceJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        /// <summary>
        /// Gives the test's lookup data the system tables plus the stack-map (custom) tables of the
        /// test.
        /// </summary>
        public static void PopulateLookups(InternetServiceTestLookupData testLookupData, long testId)
        {
            // Without an instance, an empty system group is used, so the stack-map (custom) tables
            // of the test still take part.
            InternetServiceDetailsLookupGroup system = _instance?.LookupGroup ?? new InternetServiceDetailsLookupGroup();
            InternetServiceDetailsLookupGroup custom = FeederStackMapMappedServiceJob.Instance?.LookupGroup;
            testLookupData.PopulateLookups(
                (InternetServiceDetailsLookup<int>)system.AsnLookup.StartLookup(custom?.AsnLookup, testId),
                (InternetServiceDetailsLookup<string>)system.HostLookup.StartLookup(custom?.HostLookup, testId),
                (InternetServiceDetailsHostRegexLookup)system.HostRegexLookup.StartLookup(custom?.HostRegexLookup, testId),
                (InternetServiceDetailsIpPrefixLookup)system.IpPrefixLookup.StartLookup(custom?.IpPrefixLookup, testId),
                (InternetServiceDetailsUrlRegexLookup)system.UrlRegexLookup.StartLookup(custom?.UrlRegexLookup, testId));
        }

        /// <summary>
        /// Adds the active details of one service to the lookup tables: system entries for the
        /// whole system, otherwise only for the tests among the data associations.
        /// </summary>
        public static void UpdateDetailsLookup(InternetServiceDetailsLookupGroup lookupGroup, int serviceId, List<FeederInternetServiceDetails> listDetails, bool isSystem, List<FeederInternetServiceStackMapDataAssociation> listDataAssociations)
        {
            // A null list adds nothing.
            if (listDetails == null)
                return;
            foreach (FeederInternetServiceDetails details in listDetails)
            {
                // Identities are trimmed. Inactive details and blank identities are skipped.
                string identity = details.Identity?.Trim();
                if (!details.IsActive || string.IsNullOrEmpty(identity))
                    continue;
                switch (details.IdentityTypeId)
                {
                    case AvailableInternetServiceIdentityType.Ip:
                        if (TryGetIpRange(serviceId, identity, out string prefixKey, out InternetServiceIpRangeData range))
                            lookupGroup.IpPrefixLookup.Add(isSystem, listDataAssociations, prefixKey, range, details.Id);
                        break;
                    case AvailableInternetServiceIdentityType.Asn:
                        // "AS64500", "as64500" and "64500" all give 64500. Identities that do not
                        // parse are skipped without error.
                        if (int.TryParse(identity.StartsWith("AS", StringComparison.OrdinalIgnoreCase) ? identity.Substring(2) : identity, NumberStyles.Integer, CultureInfo.InvariantCulture, out int asn))
                            lookupGroup.AsnLookup.Add(isSystem, listDataAssociations, asn, serviceId, details.Id);
                        break;
                    case AvailableInternetServiceIdentityType.DenormalizedHosts:
                        // One entry may list several hosts separated by comma, semicolon or space.
                        // "a.com, b.com" adds "a.com" and "b.com", both lowercased.
                        foreach (string host in identity.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                            lookupGroup.HostLookup.Add(isSystem, listDataAssociations, host.ToLowerInvariant(), serviceId, details.Id);
                        break;
                    case AvailableInternetServiceIdentityType.DenormalizedHostsRegex:
                        // The pattern must be a valid regular expression. Regex throws on an
                        // invalid one, and the details after it are then not added.
                        lookupGroup.HostRegexLookup.Add(isSystem, listDataAssociations, new Regex(identity, RegexOptions.IgnoreCase), serviceId, details.Id);
                        break;
                    case AvailableInternetServiceIdentityType.IsDownServiceName:
                        // Groups built without an is-down table drop these entries.
                        lookupGroup.IsDownLookup?.Add(isSystem, listDataAssociations, identity.ToLowerInvariant(), serviceId, details.Id);
                        break;
                    case AvailableInternetServiceIdentityType.UrlRegex:
                        // A full URL pattern is kept as a SafeRegex with no match flags.
                        lookupGroup.UrlRegexLookup.Add(isSystem, listDataAssociations, (identity, null, new SafeRegex(identity, RegexOptions.IgnoreCase)), serviceId, details.Id);
                        break;
                    case AvailableInternetServiceIdentityType.UrlStartsWith:
                    case AvailableInternetServiceIdentityType.UrlEndsWith:
                    case AvailableInternetServiceIdentityType.UrlContains:
                    case AvailableInternetServiceIdentityType.UrlEquals:
                        // Simple URL matches keep the lowercased text plus the match-kind flag and
                        // the case-insensitive flag, with no regex object.
                        lookupGroup.UrlRegexLookup.Add(isSystem, listDataAssociations, (identity.ToLowerInvariant(), (int)(GetUrlFlag(details.IdentityTypeId) | RegularExpressionUtility.RegexFlags.CaseInsensitive), null), serviceId, details.Id);
                        break;
                }
            }
        }

        /// <summary>
        /// The services whose "is down" name equals isDownServiceName (case-insensitive), best
        /// first: each component found in the service's name adds to the score.
        /// </summary>
        public IEnumerable<(int serviceId, int matchScore, string serviceName)> LookupMatchingIsDownService(string isDownServiceName, string[] components)
        {
            var lookup = LookupGroup.IsDownLookup;
            // The result is null, not an empty list, when there is no is-down table or no name.
            if (lookup == null || string.IsNullOrEmpty(isDownServiceName))
                return null;
            var matches = new List<(int serviceId, int matchScore, string serviceName)>();
            foreach (var (serviceId, _) in lookup.LookupServicesBySystem(isDownServiceName.ToLowerInvariant()) ?? Enumerable.Empty<(int, int)>())
            {
                // A service missing from the dictionary gets a null name and a score of 1.
                string name = this[(short)serviceId]?.Name;
                // Score is 1 plus the number of non-empty components found in the name. Name
                // "Cloud Mail" with components ["mail", "web"] scores 2.
                int score = 1 + (components ?? Array.Empty<string>()).Count(c => !string.IsNullOrEmpty(c) && name != null && name.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0);
                matches.Add((serviceId, score, name));
            }
            // OrderByDescending is stable, so services with equal scores keep the lookup's order.
            return matches.OrderByDescending(m => m.matchScore).ToList();
        }

        public override void SetDictionaryForUnitTest(Dictionary<short, FeederInternetService> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            // Rebuilding the lookup keeps the tables matching the dictionary the test set.
            BuildLookupGroup();
        }

        protected override void Initialize()
        {
            // These statics were filled from the configuration parameters. Dates are clamped by
            // ChangeDateLimits.Validate.
            MaxCachedMetrics = _maxCachedMetricsStatic;
            LastDeltaFeedUtc = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            LastFullFeedUtc = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            MaxChangeDatePrevUtc = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        protected override bool DoWorkReading()
        {
            bool result = base.DoWorkReading();
            // Lookups are rebuilt only after a successful read. On failure the previous group
            // stays.
            if (result)
                BuildLookupGroup();
            return result;
        }

        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
                return false;
            bool success = base.DoWorkWriting();
            if (success && FeederMachineJob.Instance != null)
                FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            return success;
        }

        /// <summary>
        /// Full feeds take the active services, deltas every service changed in the window (an
        /// inactive one removes it) or whose details changed; each carries all its details.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;
            var timer = new LoggerTimer(Log, "(" + (isDelta ? "delta" : "full") + ")");
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            DateTime utcStartTime = timer.UtcStartTime;
            // The window runs from DeltaFeedBackwardsBufferSec before the last max change date to
            // DeltaFeedFutureBufferSec past now. Rows near the edges are therefore fed again in
            // the next delta.
            DateTime utcQueryEnd = utcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime fromUtc = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            DateTime utcMaxChangeDate = DateTime.MinValue;

            List<InternetService> services;
            if (isDelta)
            {
                // A service whose details changed is included even when its own row did not
                // change.
                List<short> changedByDetails = context.InternetServiceDetails
                    .Where(d => d.InternetServiceId != null && d.ChangeDate >= fromUtc && d.ChangeDate < utcQueryEnd)
                    .Select(d => d.InternetServiceId.Value).Distinct().ToList();
                // No status filter is applied here, so services made inactive in the window are
                // fed as well.
                services = context.InternetService.Where(s => (s.ChangeDate >= fromUtc && s.ChangeDate < utcQueryEnd) || changedByDetails.Contains(s.Id)).ToList();
            }
            else
            {
                services = context.InternetService.Where(s => s.StatusTypeId == (byte)AvailableStatusType.Active).ToList();
            }

            List<short> ids = services.Select(s => s.Id).ToList();
            // Details for all chosen services come in one query and are grouped by service.
            // Inactive details are kept here and filtered out when the lookups are built.
            ILookup<short, InternetServiceDetails> details = context.InternetServiceDetails
                .Where(d => d.InternetServiceId != null && ids.Contains(d.InternetServiceId.Value))
                .ToList()
                .ToLookup(d => d.InternetServiceId.Value);
            foreach (InternetService record in services)
            {
                var service = new FeederInternetService(record);
                foreach (InternetServiceDetails item in details[record.Id])
                    service.AddServiceDetails(item);
                Add(service);
                // Only service rows' ChangeDate moves the mark. Detail changes are caught through
                // changedByDetails.
                if (record.ChangeDate > utcMaxChangeDate)
                    utcMaxChangeDate = record.ChangeDate;
            }

            // An empty feed leaves the change mark and both feed-time parameters untouched.
            if (0 < CountList)
            {
                if (!utcMaxChangeDate.Equals(DateTime.MinValue))
                {
                    // Capped at the start time, so a future-dated row cannot push the next delta
                    // window past now. With start 12:00 and a row at 12:05, the mark becomes
                    // 12:00.
                    MaxChangeDatePrevUtc = DateTimeUtility.Min(utcStartTime, utcMaxChangeDate);
                    if (_parameters != null) _parameters[ParameterMaxChangeDatePrevUtc].Value = MaxChangeDatePrevUtc;
                }
                if (_parameters != null) _parameters[isDelta ? ParameterLastDeltaFeedUtc : ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederInternetService value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            return this[(short)id];
        }

        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            return base.GetMonitorContentKeyValueRecords(format) + LookupGroup.GetMonitorContentKeyValueRecords(format, 20);
        }

        private static RegularExpressionUtility.RegexFlags GetUrlFlag(AvailableInternetServiceIdentityType type)
        {
            switch (type)
            {
                case AvailableInternetServiceIdentityType.UrlStartsWith: return RegularExpressionUtility.RegexFlags.StartsWith;
                case AvailableInternetServiceIdentityType.UrlEndsWith: return RegularExpressionUtility.RegexFlags.EndsWith;
                case AvailableInternetServiceIdentityType.UrlContains: return RegularExpressionUtility.RegexFlags.Contains;
                default: return RegularExpressionUtility.RegexFlags.ExactMatch;
            }
        }

        /// <summary>
        /// "a.b.c.d/n" (or a single address) as a range; the key is the address text cut to the
        /// whole octets (IPv4) or groups (IPv6) the prefix fixes, the form the lookup walks.
        /// </summary>
        private static bool TryGetIpRange(int serviceId, string identity, out string prefixKey, out InternetServiceIpRangeData range)
        {
            prefixKey = null;
            range = null;
            // Without a slash the whole identity is the address, and the prefix is the full width:
            // 32 for IPv4, 128 for IPv6.
            int slash = identity.IndexOf('/');
            string address = slash < 0 ? identity : identity.Substring(0, slash);
            if (!IPAddressStruct.TryParse(address, out IPAddressStruct ip))
                return false;
            int maxBits = ip.IsIPv4 ? 32 : 128;
            byte cidr = (byte)maxBits;
            // A prefix that is not a number from 0 to 255, or that exceeds the address width,
            // rejects the entry.
            if (0 <= slash && (!byte.TryParse(identity.Substring(slash + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out cidr) || cidr > maxBits))
                return false;
            char separator = ip.IsIPv4 ? '.' : ':';
            int parts = cidr / (ip.IsIPv4 ? 8 : 16);
            // Prefixes shorter than one octet (or group), such as /7, have no key and are dropped.
            if (parts == 0)
                return false;
            string[] split = ip.ToString().Split(separator);
            // Math.Min keeps Take within the number of parts the address text actually has.
            prefixKey = string.Join(separator.ToString(), split.Take(Math.Min(parts, split.Length)));
            range = new InternetServiceIpRangeData(serviceId, ip.GetAddressBytes(), cidr);
            return true;
        }

        private void BuildLookupGroup()
        {
            var lookupGroup = new InternetServiceDetailsLookupGroup(true, true);
            // A null value list counts as empty.
            foreach (FeederInternetService service in GetDictionaryValuesList() ?? new List<FeederInternetService>())
            {
                if (service.IsActive)
                    UpdateDetailsLookup(lookupGroup, service.Id, service.ListDetails, true, null);
            }
            // The group is built aside and swapped in at the end, so readers of LookupGroup see
            // either the previous group or the complete new one.
            LookupGroup = lookupGroup;
        }
    }
}

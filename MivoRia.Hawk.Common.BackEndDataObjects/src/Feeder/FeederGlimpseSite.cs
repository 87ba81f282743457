using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A real-user (Glimpse) site of the glimpse_site table, optionally overlaid by its sonar
    /// default app: host matching, site bit flags (AvailableGlimpseSiteBitFlags), page-view
    /// limits, package, page groups, variations, Insight tokens, content zones, and for endpoint
    /// scheduled tests the run window and targeted devices, locations or labels. An entry made
    /// from an id alone marks a deleted site in a delta feed. Division, Client and the contract
    /// package are resolved by the feeder on the reading side and are not written.
    /// </summary>
    public class FeederGlimpseSite : BaseVersionedData, IKey, IName, IIsActive
    {
        public const byte CurrentVersionValue = 1;

        /// <summary>Run frequencies (seconds) an endpoint scheduled test may use.</summary>
        public static readonly int[] ValidEndpointRunFreqSecIntervals = { 300, 600, 900, 1800, 3600, 7200, 14400, 21600, 43200, 86400 };
        public static readonly ConfigParameterIntegerLimits ParameterMaxPageViewsPerSessionLimits = new ConfigParameterIntegerLimits(100, 1, short.MaxValue);

        /// <summary>
        /// Page groups and variations are unique by their index. Both lists are null until the
        /// first add, and Read leaves them null when none were written.
        /// </summary>
        private List<FeederGlimpseSitePageGroup> _listPageGroups;
        private List<FeederGlimpseSiteVariation> _listVariations;
        /// <summary>
        /// Unique ids, null until the first add.
        /// </summary>
        private List<int> _listDataViewIds;
        private List<int> _listEndpointIds;
        /// <summary>
        /// Compiled on first use and cached. The pattern setters clear them, so a new pattern is
        /// compiled on the next match.
        /// </summary>
        private Regex _hostRegex;
        private Regex _customTruncateUrlsRegex;
        private string _hostRegexPattern;
        private string _customTruncateUrlsRegexPattern;

        public int Id { get; set; }
        public int DivisionId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public AvailableGlimpseSiteType GlimpseSiteType { get; set; }
        /// <summary>
        /// Bits of AvailableGlimpseSiteBitFlags, tested through HasFlag.
        /// </summary>
        public int GlimpseSiteFlags { get; set; }
        /// <summary>
        /// RegexOptions stored as an int. When null, IsHostMatch uses IgnoreCase and Write stores
        /// -1.
        /// </summary>
        public int? HostRegexFlags { get; set; }
        public string Host { get; set; }
        public int PackageId { get; set; }
        public float SampleRate { get; set; }
        /// <summary>
        /// Null means no site-level value. Write stores null as -1, and Read turns any negative
        /// value back into null.
        /// </summary>
        public int? MaxPageViewsPerDay { get; set; }
        public short? MaxPageViewsPerSession { get; set; }
        public short? MaxWaterfallPageViewsPerSession { get; set; }
        public int? SonarGroupId { get; set; }
        public int? MaxUsers { get; set; }
        public AvailableGlimpseEndpointDesktopApp EndpointDesktopApp { get; set; }
        /// <summary>
        /// A scheduled test is never valid while this stays None.
        /// </summary>
        public AvailableMonitorType EndpointMonitorType { get; set; } = AvailableMonitorType.None;
        public int? EndpointFreqSec { get; set; }
        /// <summary>
        /// Compared directly with a UTC utcNow. Read rebuilds both times with DateTimeKind.Utc.
        /// </summary>
        public DateTime? EndpointStartTime { get; set; }
        public DateTime? EndpointEndTime { get; set; }
        public AvailableObjectType EndpointTargetedObjectType { get; set; }
        /// <summary>
        /// Device, location or label ids, according to EndpointTargetedObjectType. The ids are
        /// unique, and the list is null until the first add.
        /// </summary>
        public List<long> EndpointTargetedObjectIds { get; private set; }
        public bool ShareData { get; set; }
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Token-to-id maps with case-insensitive tokens, null until the first token is added.
        /// </summary>
        public Dictionary<string, int> DictionaryInsightIndicators { get; private set; }
        public Dictionary<string, int> DictionaryInsightTracepoints { get; private set; }
        public List<FeederContentZone> ListContentZones { get; private set; }

        // Resolved on the reading side (FeederGlimpseSiteJob), never serialized.
        public FeederDivision Division { get; set; }
        public FeederClient Client { get; set; }
        public FeederGlimpseSitePackage Package { get; set; }
        public FeederGlimpseSitePackage PackageFromContract { get; set; }
        public List<FeederCustomTestDataElement> ListHttpHeaderIndicators { get; set; }
        public List<FeederCustomTestDataElement> ListHttpHeaderTracepoints { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => Id;

        public string HostRegexPattern
        {
            get => _hostRegexPattern;
            // Dropping the cached regex keeps IsHostMatch off a stale pattern. Read and both
            // constructors go through this setter.
            set { _hostRegexPattern = value; _hostRegex = null; }
        }

        public string CustomTruncateUrlsRegexPattern
        {
            get => _customTruncateUrlsRegexPattern;
            set { _customTruncateUrlsRegexPattern = value; _customTruncateUrlsRegex = null; }
        }

        /// <summary>
        /// The client's id once the client is resolved. Otherwise it is the division's object id
        /// when that division is itself a parent client, else 0.
        /// </summary>
        public int ClientId => Client?.Id ?? (Division?.IsParentClient == true ? (int)Division.ObjectId : 0);
        /// <summary>
        /// The site's own package wins over the contract's. Null when neither is resolved.
        /// </summary>
        public FeederGlimpseSitePackage PackageToUse => Package ?? PackageFromContract;
        public bool IsSonar => SonarGroupId.HasValue;
        public bool IsRealUserWeb => GlimpseSiteType == AvailableGlimpseSiteType.Web || GlimpseSiteType == AvailableGlimpseSiteType.RealUserWeb;
        public bool IsBenchmark => GlimpseSiteType == AvailableGlimpseSiteType.Benchmark || GlimpseSiteType == AvailableGlimpseSiteType.PrivateBenchmark;
        public bool IsBenchmarkTest => GlimpseSiteType == AvailableGlimpseSiteType.BenchmarkTest;
        public bool IsEndpointInstantTestSite => GlimpseSiteType == AvailableGlimpseSiteType.EndpointInstantTest;
        public bool IsEndpointScheduledTestSite => GlimpseSiteType == AvailableGlimpseSiteType.EndpointScheduledTest;

        /// <summary>A scheduled test runs only with a monitor type, a sonar group, a start time and a valid frequency.</summary>
        public bool IsEndpointScheduledTestSiteValid =>
            IsEndpointScheduledTestSite && EndpointMonitorType != AvailableMonitorType.None && SonarGroupId.HasValue &&
            EndpointStartTime.HasValue && EndpointFreqSec is int freq && Array.IndexOf(ValidEndpointRunFreqSecIntervals, freq) >= 0;

        /// <summary>
        /// A null id list counts as empty, so a valid schedule without targets is false here.
        /// </summary>
        public bool IsEndpointScheduledTestSiteValidWithTargetedObjects => IsEndpointScheduledTestSiteValid && 0 < (EndpointTargetedObjectIds?.Count ?? 0);
        /// <summary>
        /// Checks only the targeted object type, not the site type or the schedule.
        /// </summary>
        public bool IsEndpointScheduledTestSiteUsingLocationTargeting => EndpointTargetedObjectType == AvailableObjectType.GlimpseSonarLocation;

        public bool DoExplicitZones => HasFlag(AvailableGlimpseSiteBitFlags.ExplicitZones);
        public bool DoRelativeZones => HasFlag(AvailableGlimpseSiteBitFlags.RelativeZones);
        public bool DoPreventTruncatedUrls => HasFlag(AvailableGlimpseSiteBitFlags.PreventTruncatedUrls);
        public bool DoKeepUrlParameters => HasFlag(AvailableGlimpseSiteBitFlags.KeepUrlParameters);
        public bool DoCaptureAllNELErrors => HasFlag(AvailableGlimpseSiteBitFlags.CaptureAllNELErrors);
        public bool HasCustomTruncatedUrlsRegex => !string.IsNullOrEmpty(CustomTruncateUrlsRegexPattern);

        /// <summary>The site's share-data bit; setting it (orchestra benchmark clients) turns the bit on or off.</summary>
        public bool DoShareData
        {
            get => HasFlag(AvailableGlimpseSiteBitFlags.ShareData);
            // Sets or clears only the ShareData bit and keeps every other bit. The separate
            // ShareData property is stored on its own.
            set => GlimpseSiteFlags = value ? GlimpseSiteFlags | (int)AvailableGlimpseSiteBitFlags.ShareData : GlimpseSiteFlags & ~(int)AvailableGlimpseSiteBitFlags.ShareData;
        }

        /// <summary>Sonar (endpoint agent) sessions are not limited per session.</summary>
        public short? MaxPageViewsPerSessionIncludingSonarCheck => IsSonar ? null : MaxPageViewsPerSession;

        public FeederGlimpseSite() { }

        public FeederGlimpseSite(int id) { Id = id; }

        public FeederGlimpseSite(EF.GlimpseSite row)
        {
            Id = row.Id;
            DivisionId = row.DivisionId;
            Name = row.Name;
            // Only the Active status counts. Every other status reads as inactive.
            IsActive = row.StatusTypeId == (byte)AvailableStatusType.Active;
            GlimpseSiteType = (AvailableGlimpseSiteType)row.GlimpseSiteTypeId;
            GlimpseSiteFlags = row.GlimpseSiteFlags;
            HostRegexPattern = row.HostRegexPattern;
            HostRegexFlags = row.HostRegexFlags;
            Host = row.Host;
            CustomTruncateUrlsRegexPattern = row.CustomTruncateUrlsRegexPattern;
            // 0 stands for no package of the site's own.
            PackageId = row.GlimpseSitePackageId ?? 0;
            SampleRate = row.SampleRate;
            MaxPageViewsPerDay = row.MaxPageViewsPerDay;
            MaxPageViewsPerSession = row.MaxPageViewsPerSession;
            MaxWaterfallPageViewsPerSession = row.MaxWaterfallPageViewsPerSession;
            SonarGroupId = row.SonarGroupId;
            MaxUsers = row.MaxUsers;
            // Missing ids map to enum value 0, and a missing monitor type maps to None.
            EndpointDesktopApp = (AvailableGlimpseEndpointDesktopApp)(row.EndpointDesktopAppId ?? 0);
            EndpointMonitorType = row.EndpointMonitorTypeId.HasValue ? (AvailableMonitorType)row.EndpointMonitorTypeId.Value : AvailableMonitorType.None;
            EndpointFreqSec = row.EndpointFreqSec;
            EndpointStartTime = row.EndpointStartTime;
            EndpointEndTime = row.EndpointEndTime;
            EndpointTargetedObjectType = (AvailableObjectType)(row.EndpointTargetedObjectTypeId ?? 0);
            ChangeDate = row.ChangeDate;
        }

        /// <summary>A site made from a sonar default app takes the app's host, type, flags and limits.</summary>
        public FeederGlimpseSite(EF.GlimpseSite row, EF.GlimpseSonarDefaultApp app) : this(row)
        {
            // These replace the row's values. The regex setters also drop any cached regex.
            HostRegexPattern = app.HostRegexPattern;
            HostRegexFlags = app.HostRegexFlags;
            Host = app.Host;
            GlimpseSiteType = (AvailableGlimpseSiteType)app.GlimpseSiteTypeId;
            GlimpseSiteFlags = app.GlimpseSiteBitFlags;
            CustomTruncateUrlsRegexPattern = app.CustomTruncateUrlsRegexPattern;
            SampleRate = app.SampleRate;
            MaxPageViewsPerDay = app.MaxPageViewsPerDay;
            MaxPageViewsPerSession = app.MaxPageViewsPerSession;
            MaxWaterfallPageViewsPerSession = app.MaxWaterfallPageViewsPerSession;
            // The app's MaxUsers wins only when set; otherwise the site's value stays.
            MaxUsers = app.MaxUsers ?? MaxUsers;
            // The app's desktop app, else the site's, else 0.
            EndpointDesktopApp = (AvailableGlimpseEndpointDesktopApp)(app.EndpointDesktopAppId ?? row.EndpointDesktopAppId ?? 0);
            // Keeps the later of the two dates, so a change to either the site or the app shows up
            // as a newer ChangeDate.
            if (app.ChangeDate > ChangeDate) ChangeDate = app.ChangeDate;
        }

        /// <summary>
        /// True when any bit of flag is set. For a flag of several bits this does not require all
        /// of them.
        /// </summary>
        public bool HasFlag(AvailableGlimpseSiteBitFlags flag) => 0 != (GlimpseSiteFlags & (int)flag);

        /// <summary>The package the site bills against: its own, else the contract's, else the division's default.</summary>
        public FeederGlimpseSitePackage GetPackage(DateTime utcNow, FeederDivision division, bool isFirstDayOfMonth)
        {
            // Only EventWebforms sites fall back to DefaultEventPackage; others get null. The
            // fallback is one shared instance, so callers must not modify it.
            return PackageToUse ?? (GlimpseSiteType == AvailableGlimpseSiteType.EventWebforms ? FeederGlimpseSitePackage.DefaultEventPackage : null);
        }

        /// <summary>Matches a host or URL against the host regex, else compares it to the host.</summary>
        public bool IsHostMatch(string hostOrUrl)
        {
            // Null or empty input never matches.
            if (string.IsNullOrEmpty(hostOrUrl)) return false;
            // Without a pattern, this is a case-insensitive substring test: Host "shop" matches
            // any URL containing "SHOP". No host and no pattern matches nothing.
            if (string.IsNullOrEmpty(HostRegexPattern))
                return !string.IsNullOrEmpty(Host) && hostOrUrl.IndexOf(Host, StringComparison.OrdinalIgnoreCase) >= 0;
            // Stored flags replace IgnoreCase rather than adding to it, so flags of 0 make the
            // match case-sensitive.
            _hostRegex ??= new Regex(HostRegexPattern, (RegexOptions)(HostRegexFlags ?? (int)RegexOptions.IgnoreCase));
            return _hostRegex.IsMatch(hostOrUrl);
        }

        /// <summary>Masks group 1 of each match of the site's custom truncation regex with '*'.</summary>
        public string ValidateByCustomTruncateUrls(string url)
        {
            // Without a pattern the URL comes back unchanged.
            if (!HasCustomTruncatedUrlsRegex) return url;
            // Always case-insensitive. HostRegexFlags do not apply here.
            _customTruncateUrlsRegex ??= new Regex(CustomTruncateUrlsRegexPattern, RegexOptions.IgnoreCase);
            return GlimpseMatchDataFlyweight.ReplaceFirstPatternGroupWithAsterisk(url, _customTruncateUrlsRegex);
        }

        /// <summary>
        /// Active from the start time until the end time. With includeNextWindow a site that starts
        /// within one run interval already counts, so targeting is in place when it starts.
        /// </summary>
        public bool IsEndpointActiveByTime(DateTime utcNow, bool includeNextWindow = false)
        {
            if (!EndpointStartTime.HasValue) return false;
            var start = EndpointStartTime.Value;
            // Moves the start back by one run interval: a start of 12:00 with 900 s counts from
            // 11:45. Without a frequency the start does not move.
            if (includeNextWindow) start = start.AddSeconds(-(EndpointFreqSec ?? 0));
            // The start is inclusive and the end exclusive. No end time means open-ended.
            return start <= utcNow && (!EndpointEndTime.HasValue || utcNow < EndpointEndTime.Value);
        }

        /// <summary>The start of the run window holding utcNow: the start time plus whole run intervals.</summary>
        public DateTime GetEndpointScheduleTestWindow(DateTime utcNow)
        {
            // Without a start time, windows align to midnight of utcNow's date.
            var start = EndpointStartTime ?? utcNow.Date;
            // At least one second, so a null, zero or negative frequency cannot divide by zero.
            var freqTicks = TimeSpan.FromSeconds(Math.Max(1, EndpointFreqSec ?? 1)).Ticks;
            // At or before the start, the first window is the start itself.
            if (utcNow <= start) return start;
            // Integer division floors to whole intervals: a start of 10:00, 900 s and a now of
            // 10:37 give 10:30.
            return start.AddTicks((utcNow - start).Ticks / freqTicks * freqTicks);
        }

        /// <summary>A device is targeted by id, by its location, or by one of its labels, after the site's targeted object type.</summary>
        public bool IsEndpointTargeted(long deviceId, int locationId, List<long> labelIds)
        {
            var ids = EndpointTargetedObjectIds;
            // Without targets, no device is targeted.
            if (ids == null) return false;
            switch (EndpointTargetedObjectType)
            {
                case AvailableObjectType.GlimpseSonarDevice:
                    return ids.Contains(deviceId);
                case AvailableObjectType.GlimpseSonarLocation:
                    // The int location id widens to long for the lookup.
                    return ids.Contains(locationId);
                case AvailableObjectType.LabelValue:
                    // One shared label is enough. Null labels never match.
                    return labelIds != null && labelIds.Any(ids.Contains);
                default:
                    return false;
            }
        }

        public bool AddEndpointTargetedObject(EF.AssociatedEndpointScheduledTargeting row)
        {
            // Rows of another site are ignored. A duplicate id returns false and changes nothing.
            if (row == null || row.AssociatedObjectId != Id) return false;
            EndpointTargetedObjectIds ??= new List<long>();
            if (EndpointTargetedObjectIds.Contains(row.TargetedObjectId)) return false;
            EndpointTargetedObjectIds.Add(row.TargetedObjectId);
            return true;
        }

        public bool AddContentZone(FeederContentZone zone)
        {
            if (zone == null) return false;
            ListContentZones ??= new List<FeederContentZone>();
            // Zones are unique by Id. A second zone with the same Id is dropped.
            if (ListContentZones.Exists(z => z.Id == zone.Id)) return false;
            ListContentZones.Add(zone);
            return true;
        }

        public bool AddDataViewId(int dataViewId) => AddId(ref _listDataViewIds, dataViewId);

        public bool AddEndpointId(int pushApiEndpointId) => AddId(ref _listEndpointIds, pushApiEndpointId);

        private static bool AddId(ref List<int> list, int id)
        {
            // Passed by ref so the lazily created list lands in the caller's field.
            list ??= new List<int>();
            if (list.Contains(id)) return false;
            list.Add(id);
            return true;
        }

        public void AddInsightIndicator(int id, string token)
        {
            // A repeated token keeps the last id. Null or empty tokens are skipped.
            if (!string.IsNullOrEmpty(token)) (DictionaryInsightIndicators ??= new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase))[token] = id;
        }

        public void AddInsightTracepoint(int id, string token)
        {
            if (!string.IsNullOrEmpty(token)) (DictionaryInsightTracepoints ??= new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase))[token] = id;
        }

        public bool TryGetInsightIndicatorId(string token, out int id)
        {
            id = 0;
            // The null check comes first because Dictionary throws on a null key. id stays 0 on a
            // miss.
            return token != null && DictionaryInsightIndicators?.TryGetValue(token, out id) == true;
        }

        public bool TryGetInsightTracepointId(string token, out int id)
        {
            id = 0;
            return token != null && DictionaryInsightTracepoints?.TryGetValue(token, out id) == true;
        }

        /// <summary>Adds a page group; an index already in use keeps the first group.</summary>
        public bool AddPageGroup(FeederGlimpseSitePageGroup pageGroup)
        {
            // Null is also rejected. A rejected group returns false and changes nothing.
            if (pageGroup == null || LookupPageGroupByIndex(pageGroup.PageGroupIndex) != null) return false;
            (_listPageGroups ??= new List<FeederGlimpseSitePageGroup>()).Add(pageGroup);
            return true;
        }

        /// <summary>
        /// List.Sort is not stable, so groups with equal OrderNumber may come out in any order.
        /// </summary>
        public void SortPageGroups() => _listPageGroups?.Sort((a, b) => a.OrderNumber.CompareTo(b.OrderNumber));

        public FeederGlimpseSitePageGroup LookupPageGroupByIndex(byte index) => _listPageGroups?.Find(g => g.PageGroupIndex == index);

        /// <summary>
        /// 0 when no group has the index.
        /// </summary>
        public int LookupPageGroupId(byte index) => LookupPageGroupByIndex(index)?.Id ?? 0;

        public bool AddVariation(FeederGlimpseSiteVariation variation)
        {
            if (variation == null || LookupVariationByIndex(variation.VariationIndex) != null) return false;
            (_listVariations ??= new List<FeederGlimpseSiteVariation>()).Add(variation);
            return true;
        }

        public FeederGlimpseSiteVariation LookupVariationByIndex(byte index) => _listVariations?.Find(v => v.VariationIndex == index);

        public int LookupVariationId(byte index) => LookupVariationByIndex(index)?.Id ?? 0;

        public override void Write(BinaryWriter writer)
        {
            // The field order here must match Read exactly. Any change has to be made in both
            // places.
            base.Write(writer);
            writer.Write(Id);
            writer.Write(DivisionId);
            writer.WriteVarString1(Name);
            writer.Write(IsActive);
            writer.Write((int)GlimpseSiteType);
            writer.Write(GlimpseSiteFlags);
            writer.WriteVarString1(HostRegexPattern);
            // -1 stands for null, and Read turns any negative value into null, so negative values
            // are not kept.
            writer.Write(HostRegexFlags ?? -1);
            writer.WriteVarString1(Host);
            writer.WriteVarString1(CustomTruncateUrlsRegexPattern);
            writer.Write(PackageId);
            writer.Write(SampleRate);
            writer.Write(MaxPageViewsPerDay ?? -1);
            writer.Write(MaxPageViewsPerSession ?? -1);
            writer.Write(MaxWaterfallPageViewsPerSession ?? -1);
            writer.Write(SonarGroupId ?? -1);
            writer.Write(MaxUsers ?? -1);
            writer.Write((int)EndpointDesktopApp);
            writer.Write((int)EndpointMonitorType);
            writer.Write(EndpointFreqSec ?? -1);
            writer.Write(EndpointStartTime?.Ticks ?? -1L);
            writer.Write(EndpointEndTime?.Ticks ?? -1L);
            writer.Write((int)EndpointTargetedObjectType);
            // Written separately from the ShareData bit in GlimpseSiteFlags.
            writer.Write(ShareData);
            writer.Write(ChangeDate.Ticks);
            // Each list goes out as a count, then its items. Null and empty both write a count of
            // 0.
            WriteList(writer, EndpointTargetedObjectIds, writer.Write);
            WriteList(writer, _listDataViewIds, writer.Write);
            WriteList(writer, _listEndpointIds, writer.Write);
            // Written as key/value pairs in the dictionary's enumeration order.
            WriteList(writer, DictionaryInsightIndicators?.ToList(), p => { writer.WriteVarString1(p.Key); writer.Write(p.Value); });
            WriteList(writer, DictionaryInsightTracepoints?.ToList(), p => { writer.WriteVarString1(p.Key); writer.Write(p.Value); });
            WriteList(writer, _listPageGroups, g => g.Write(writer));
            WriteList(writer, _listVariations, v => v.Write(writer));
            WriteList(writer, ListContentZones, z => z.Write(writer));
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Same order as Write.
            Id = reader.ReadInt32();
            DivisionId = reader.ReadInt32();
            Name = reader.ReadVarString1();
            IsActive = reader.ReadBoolean();
            GlimpseSiteType = (AvailableGlimpseSiteType)reader.ReadInt32();
            GlimpseSiteFlags = reader.ReadInt32();
            // The setters clear the cached regexes, so the next match compiles the pattern just
            // read.
            HostRegexPattern = reader.ReadVarString1();
            HostRegexFlags = NullIfNegative(reader.ReadInt32());
            Host = reader.ReadVarString1();
            CustomTruncateUrlsRegexPattern = reader.ReadVarString1();
            PackageId = reader.ReadInt32();
            SampleRate = reader.ReadSingle();
            MaxPageViewsPerDay = NullIfNegative(reader.ReadInt32());
            MaxPageViewsPerSession = (short?)NullIfNegative(reader.ReadInt32());
            MaxWaterfallPageViewsPerSession = (short?)NullIfNegative(reader.ReadInt32());
            SonarGroupId = NullIfNegative(reader.ReadInt32());
            MaxUsers = NullIfNegative(reader.ReadInt32());
            EndpointDesktopApp = (AvailableGlimpseEndpointDesktopApp)reader.ReadInt32();
            EndpointMonitorType = (AvailableMonitorType)reader.ReadInt32();
            EndpointFreqSec = NullIfNegative(reader.ReadInt32());
            var ticks = reader.ReadInt64();
            // -1 ticks stands for no time. Stored times come back as UTC.
            EndpointStartTime = ticks < 0 ? null : new DateTime(ticks, DateTimeKind.Utc);
            ticks = reader.ReadInt64();
            EndpointEndTime = ticks < 0 ? null : new DateTime(ticks, DateTimeKind.Utc);
            EndpointTargetedObjectType = (AvailableObjectType)reader.ReadInt32();
            ShareData = reader.ReadBoolean();
            ChangeDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            EndpointTargetedObjectIds = ReadList(reader, reader.ReadInt64);
            _listDataViewIds = ReadList(reader, reader.ReadInt32);
            _listEndpointIds = ReadList(reader, reader.ReadInt32);
            // Rebuilt with the same case-insensitive comparer that AddInsightIndicator uses. A
            // count of 0 leaves the map null.
            DictionaryInsightIndicators = ReadList(reader, () => new KeyValuePair<string, int>(reader.ReadVarString1(), reader.ReadInt32()))?.ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
            DictionaryInsightTracepoints = ReadList(reader, () => new KeyValuePair<string, int>(reader.ReadVarString1(), reader.ReadInt32()))?.ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
            // Taken as written, without the index checks of AddPageGroup.
            _listPageGroups = ReadList(reader, () => FeederGlimpseSitePageGroup.ReadNew(reader));
            _listVariations = ReadList(reader, () => FeederGlimpseSiteVariation.ReadNew(reader));
            ListContentZones = ReadList(reader, () => { var zone = new FeederContentZone(); zone.Read(reader); return zone; });
        }

        private static int? NullIfNegative(int value) => value < 0 ? null : value;

        private static void WriteList<T>(BinaryWriter writer, List<T> list, Action<T> writeItem)
        {
            writer.Write(list?.Count ?? 0);
            list?.ForEach(writeItem);
        }

        private static List<T> ReadList<T>(BinaryReader reader, Func<T> readItem)
        {
            var count = reader.ReadInt32();
            // A count of 0 yields null, not an empty list, so an empty list reads back as null and
            // callers treat null as empty. A negative count throws from the List constructor.
            if (count == 0) return null;
            var list = new List<T>(count);
            for (var i = 0; i < count; i++) list.Add(readItem());
            return list;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var output = new HtmlWriter();
            output.TableKeyValueRecord("Site-ID", Id);
            output.TableKeyValueRecord("Division-ID", DivisionId);
            output.TableKeyValueRecord(nameof(Name), Name);
            output.TableKeyValueRecord("Is-Active", IsActive);
            output.TableKeyValueRecord("Site-Type", GlimpseSiteType);
            // Shows the pattern when no plain host is set.
            output.TableKeyValueRecord("Host", Host ?? HostRegexPattern);
            output.TableKeyValueRecord("Package-ID", PackageId);
            output.TableKeyValueRecord("Sonar-Group-ID", SonarGroupId ?? 0);
            output.TableKeyValueRecord("Count-Page-Groups", _listPageGroups?.Count ?? 0);
            output.TableKeyValueRecord("Count-Variations", _listVariations?.Count ?? 0);
            output.TableKeyValueRecord("Count-Content-Zones", ListContentZones?.Count ?? 0);
            return output.ToString();
        }
    }
}

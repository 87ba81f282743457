/*
 * Tracks, for one site and Orc2 flag, which endpoint devices were asked to run a scheduled test
 * and which answered, grouped by schedule window time and, when the site targets locations, also
 * by location id. IsLocationTargeted picks which of two nested maps is used: window → device id →
 * state flags, or window → location id → device id → state flags. AddDevice fills the active map
 * and merges Requested and Responded flags, and for bandwidth tests it checks with
 * GlimpseEndpointBandwidthRunsDictionaryJob. Find looks states up, ExpireOldScheduleWindows drops
 * windows before a cutoff, Write and Read persist the active map as a versioned binary record,
 * GetMonitorContent renders it as HTML, and Randomize builds sample instances. A private lock
 * object guards the maps in the methods that take it.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// One instance per site and Orc2 flag; Key, CompareTo and GetKey all combine SiteId with
    /// IsOrc2, while Equals also compares the map contents.
    /// </summary>
    public class GlimpseEndpointScheduledTestStateData : BaseVersionedData, IComparable<GlimpseEndpointScheduledTestStateData>, IEquatable<GlimpseEndpointScheduledTestStateData>, MivoRia.Common.Interfaces.Core.IKey, IRandomize
    {
        /// <summary>
        /// Write and Read use Version against this scale: above 1 adds the monitor type byte, above
        /// 2 adds IsOrc2, above 3 adds the target object type byte.
        /// </summary>
        public const byte CurrentVersionValue = 4;
        /// <summary>
        /// Class name for reference
        /// </summary>
        public const string ClassName = "GlimpseEndpointScheduledTestStateData";

        /// <summary>
        /// Each key is the class name plus a dotted suffix, for example
        /// GlimpseEndpointScheduledTestStateData.SiteId, and is passed as the key of the matching
        /// RandomizeParameter below.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCountDevicesKey = ClassName + ".CountDevices";
        public const string RandomizeCountLocationsKey = ClassName + ".CountLocations";
        public const string RandomizeCountScheduleWindowsKey = ClassName + ".CountScheduleWindows";
        public const string RandomizeDeviceIdKey = ClassName + ".DeviceId";
        public const string RandomizeDeviceTestStateKey = ClassName + ".DeviceTestState";
        public const string RandomizeEndpointMonitorTypeKey = ClassName + ".EndpointMonitorType";
        public const string RandomizeIsLocationTargetedKey = ClassName + ".IsLocationTargeted";
        public const string RandomizeIsOrc2Key = ClassName + ".IsOrc2";
        public const string RandomizeLocationIdKey = ClassName + ".LocationId";
        public const string RandomizeScheduleWindowMinuteDifferenceKey = ClassName + ".ScheduleWindowMinuteDifference";
        public const string RandomizeSiteIdKey = ClassName + ".SiteId";

        /// <summary>
        /// Maximum number of devices per location. Number is used on <see cref="BinaryWriter.Write(ushort)"/>.
        /// </summary>
        private const int MaxDevicesPerLocation = 65535;

        /// <summary>
        /// Maximum number of devices to monitor for <see cref="GetMonitorContent(MonitorFormat)"/>.
        /// </summary>
        private const int MaxDevicesToMonitor = 10;

        /// <summary>
        /// Maximum number of locations. Number is used on <see cref="BinaryWriter.Write(byte)"/>.
        /// </summary>
        private const int MaxLocations = 255;

        /// <summary>
        /// Maximum number of locations to monitor for <see cref="GetMonitorContent(MonitorFormat)"/>.
        /// </summary>
        private const int MaxLocationsToMonitor = 5;

        /// <summary>
        /// Enum descibes the state of endpoint device
        /// </summary>
        [Flags]
        public enum DeviceTestState : byte
        {
            /// <summary>
            /// Nothing
            /// </summary>
            None = 0,

            /// <summary>
            /// True if Glimpse Server requested an endpoint test
            /// </summary>
            Requested = 1,

            /// <summary>
            /// True if Glimpse Client responded to the the endpoint test
            /// </summary>
            Responded = 2,

            /// <summary>
            /// Value if both Requested and Responded.
            /// </summary>
            RequestedResponded = Requested | Responded
        }

        /// <summary>
        /// RandomizeParameter used by <see cref="Randomize"/> to control the Version of object that is randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            CurrentVersionValue);

        /// <summary>
        /// RandomizeParameter used by <see cref="Randomize"/> to control the range of 
        /// Device Ids that are randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountDevices = new RandomizeParameter(RandomizeCountDevicesKey,
            1, 20);

        /// <summary>
        /// RandomizeParameter used by <see cref="Randomize"/> to control the number 
        /// of location ids that are randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountLocations = new RandomizeParameter(RandomizeCountLocationsKey,
            1, 10);

        /// <summary>
        /// RandomizeParameter used by <see cref="Randomize"/> to control the number 
        /// of schedule windows that are randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountScheduleWindows = new RandomizeParameter(RandomizeCountScheduleWindowsKey,
            1, 10);

        /// <summary>
        /// RandomizeParameter used by <see cref="Randomize"/> to control the range of 
        /// Device Ids that are randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDeviceId = new RandomizeParameter(RandomizeDeviceIdKey,
            1000000, 10000000);

        /// <summary>
        /// The range runs from None (0) to RequestedResponded (3), so every combination of the two
        /// flags can be produced.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDeviceTestState = new RandomizeParameter(RandomizeDeviceTestStateKey,
            (byte)DeviceTestState.None, (byte)DeviceTestState.RequestedResponded);

        /// <summary>
        /// Monitor types are drawn from the numeric values that SyntheticUtility derives from the
        /// real-user endpoint bit flags, and Randomize stores the pick as a byte.
        /// </summary>
        private static readonly RandomizeParameter RandomizeEndpointMonitorType = new RandomizeParameter(RandomizeEndpointMonitorTypeKey,
            SyntheticUtility.ConvertMonitorTypeBitFlagsToNumericArray(SyntheticUtility.MonitorTypeBitFlagsRealUserAnyEndpoint));

        /// <summary>
        /// Randomize draws IsLocationTargeted from this parameter, which decides which of the two
        /// maps it builds.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsLocationTargeted = new BooleanRandomizeParameter(RandomizeIsLocationTargetedKey,
            25);

        /// <summary>
        /// Randomize reads this only when the randomized Version is above 2; otherwise IsOrc2 stays
        /// false.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsOrc2 = new BooleanRandomizeParameter(RandomizeIsOrc2Key,
            25);

        /// <summary>
        /// RandomizeParameter used by <see cref="Randomize"/> to control the range of 
        /// Location Ids that are randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLocationId = new RandomizeParameter(RandomizeLocationIdKey,
            100, 1000);

        /// <summary>
        /// Randomize spaces its schedule windows by one of these minute steps, stepping backward
        /// from its base time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeScheduleWindowMinuteDifference = new RandomizeParameter(RandomizeScheduleWindowMinuteDifferenceKey,
            1, 2, 3, 4, 5, 10, 15, 30, 60);

        /// <summary>
        /// RandomizeParameter used by <see cref="Randomize"/> to control the range of 
        /// Site Ids that are randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSiteId = new RandomizeParameter(RandomizeSiteIdKey,
            1000, 10000);

        /// <summary>
        /// Counts only the map selected by IsLocationTargeted, so an instance that has entries in
        /// the other map reports zero here; Write, GetMonitorContent and ExpireOldScheduleWindows
        /// use it to decide whether to walk a map.
        /// </summary>
        internal int CountScheduleWindows
        {
            get
            {
                return IsLocationTargeted
                    ? CountScheduleWindowsToLocations
                    : CountScheduleWindowsToDevices;
            }
        }

        /// <summary>
        /// A null map counts as zero, which is the state after the constructors and after Read in
        /// location mode.
        /// </summary>
        public int CountScheduleWindowsToDevices
        {
            get { return DictionaryScheduleWindowToDevices?.Count ?? 0; }
        }

        /// <summary>
        /// A null map counts as zero, which is the state after the constructors and after Read in
        /// device mode.
        /// </summary>
        public int CountScheduleWindowsToLocations
        {
            get { return DictionaryScheduleWindowToLocations?.Count ?? 0; }
        }

        /// <summary>
        /// Gets dictionary where ...
        /// Schedule Window -> Device ID -> Device State
        /// <para>Will be a non-null only when <see cref="IsLocationTargeted"/> is FALSE</para>
        /// </summary>
        public Dictionary<DateTime, Dictionary<long, DeviceTestState>> DictionaryScheduleWindowToDevices { get; private set; }

        /// <summary>
        /// Gets dictionary where ...
        /// Schedule Window -> Location ID -> Device ID -> Device State
        /// <para>Will be a non-null only when <see cref="IsLocationTargeted"/> is TRUE</para>
        /// </summary>
        public Dictionary<DateTime, Dictionary<int, Dictionary<long, DeviceTestState>>> DictionaryScheduleWindowToLocations { get; private set; }

        /// <summary>
        /// Gets value for <see cref="AvailableMonitorType"/>.
        /// </summary>
        public AvailableMonitorType EndpointMonitorType { get; private set; }

        /// <summary>
        /// When true, AddDevice checks with GlimpseEndpointBandwidthRunsDictionaryJob before
        /// storing a Requested state and reports Responded states to it.
        /// </summary>
        public bool IsBandwidthTest => EndpointMonitorType == AvailableMonitorType.eSRUNEndpoint_Bandwidth;

        /// <summary>
        /// Gets True where <see cref="DictionaryScheduleWindowToLocations"/> is used as a HashSet of schedule windows and locations
        /// </summary>
        public bool IsLocationTargeted { get; private set; }

        /// <summary>
        /// Gets value for <see cref="AvailableObjectType"/>.
        /// </summary>
        public AvailableObjectType TargetObjectType { get; private set; }

        /// <summary>
        /// Unlike the other properties this has a public setter, and it is part of Key and
        /// CompareTo, so changing it changes the value Key returns.
        /// </summary>
        public bool IsOrc2 { get; set; }

        /// <summary>
        /// Gets value for <see cref="Feeder.FeederGlimpseSite.Id"/>.
        /// </summary>
        public int SiteId { get; private set; }

        /// <summary>
        /// Held by Write, Read, GetMonitorContent, Find, AddDevice and ExpireOldScheduleWindows
        /// around their work on the maps; Clear, Randomize and InitializeDictionary do not take it.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// Gets current version.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Boxes the long from GetKey, so the same site id gives two different keys for the Orc2
        /// and non-Orc2 instances.
        /// </summary>
        public object Key => GetKey(SiteId, IsOrc2);

        /// <summary>
        /// Constructor used by reader
        /// </summary>
        public GlimpseEndpointScheduledTestStateData()
        {
        }

        /// <summary>
        /// Constructor sets all reference properties.
        /// </summary>
        /// <param name="site">Site is the source for key</param>
        public GlimpseEndpointScheduledTestStateData(FeederGlimpseSite site, bool isOrc2 = false)
        {
            // Both maps stay null here; AddDevice creates whichever one IsLocationTargeted selects
            // the first time a device is added.
            SiteId = site.Id;
            IsLocationTargeted = site.IsEndpointScheduledTestSiteUsingLocationTargeting;
            TargetObjectType = site.EndpointTargetedObjectType;
            IsOrc2 = isOrc2;
            EndpointMonitorType = site.EndpointMonitorType;
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key, so
        /// callers can get a parameter set aimed at an older record version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Find key for specified site id and orc2 flag.
        /// <para>If isOrc2 is TRUE, then return a high value (4294967296), to which the site id is added so it is >= this key.</para>
        /// </summary>
        internal static long GetKey(int siteId, bool isOrc2)
        {
            // 4294967296 is 2^32, which is larger than any int span, so Orc2 keys never collide
            // with non-Orc2 keys for any site id; for example site 1234 gives 1234, or 4294968530
            // with isOrc2.
            return (isOrc2 ? 4294967296L : 0L) + siteId;
        }

        /// <summary>
        /// Compares current object with another object of the same type. Note: hash object may
        /// be different. Only site ids and orc2 flags are compared.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(GlimpseEndpointScheduledTestStateData other)
        {
            // Orders by site id first; for equal ids bool.CompareTo puts false before true, so the
            // non-Orc2 instance of a site sorts ahead of its Orc2 instance.
            int comparison = SiteId.CompareTo(other.SiteId);
            if (0 == comparison)
            {
                comparison = IsOrc2.CompareTo(other.IsOrc2);
            }
            return comparison;
        }

        /// <summary>
        /// Record layout after the base fields: SiteId (int32), IsLocationTargeted (bool), window
        /// count (int32), the window entries, the version-gated tail, then an end-of-record marker;
        /// Read expects this exact order.
        /// </summary>
        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            // SiteId is written before the lock is taken; only the map section is written under
            // it, so the count and the entries come from the same map state.
            w.Write(SiteId);

            int count;
            byte v;

            lock (_lockObject)
            {
                w.Write(IsLocationTargeted);
                // The count comes from the map selected by IsLocationTargeted; when that map is
                // null or empty, zero is written and no window entries follow.
                count = CountScheduleWindows;
                w.Write(count);
                if (0 < count)
                {
                    if (!IsLocationTargeted)
                    {
                        foreach (var item in DictionaryScheduleWindowToDevices)
                        {
                            BinaryFileUtility.WriteDateTime(w, item.Key);

                            var dictitem = item.Value;

                            // The device count is capped to fit the ushort field; for example
                            // 70,000 devices writes 65535, and the check below stops the loop
                            // after 65535 pairs so the count matches the pairs that follow.
                            var lengthOfDictItem = (ushort)Math.Min(MaxDevicesPerLocation, dictitem.Count);
                            w.Write(lengthOfDictItem);
                            int i = 0;
                            foreach (var subitem in dictitem)
                            {
                                // The post-increment lets the first MaxDevicesPerLocation entries
                                // through and breaks on the next one, matching the capped count
                                // written above.
                                if (i++ >= MaxDevicesPerLocation)
                                {
                                    break;
                                }

                                // Each device pair is an int64 id followed by its state flags as
                                // one byte.
                                w.Write(subitem.Key);
                                w.Write((byte)subitem.Value);
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in DictionaryScheduleWindowToLocations)
                        {
                            BinaryFileUtility.WriteDateTime(w, item.Key);

                            var locationDict = item.Value;
                            // The location count is a single byte, so it is capped at 255; with
                            // 300 locations, 255 is written and the loop below stops after 255
                            // entries.
                            var locationCount = (byte)Math.Min(MaxLocations, locationDict.Count);
                            w.Write(locationCount);
                            // With zero locations only the count byte is written for this window,
                            // and Read then reads no location entries.
                            if (0 < locationCount)
                            {
                                int j = 0;
                                foreach (var itemLocation in locationDict)
                                {
                                    if (j++ >= MaxLocations)
                                    {
                                        break;
                                    }

                                    // The location id is written as an int32, then that location's
                                    // device count as a ushort, then the same id and state pairs
                                    // as device mode.
                                    w.Write(itemLocation.Key);

                                    var locationdictitem = itemLocation.Value;

                                    var lengthOfLocationdictItem = (ushort)Math.Min(MaxDevicesPerLocation, locationdictitem.Count);
                                    w.Write(lengthOfLocationdictItem);
                                    int i = 0;
                                    foreach (var subitem in locationdictitem)
                                    {
                                        if (i++ >= MaxDevicesPerLocation)
                                        {
                                            break;
                                        }

                                        w.Write(subitem.Key);
                                        w.Write((byte)subitem.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Version is checked here, after the map section, because the tail fields come last in
            // the record; each higher version appends one more field.
            v = Version;
            if (v > 1)
            {
                w.Write((byte)EndpointMonitorType);
                if (v > 2)
                {
                    w.Write(IsOrc2);
                    if (v > 3)
                    {
                        w.Write((byte)TargetObjectType);
                    }
                }
            }

            BinaryFileUtility.WriteEndOfRecord(w);
        }

        /// <summary>
        /// Reverses Write field by field; the Version value as it stands after base.Read decides
        /// how many tail fields are read.
        /// </summary>
        public override void Read(BinaryReader r)
        {
            base.Read(r);

            SiteId = r.ReadInt32();
            byte v;
            lock (_lockObject)
            {
                // IsLocationTargeted is read first because it decides which map layout follows in
                // the stream.
                IsLocationTargeted = r.ReadBoolean();

                // The window count is used both as the capacity of the new map and as the number
                // of window entries to read.
                var countScheduleWindows = r.ReadInt32();

                if (!IsLocationTargeted)
                {
                    // The map not used by this record is set to null, so after Read only the map
                    // matching IsLocationTargeted holds data and the count properties agree with
                    // it.
                    DictionaryScheduleWindowToLocations = null;
                    DictionaryScheduleWindowToDevices = new Dictionary<DateTime, Dictionary<long, DeviceTestState>>(countScheduleWindows);
                    for (int i = 0; i < countScheduleWindows; i++)
                    {
                        DateTime dtItem = BinaryFileUtility.ReadDateTime(r);
                        var dictItemLength = r.ReadUInt16();
                        var dictItmDeviceId = new Dictionary<long, DeviceTestState>();
                        for (int j = 0; j < dictItemLength; j++)
                        {
                            // Dictionary.Add throws on a repeated device id within one window, so
                            // a record whose window lists the same device twice fails to read.
                            dictItmDeviceId.Add(r.ReadInt64(), (DeviceTestState)r.ReadByte());
                        }

                        // The indexer is used here, so a repeated window time replaces the earlier
                        // entry instead of throwing.
                        DictionaryScheduleWindowToDevices[dtItem] = dictItmDeviceId;
                    }
                }
                else
                {
                    DictionaryScheduleWindowToDevices = null;
                    DictionaryScheduleWindowToLocations = new Dictionary<DateTime, Dictionary<int, Dictionary<long, DeviceTestState>>>(countScheduleWindows);
                    for (int i = 0; i < countScheduleWindows; i++)
                    {
                        DateTime dtItem = BinaryFileUtility.ReadDateTime(r);

                        // The location count is a single byte, matching the cap of 255 in Write.
                        byte countLocations = r.ReadByte();

                        Dictionary<int, Dictionary<long, DeviceTestState>> dictLocationToDevice = new Dictionary<int, Dictionary<long, DeviceTestState>>(countLocations);

                        // The loop counter is a byte, which is enough because countLocations can
                        // be at most 255.
                        for (byte j = 0; j < countLocations; j++)
                        {
                            int locationId = r.ReadInt32();

                            var dictItemLength = r.ReadUInt16();
                            var dictItmDeviceId = new Dictionary<long, DeviceTestState>();
                            for (int k = 0; k < dictItemLength; k++)
                            {
                                dictItmDeviceId.Add(r.ReadInt64(), (DeviceTestState)r.ReadByte());
                            }

                            // Repeated location ids within one window overwrite each other through
                            // the indexer, while repeated device ids still throw through Add.
                            dictLocationToDevice[locationId] = dictItmDeviceId;
                        }

                        DictionaryScheduleWindowToLocations[dtItem] = dictLocationToDevice;
                    }
                }
            }
            // The tail fields are reset before the version checks so that a record from version 1
            // ends with monitor type 0, IsOrc2 false and object type 0 rather than values left
            // from earlier use.
            EndpointMonitorType = 0;
            IsOrc2 = false;
            TargetObjectType = (AvailableObjectType)0;
            v = Version;
            if (v > 1)
            {
                EndpointMonitorType = (AvailableMonitorType)r.ReadByte();
                if (v > 2)
                {
                    IsOrc2 = r.ReadBoolean();
                    if (v > 3)
                    {
                        TargetObjectType = (AvailableObjectType)r.ReadByte();
                    }
                }
            }
            // Consumes the end-of-record marker written at the end of Write.
            BinaryFileUtility.ReadEndOfRecord(r);
        }

        /// <summary>
        /// Empties both maps but keeps the dictionary instances, and leaves IsLocationTargeted and
        /// the other properties unchanged; it does not take the lock.
        /// </summary>
        public void Clear()
        {
            DictionaryScheduleWindowToDevices?.Clear();
            DictionaryScheduleWindowToLocations?.Clear();
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            // The header comes from the monitor query singleton for the given format and does not
            // depend on this instance.
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        /// <summary>
        /// Builds an HTML key/value table of the scalar properties, then one nested table of
        /// schedule windows; each device cell lists at most MaxDevicesToMonitor devices and each
        /// window lists at most MaxLocationsToMonitor locations.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.TableKeyValueRecord("Version", Version)
                .TableKeyValueRecord("Site-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSiteJob.Instance, SiteId))
                .TableKeyValueRecord("Is-Location-Targeted?", IsLocationTargeted)
                .TableKeyValueRecord("Is-Orc2?", IsOrc2)
                .TableKeyValueRecord("Monitor-Type", EndpointMonitorType);

            // Only the map rendering runs under the lock; the scalar rows above are read without
            // it.
            lock (_lockObject)
            {
                int count = CountScheduleWindows;
                htmlWriter.Tr().Td($"Count-Schedule-Windows ({count})").Td();
                if (0 < count)
                {
                    // Both layouts start with the window time column and then add their own header
                    // cells.
                    htmlWriter.Table().Tr().Th("Schedule<br/>Window (UTC)");
                    if (!IsLocationTargeted)
                    {
                        htmlWriter.Th("#-of-Devices")
                            .Th("Device-Ids")
                            .TrEnd();
                        foreach (var kvp in DictionaryScheduleWindowToDevices)
                        {
                            var dev = kvp.Value;
                            var count2 = dev.Count;
                            htmlWriter.Tr().Td(DateTimeUtility.GetString(kvp.Key, DateTimeUtility.Format.Hr24)).Td(count2, "center").Td();
                            if (0 < count2)
                            {
                                int i = 0;
                                foreach (var kvp2 in dev)
                                {
                                    // The post-increment numbers the items from 1; the 11th item
                                    // gets a separator and then the overflow note in place of its
                                    // id, for example 13 devices show 10 ids and "...(3 more)"
                                    // from 13 - (11 - 1).
                                    if (0 < i++)
                                    {
                                        htmlWriter.Append(", ");
                                    }
                                    if (i > MaxDevicesToMonitor)
                                    {
                                        htmlWriter.Append($"...({count2 - (i - 1)} more)");
                                        break;
                                    }
                                    htmlWriter.Append($"{kvp2.Key}:{kvp2.Value}");
                                }
                            }
                            else
                            {
                                // A window with no devices still gets a filler in its cell so the
                                // row keeps all its columns.
                                htmlWriter.Space();
                            }
                            htmlWriter.TdEnd().TrEnd();
                        }
                    }
                    else
                    {
                        htmlWriter.Th("#-of-Locations")
                            .Th("Location-To-Devices")
                            .TrEnd();
                        foreach (var kvp in DictionaryScheduleWindowToLocations)
                        {
                            var dev = kvp.Value;
                            var count2 = dev.Count;
                            htmlWriter.Tr().Td(DateTimeUtility.GetString(kvp.Key, DateTimeUtility.Format.Hr24)).Td(count2, "center").Td();

                            // Each window holds a nested table of its locations with their device
                            // counts and device ids.
                            htmlWriter.Table().Tr()
                                .Th("Location-ID")
                                .Th("#-of-Devices")
                                .Th("Device-Ids")
                                .TrEnd();
                            int i = 0;
                            foreach (var kvp2 in dev)
                            {
                                // Only the first MaxLocationsToMonitor locations of a window are
                                // listed, and nothing shows how many were left out.
                                if (i++ >= MaxLocationsToMonitor)
                                {
                                    break;
                                }

                                var dict = kvp2.Value;

                                var count3 = dict.Count;

                                // For continent targeting the location key is cast to byte and
                                // shown as the AvailableContinent name; other object types show a
                                // link built from the matching feeder job.
                                if (AvailableObjectType.Continent == TargetObjectType)
                                {
                                    htmlWriter.Tr().Td((AvailableContinent)(byte)kvp2.Key).TrEnd();
                                }
                                else
                                {
                                    IMonitorQuery monitorAssociation = null;
                                    if (AvailableObjectType.CountryStateCity == TargetObjectType)
                                    {
                                        monitorAssociation = FeederCountryStateCityJob.Instance;
                                    }
                                    else if (AvailableObjectType.CountryState == TargetObjectType)
                                    {
                                        monitorAssociation = FeederCountryStateJob.Instance;
                                    }
                                    else if (AvailableObjectType.Country == TargetObjectType)
                                    {
                                        monitorAssociation = FeederCountryJob.Instance;
                                    }
                                    else
                                    {
                                        // Object types other than country, country-state and
                                        // country-state-city fall back to the sonar location job
                                        // for the link.
                                        monitorAssociation = FeederGlimpseSonarLocationJob.Instance;
                                    }

                                    htmlWriter.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(monitorAssociation, kvp2.Key))
                                        .Td(count3, "center")
                                        .Td();
                                }

                                int j = 0;
                                foreach (var kvp3 in dict)
                                {
                                    // Uses the same separator and overflow rule as the device-mode
                                    // cells: at most MaxDevicesToMonitor ids, then a "more" note
                                    // with the remaining count.
                                    if (0 < j++)
                                    {
                                        htmlWriter.Append(", ");
                                    }
                                    if (j > MaxDevicesToMonitor)
                                    {
                                        htmlWriter.Append($"...({count3 - (j - 1)} more)");
                                        break;
                                    }
                                    htmlWriter.Append($"{kvp3.Key}:{kvp3.Value}");
                                }
                                htmlWriter.TdEnd().TrEnd();
                            }

                            htmlWriter.TableEnd().TdEnd().TrEnd();
                        }
                    }
                }
                else
                {
                    htmlWriter.Space();
                }
                htmlWriter.TdEnd().TrEnd();
            }
            return htmlWriter.ToString();
        }

        /// <summary>
        /// After base.Equals, the scalar properties and both window counts must match; then each
        /// window of this instance is looked up in other, with device maps compared through
        /// SequenceEqual.
        /// </summary>
        public bool Equals(GlimpseEndpointScheduledTestStateData other)
        {
            bool check = base.Equals(other)
                && SiteId.Equals(other.SiteId)
                && IsLocationTargeted.Equals(other.IsLocationTargeted)
                && IsOrc2.Equals(other.IsOrc2)
                && EndpointMonitorType.Equals(other.EndpointMonitorType)
                && CountScheduleWindowsToDevices.Equals(other.CountScheduleWindowsToDevices)
                && CountScheduleWindowsToLocations.Equals(other.CountScheduleWindowsToLocations);

            if (check)
            {
                // The device and location checks run independently, and each runs only when this
                // instance has entries in that map; the earlier count equality ensures other has
                // the same number of windows.
                if (0 < CountScheduleWindowsToDevices)
                {
                    foreach (var kvp in DictionaryScheduleWindowToDevices)
                    {
                        var keyValue = kvp.Value;
                        // SequenceEqual walks both dictionaries in their enumeration order, so the
                        // two device maps count as equal only when they enumerate the same id and
                        // state pairs in the same order.
                        if (!other.DictionaryScheduleWindowToDevices.TryGetValue(kvp.Key, out Dictionary<long, DeviceTestState> otherValue)
                            || !keyValue.SequenceEqual(otherValue))
                        {
                            check = false;
                            break;
                        }
                    }
                }

                if (0 < CountScheduleWindowsToLocations)
                {
                    foreach (var kvp in DictionaryScheduleWindowToLocations)
                    {
                        var locationDictValue = kvp.Value;
                        // In location mode the location counts must match first; then each
                        // location of this window must exist in other with a device map that
                        // passes SequenceEqual.
                        if (!other.DictionaryScheduleWindowToLocations.TryGetValue(kvp.Key,
                                out var otherLocationDictValue)
                            || locationDictValue.Count != otherLocationDictValue.Count)
                        {
                            check = false;
                            break;
                        }

                        foreach (var locationKvp in locationDictValue)
                        {
                            var dictValue = locationKvp.Value;
                            if (!otherLocationDictValue.TryGetValue(locationKvp.Key, out var otherDictValue)
                                || !dictValue.SequenceEqual(otherDictValue))
                            {
                                check = false;
                                break;
                            }
                        }

                        // The inner break leaves only the location loop, so this check stops the
                        // window loop as well once a mismatch is found.
                        if (!check)
                        {
                            break;
                        }
                    }
                }
            }


            return check;
        }

        /// <summary>
        /// Replaces the contents with random data drawn from the parameters, using the defaults
        /// above where the dictionary has no override, and sets the fields in the order their
        /// version gates need.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            SiteId = RandomizeUtility.RandomInt(parameters, RandomizeSiteId);
            IsLocationTargeted = RandomizeUtility.RandomBoolean(parameters, RandomizeIsLocationTargeted);

            // Window times step back from this base time: with minuteDiff 15 and three windows
            // they are base, base − 15 minutes and base − 30 minutes.
            var dtNow = DateTimeUtility.TruncateToHour(DateTime.UtcNow, 1);
            var countItems = RandomizeUtility.RandomInt(parameters, RandomizeCountScheduleWindows);
            var minuteDiff = (int)RandomizeUtility.RandomInt(parameters, RandomizeScheduleWindowMinuteDifference);
            if (!IsLocationTargeted)
            {
                // The device map is created only in the non-targeted branch; Clear above has
                // already emptied any existing map.
                DictionaryScheduleWindowToDevices = new Dictionary<DateTime, Dictionary<long, DeviceTestState>>(countItems);
                for (int i = 0; i < countItems; i++)
                {
                    DateTime dt = dtNow.AddMinutes(-i * minuteDiff);
                    var dictItemLength = RandomizeUtility.RandomUShort(parameters, RandomizeCountDevices);
                    var dictItmDeviceId = new Dictionary<long, DeviceTestState>();
                    for (int j = 0; j < dictItemLength; j++)
                    {
                        // Device ids are stored through the indexer, so repeated random ids
                        // collapse and a window may end up with fewer devices than the drawn
                        // count.
                        dictItmDeviceId[RandomizeUtility.RandomLong(parameters, RandomizeDeviceId)] = (DeviceTestState)RandomizeUtility.RandomByte(parameters, RandomizeDeviceTestState);
                    }
                    DictionaryScheduleWindowToDevices[dt] = dictItmDeviceId;
                }
            }
            else
            {
                DictionaryScheduleWindowToLocations = new Dictionary<DateTime, Dictionary<int, Dictionary<long, DeviceTestState>>>(countItems);
                for (int i = 0; i < countItems; i++)
                {
                    DateTime dt = dtNow.AddMinutes(-i * minuteDiff);
                    var countLocationId = RandomizeUtility.RandomUShort(parameters, RandomizeCountLocations);
                    var dictByDatetime = new Dictionary<int, Dictionary<long, DeviceTestState>>(countLocationId);
                    for (int j = 0; j < countLocationId; j++)
                    {
                        // Repeated random location ids also collapse through the indexer below, so
                        // a window may have fewer locations than countLocationId.
                        var locationId = RandomizeUtility.RandomInt(parameters, RandomizeLocationId);
                        var dictItemLength = RandomizeUtility.RandomUShort(parameters, RandomizeCountDevices);
                        var dictItmDeviceId = new Dictionary<long, DeviceTestState>();
                        for (int k = 0; k < dictItemLength; k++)
                        {
                            dictItmDeviceId[RandomizeUtility.RandomLong(parameters, RandomizeDeviceId)] = (DeviceTestState)RandomizeUtility.RandomByte(parameters, RandomizeDeviceTestState);
                        }

                        dictByDatetime[locationId] = dictItmDeviceId;
                    }

                    DictionaryScheduleWindowToLocations[dt] = dictByDatetime;
                }
            }

            // The tail fields are reset and then filled according to the randomized Version,
            // matching what Read would give for a record of that version.
            EndpointMonitorType = 0;
            IsOrc2 = false;

            var version = Version;
            if (version > 1)
            {
                EndpointMonitorType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeEndpointMonitorType);
                if (version > 2)
                {
                    IsOrc2 = RandomizeUtility.RandomBoolean(parameters, RandomizeIsOrc2);
                }
            }
        }

        /// <summary>
        /// Find device state at the specified schedule window.
        /// </summary>
        /// <param name="scheduleWindow"></param>
        /// <param name="deviceId"></param>
        /// <param name="locationId"></param>
        /// <param name="state">Return value. Default is <see cref="DeviceTestState.None"/>.</param>
        /// <returns>True if found, false otherwise.</returns>
        public bool Find(DateTime scheduleWindow, long deviceId, int locationId, out DeviceTestState state)
        {
            // state starts as None so callers see None whenever nothing is found.
            bool found = false;
            Dictionary<long, DeviceTestState> dictDevice = null;
            Dictionary<int, Dictionary<long, DeviceTestState>> locationDictDevice = null;
            state = DeviceTestState.None;
            lock (_lockObject)
            {
                // In device mode locationId is ignored; in location mode the window, the location
                // and the device must all exist for a match.
                if (!IsLocationTargeted)
                {
                    // A null map makes the null-conditional chain yield false, so the lookup ends
                    // with found false.
                    if (DictionaryScheduleWindowToDevices?.TryGetValue(scheduleWindow, out dictDevice) ?? false)
                    {
                        found = dictDevice.TryGetValue(deviceId, out state);
                    }
                }
                else if (DictionaryScheduleWindowToLocations?.TryGetValue(scheduleWindow, out locationDictDevice) ?? false)
                {
                    if (locationDictDevice.TryGetValue(locationId, out dictDevice))
                    {
                        found = dictDevice.TryGetValue(deviceId, out state);
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Adds device to a schedule window.
        /// </summary>
        /// <param name="maxDevices">if zero or negative, use maximum value of unsigned short</param>
        /// <returns>True if added, false otherwise. We cannot add duplicate entries because of internal hash. Or, if <see cref="Dictionary{TKey,TValue}.Count"/> has reached the maximum number of devices.</returns>
        public bool AddDevice(DateTime scheduleWindow, int sonarGroupId, long deviceId, int locationId, DeviceTestState deviceState, int maxDevices, DateTime utcNow)
        {
            // A device id of 0 is rejected before any locking or bandwidth checks.
            if (0 == deviceId) return false;

            var added = false;
            Dictionary<int, Dictionary<long, DeviceTestState>> locationDictDevice = null;
            lock (_lockObject)
            {
                Dictionary<long, DeviceTestState> dictDevice = null;

                if (IsBandwidthTest)
                {
                    // The check runs only for exactly Requested; a combined RequestedResponded
                    // state skips it. If the job instance is null the comparison with false fails
                    // and the add goes on.
                    if (deviceState == DeviceTestState.Requested)
                    {
                        if (GlimpseEndpointBandwidthRunsDictionaryJob.Instance?.CanRequestBandwidthTestRun(sonarGroupId, deviceId, utcNow) == false)
                        {
                            return false;
                        }
                    }

                    // The response is reported to the bandwidth job before the add is decided, so
                    // it is reported even when the add below returns false.
                    if (deviceState == DeviceTestState.Responded)
                    {
                        GlimpseEndpointBandwidthRunsDictionaryJob.Instance?
                            .ResponseToBandwidthTestRun(sonarGroupId, deviceId, utcNow);
                    }
                }

                if (!IsLocationTargeted)
                {
                    // The selected maps and the window entry are created on demand, so a window
                    // entry can remain even when the device is not added.
                    if (DictionaryScheduleWindowToDevices == null)
                    {
                        DictionaryScheduleWindowToDevices = new Dictionary<DateTime, Dictionary<long, DeviceTestState>>();
                    }
                    if (!DictionaryScheduleWindowToDevices.TryGetValue(scheduleWindow, out dictDevice))
                    {
                        dictDevice = new Dictionary<long, DeviceTestState>();
                        DictionaryScheduleWindowToDevices.Add(scheduleWindow, dictDevice);
                    }
                }
                else
                {
                    if (DictionaryScheduleWindowToLocations == null)
                    {
                        DictionaryScheduleWindowToLocations = new Dictionary<DateTime, Dictionary<int, Dictionary<long, DeviceTestState>>>();
                    }
                    if (!DictionaryScheduleWindowToLocations.TryGetValue(scheduleWindow, out locationDictDevice))
                    {
                        locationDictDevice = new Dictionary<int, Dictionary<long, DeviceTestState>>();
                        DictionaryScheduleWindowToLocations.Add(scheduleWindow, locationDictDevice);
                    }
                    // A new location is created only while the window holds fewer than
                    // MaxLocations locations; past that dictDevice stays null and the add fails.
                    if (!locationDictDevice.TryGetValue(locationId, out dictDevice)
                        && (locationDictDevice.Count < MaxLocations))
                    {
                        dictDevice = new Dictionary<long, DeviceTestState>();
                        locationDictDevice.Add(locationId, dictDevice);
                    }
                }


                DeviceTestState savestate = DeviceTestState.None;

                if (dictDevice != null)
                {
                    DeviceTestState state;
                    if (!dictDevice.TryGetValue(deviceId, out state))
                    {
                        // The cap is maxDevices limited to 65535, or 65535 when maxDevices is zero
                        // or negative; for example maxDevices 100 allows a new device only while
                        // the window or location holds fewer than 100.
                        maxDevices = maxDevices <= 0 ? MaxDevicesPerLocation : Math.Min(MaxDevicesPerLocation, maxDevices);

                        if (dictDevice.Count < maxDevices)
                        {
                            savestate = deviceState;
                            added = true;
                        }
                    }
                    else if (0 == (state & deviceState))
                    {
                        savestate = (DeviceTestState)((byte)state | (byte)deviceState);
                        added = true;
                    }
                }

                if (added
                    && IsBandwidthTest
                    && deviceState == DeviceTestState.Requested)
                {
                    // After a Requested state passes the local checks, the bandwidth job must
                    // accept the run; a null job instance counts as accepted.
                    added = GlimpseEndpointBandwidthRunsDictionaryJob.Instance?.RequestForBandwidthTestRun(sonarGroupId, deviceId, utcNow) ?? true;
                    // If the job refuses, a location map left empty by this call is removed again;
                    // locationDictDevice is set only in location mode, so in device mode an empty
                    // device map stays.
                    if (!added && dictDevice.Count == 0 && locationDictDevice != null)
                    {
                        locationDictDevice.Remove(locationId);
                    }
                }

                if (added)
                {
                    // The state is stored only after every check has passed, so a refused request
                    // leaves no device entry.
                    dictDevice[deviceId] = savestate;
                }
            }

            return added;
        }

        /// <summary>
        /// Expire old schedule windows.
        /// </summary>
        /// <param name="scheduleWindowMin"></param>
        /// <returns>Count of deleted schedule windows</returns>
        public int ExpireOldScheduleWindows(DateTime scheduleWindowMin)
        {
            // Returns how many windows were removed from the map selected by IsLocationTargeted;
            // the other map is not touched.
            int deleted = 0;
            lock (_lockObject)
            {
                int count = CountScheduleWindows;

                if (0 < count)
                {
                    // Expired keys are gathered into a list first so the dictionary is not changed
                    // while its key collection is being enumerated.
                    List<DateTime> listExpiredDt = new List<DateTime>();
                    if (!IsLocationTargeted)
                    {
                        foreach (var kvp in DictionaryScheduleWindowToDevices.Keys)
                        {
                            // The comparison is strict: with windows at 10:00, 10:15 and 10:30 and
                            // a minimum of 10:15, only 10:00 is removed and 1 is returned.
                            if (kvp < scheduleWindowMin)
                            {
                                listExpiredDt.Add(kvp);
                            }
                        }

                        deleted = listExpiredDt.Count;
                        if (0 < deleted)
                        {
                            foreach (var expiredDt in listExpiredDt)
                            {
                                DictionaryScheduleWindowToDevices.Remove(expiredDt);
                            }
                        }
                    }
                    else
                    {
                        foreach (var kvp in DictionaryScheduleWindowToLocations.Keys)
                        {
                            if (kvp < scheduleWindowMin)
                            {
                                listExpiredDt.Add(kvp);
                            }
                        }

                        deleted = listExpiredDt.Count;
                        if (0 < deleted)
                        {
                            foreach (var expiredDt in listExpiredDt)
                            {
                                DictionaryScheduleWindowToLocations.Remove(expiredDt);
                            }
                        }
                    }
                }
            }

            return deleted;
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        public void InitializeDictionary()
        {
            // Replaces the device map with a new empty one, discarding its entries, without
            // touching the location map or IsLocationTargeted and without taking the lock.
            DictionaryScheduleWindowToDevices = new Dictionary<DateTime, Dictionary<long, DeviceTestState>>();
        }
    }
}

/*
 * Holds, for one site and IsOrc2 flag, which devices have been requested and have responded in
 * each scheduled test window. The data is kept either per window or, when the site uses location
 * targeting, per window and then per location id. AddDevice records or merges DeviceTestState
 * flags under a lock and consults the bandwidth runs job for bandwidth tests. Find looks states
 * up, and ExpireOldScheduleWindows drops windows older than a cutoff. Write and Read move the
 * nested structure through a binary stream, capping counts to fit their fields and appending
 * fields by version. Read, Write, Find, AddDevice, the monitor view and expiry each use only the
 * dictionary that matches IsLocationTargeted.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Instances are identified by SiteId plus IsOrc2, both for ordering in CompareTo and for the
    /// Int64 built by GetKey.
    /// </summary>
    public class GlimpseEndpointScheduledTestStateData : BaseVersionedData, IComparable<GlimpseEndpointScheduledTestStateData>, IEquatable<GlimpseEndpointScheduledTestStateData>, IKey, IRandomize
    {
        /// <summary>
        /// Serialization version written by this code; Write and Read append one trailing field for
        /// each version above 1, up to TargetObjectType at version 4.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        public const String ClassName = "GlimpseEndpointScheduledTestStateData";
        /// <summary>
        /// Randomize keys are the class name plus a suffix, so callers can override a single
        /// parameter in the dictionary passed to Randomize.
        /// </summary>
        public const String RandomizeVersionKey = ClassName + ".Version";
        public const String RandomizeCountDevicesKey = ClassName + ".CountDevices";
        public const String RandomizeCountLocationsKey = ClassName + ".CountLocations";
        public const String RandomizeCountScheduleWindowsKey = ClassName + ".CountScheduleWindows";
        public const String RandomizeDeviceIdKey = ClassName + ".DeviceId";
        public const String RandomizeDeviceTestStateKey = ClassName + ".DeviceTestState";
        public const String RandomizeEndpointMonitorTypeKey = ClassName + ".EndpointMonitorType";
        public const String RandomizeIsLocationTargetedKey = ClassName + ".IsLocationTargeted";
        public const String RandomizeIsOrc2Key = ClassName + ".IsOrc2";
        public const String RandomizeLocationIdKey = ClassName + ".LocationId";
        public const String RandomizeScheduleWindowMinuteDifferenceKey = ClassName + ".ScheduleWindowMinuteDifference";
        public const String RandomizeSiteIdKey = ClassName + ".SiteId";

        /// <summary>
        /// Bit flags, so a device that was requested and then responded carries RequestedResponded
        /// (1 | 2 = 3); AddDevice relies on this to merge states with a bitwise OR.
        /// </summary>
        [Flags]
        public enum DeviceTestState : byte
        {
            None = 0,
            Requested = 1,
            Responded = 2,
            RequestedResponded = Requested + Responded
        };

        /// <summary>
        /// Device count per device dictionary is written as a UInt16, so 65535 is the most Write
        /// can store and AddDevice can accept.
        /// </summary>
        private const int MaxDevicesPerLocation = ushort.MaxValue;
        /// <summary>
        /// Display-only cap: GetMonitorContent lists at most this many device ids per cell before
        /// summarising the rest as "...(N more)".
        /// </summary>
        private const int MaxDevicesToMonitor = 10;
        /// <summary>
        /// Location count per window is written as a single byte, so Write truncates at 255 and
        /// AddDevice stops creating new locations at that count.
        /// </summary>
        private const int MaxLocations = byte.MaxValue;
        /// <summary>
        /// Display-only cap on the number of location rows shown per schedule window in
        /// GetMonitorContent; locations past this are not listed.
        /// </summary>
        private const int MaxLocationsToMonitor = 5;

        /// <summary>
        /// Number of windows in whichever dictionary the current mode uses; Write, the monitor view
        /// and expiry read this rather than either specific count.
        /// </summary>
        internal int CountScheduleWindows { get { 
                return IsLocationTargeted ? CountScheduleWindowsToLocations : CountScheduleWindowsToDevices; } }

        public int CountScheduleWindowsToDevices { get { 
                // Yields 0 while the dictionary is still null, which is the state after the site
                // constructor until AddDevice, Read, Randomize or InitializeDictionary creates it.
                return null != DictionaryScheduleWindowToDevices ? DictionaryScheduleWindowToDevices.Count : 0; } }

        public int CountScheduleWindowsToLocations { get { 
                return null != DictionaryScheduleWindowToLocations ? DictionaryScheduleWindowToLocations.Count : 0; } }

        /// <summary>
        /// Non-location mode: schedule window to (device id to state). Left null after Read in
        /// location mode.
        /// </summary>
        public Dictionary<DateTime, Dictionary<Int64, DeviceTestState>> DictionaryScheduleWindowToDevices { get; private set; }
        /// <summary>
        /// Location mode: schedule window to (location id to (device id to state)). Left null after
        /// Read in non-location mode.
        /// </summary>
        public Dictionary<DateTime, Dictionary<Int32, Dictionary<Int64, DeviceTestState>>> DictionaryScheduleWindowToLocations { get; private set; }

        public AvailableMonitorType EndpointMonitorType { get; private set; }
        /// <summary>
        /// True only for the real-user bandwidth monitor type; AddDevice then checks requests with
        /// the bandwidth runs job and reports responses to it.
        /// </summary>
        public Boolean IsBandwidthTest { get { return (AvailableMonitorType.RealUserBandwidth == EndpointMonitorType); } }
        public Boolean IsLocationTargeted { get; private set; }
        public AvailableObjectType TargetObjectType { get; private set; }

        public Boolean IsOrc2 { get; set; }
        public Int32 SiteId { get; private set; }

        public override Byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>
        /// Boxed Int64 from GetKey, so the Orc2 and non-Orc2 records of one site get different
        /// keys.
        /// </summary>
        public Object Key { get { return GetKey(SiteId, IsOrc2); } }

        /// <summary>
        /// Taken by Write, Read, GetMonitorContent, Find, AddDevice and ExpireOldScheduleWindows
        /// around their work on the dictionaries.
        /// </summary>
        private Object _lockObject = new Object();

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Default ranges for Randomize; the parameters dictionary passed in may supply
        /// replacements under the matching keys.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountDevices = new RandomizeParameter(RandomizeCountDevicesKey, 1, 20);
        private static readonly RandomizeParameter RandomizeCountLocations = new RandomizeParameter(RandomizeCountLocationsKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountScheduleWindows = new RandomizeParameter(RandomizeCountScheduleWindowsKey, 1, 10);
        private static readonly RandomizeParameter RandomizeDeviceId = new RandomizeParameter(RandomizeDeviceIdKey, 1000000, 10000000);
        /// <summary>
        /// Bounds 0 and 3 match the lowest and highest DeviceTestState values, None and
        /// RequestedResponded.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDeviceTestState = new RandomizeParameter(RandomizeDeviceTestStateKey, 0, 3);
        /// <summary>
        /// Monitor types are drawn from the numeric values of the real-user endpoint flag set, so
        /// Randomize only produces endpoint monitor types.
        /// </summary>
        private static readonly RandomizeParameter RandomizeEndpointMonitorType = new RandomizeParameter(RandomizeEndpointMonitorTypeKey,
                SyntheticUtility.ConvertMonitorTypeBitFlagsToNumericArray(SyntheticUtility.MonitorTypeBitFlagsRealUserAnyEndpoint));
        private static readonly RandomizeParameter RandomizeIsLocationTargeted = new BooleanRandomizeParameter(RandomizeIsLocationTargetedKey, 25);
        private static readonly RandomizeParameter RandomizeIsOrc2 = new BooleanRandomizeParameter(RandomizeIsOrc2Key, 25);
        private static readonly RandomizeParameter RandomizeLocationId = new RandomizeParameter(RandomizeLocationIdKey, 100, 1000);
        /// <summary>
        /// Gap in minutes between consecutive randomized schedule windows, picked from this fixed
        /// list.
        /// </summary>
        private static readonly RandomizeParameter RandomizeScheduleWindowMinuteDifference = new RandomizeParameter(RandomizeScheduleWindowMinuteDifferenceKey, 1, 2, 3, 4, 5, 10, 15, 30, 60);
        private static readonly RandomizeParameter RandomizeSiteId = new RandomizeParameter(RandomizeSiteIdKey, 1000, 10000);

        /// <summary>
        /// Parameterless form used before Read or Randomize fills the instance.
        /// </summary>
        public GlimpseEndpointScheduledTestStateData() { }

        /// <summary>
        /// Copies the site's id, targeting mode, target object type and monitor type; both
        /// dictionaries stay null until first use.
        /// </summary>
        public GlimpseEndpointScheduledTestStateData(FeederGlimpseSite site,Boolean isOrc2 = false)
        {
            SiteId = site.Id;
            IsLocationTargeted = site.IsEndpointScheduledTestSiteUsingLocationTargeting;
            TargetObjectType = site.EndpointTargetedObjectType;
            IsOrc2 = isOrc2;
            EndpointMonitorType = site.EndpointMonitorType;
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key, so the
        /// version parameter can be adjusted for the requested version.
        /// </summary>
        static public IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Adds 2^32 (uint.MaxValue + 1) when isOrc2 is set, moving Orc2 keys above every Int32
        /// site id. Example: site 42 gives 42 without Orc2 and 4294967338 with it.
        /// </summary>
        internal static Int64 GetKey(int siteId, Boolean isOrc2)
        {
            return ((isOrc2) ? (((Int64)uint.MaxValue) + 1) : 0) + siteId;
        }

        /// <summary>
        /// Orders by SiteId first, then by IsOrc2 with false before true, matching the two parts of
        /// the key.
        /// </summary>
        public int CompareTo(GlimpseEndpointScheduledTestStateData other)
        {
            int compareValue = SiteId.CompareTo(other.SiteId);

            if (0 == compareValue) compareValue = IsOrc2.CompareTo(other.IsOrc2);

            return compareValue;
        }

        /// <summary>
        /// Layout: base fields, SiteId, targeting flag, window count, then per window its DateTime
        /// and nested counts and entries, then versioned trailing fields and an end-of-record
        /// marker. Read must consume exactly this order.
        /// </summary>
        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            w.Write(SiteId);

            int nScheduleWindows;

            // The mode flag, the count and the entries are taken under one lock so that AddDevice
            // or expiry cannot change the dictionary between writing the count and writing the
            // entries.
            lock (_lockObject)
            {
                w.Write(IsLocationTargeted);

                nScheduleWindows = CountScheduleWindows;

                w.Write(nScheduleWindows);

                if (0 < nScheduleWindows)
                {
                    if (!IsLocationTargeted)
                    {
                        foreach (KeyValuePair<DateTime, Dictionary<Int64, DeviceTestState>> scheduleWindowToDeviceKvp in DictionaryScheduleWindowToDevices)
                        {
                            BinaryFileUtility.WriteDateTime(w, scheduleWindowToDeviceKvp.Key);

                            Dictionary<Int64, DeviceTestState> deviceToTestStateDictionary = scheduleWindowToDeviceKvp.Value;

                            // Count is capped to fit the UInt16 field. Example: 70000 devices
                            // writes 65535, and the loop below stops after 65535 entries so the
                            // stream matches the count.
                            UInt16 nDevices = (UInt16)Math.Min(MaxDevicesPerLocation, deviceToTestStateDictionary.Count);

                            w.Write(nDevices);

                            var countDevices = 0;

                            foreach (KeyValuePair<Int64, DeviceTestState> deviceKvp in deviceToTestStateDictionary)
                            {
                                // Post-increment check: entries 1 through 65535 are written and
                                // the 65536th stops the loop, keeping the entries in line with
                                // nDevices.
                                if (MaxDevicesPerLocation <= countDevices++) break;

                                w.Write(deviceKvp.Key);
                                w.Write((Byte)deviceKvp.Value);
                            }
                        }
                    }
                    else
                    {
                        foreach (KeyValuePair<DateTime, Dictionary<int, Dictionary<Int64, DeviceTestState>>> scheduleWindowToLocationKvp in DictionaryScheduleWindowToLocations)
                        {
                            BinaryFileUtility.WriteDateTime(w, scheduleWindowToLocationKvp.Key);

                            Dictionary<int, Dictionary<Int64, DeviceTestState>> locationToDeviceDictionary = scheduleWindowToLocationKvp.Value;

                            // Capped to the byte field; with 300 locations, 255 is written and the
                            // loop below writes only the first 255 in enumeration order.
                            Byte nLocations = (Byte)Math.Min(MaxLocations, locationToDeviceDictionary.Count);

                            w.Write(nLocations);

                            if (0 < nLocations)
                            {
                                var countLocations = 0;

                                foreach (KeyValuePair<int, Dictionary<Int64, DeviceTestState>> locationKvp in locationToDeviceDictionary)
                                {
                                    if (MaxLocations <= countLocations++) break;

                                    w.Write(locationKvp.Key);

                                    Dictionary<Int64, DeviceTestState> deviceToTestStateDictionary = locationKvp.Value;

                                    UInt16 nDevices = (UInt16)Math.Min(MaxDevicesPerLocation, deviceToTestStateDictionary.Count);

                                    w.Write(nDevices);

                                    var countDevices = 0;

                                    foreach (KeyValuePair<Int64, DeviceTestState> deviceKvp in deviceToTestStateDictionary)
                                    {
                                        if (MaxDevicesPerLocation <= countDevices++) break;

                                        w.Write(deviceKvp.Key);
                                        w.Write((Byte)deviceKvp.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Each field is written only when Version is above its threshold, so older-version
            // records keep their shorter layout; Read uses the same thresholds.
            Byte version = Version;

            if (1 < version)
            {
                w.Write((Byte)EndpointMonitorType);

                if (2 < version)
                {
                    w.Write(IsOrc2);

                    if (3 < version) w.Write((Byte)TargetObjectType);
                }
            }

            // Closes the record; Read ends with the matching ReadEndOfRecord call.
            BinaryFileUtility.WriteEndOfRecord(w);
        }

        /// <summary>
        /// Mirrors Write field by field and replaces the dictionaries with new ones, so previous
        /// contents are discarded rather than merged.
        /// </summary>
        public override void Read(BinaryReader r)
        {
            base.Read(r);

            SiteId = r.ReadInt32();

            lock (_lockObject)
            {
                IsLocationTargeted = r.ReadBoolean();

                // Used as the initial capacity of the new window dictionary as well as the loop
                // count.
                int nScheduleWindows = r.ReadInt32();

                if (!IsLocationTargeted)
                {
                    // Only one dictionary is kept after reading; the other mode's dictionary is
                    // set to null.
                    DictionaryScheduleWindowToLocations = null;

                    DictionaryScheduleWindowToDevices = new Dictionary<DateTime, Dictionary<Int64, DeviceTestState>>(nScheduleWindows);

                    for (int i = 0 ; i < nScheduleWindows ; i++)
                    {
                        DateTime scheduleWindow = BinaryFileUtility.ReadDateTime(r);
                        UInt16 nDevices = r.ReadUInt16();

                        Dictionary<Int64, DeviceTestState> deviceToTestStateDictionary = new Dictionary<long, DeviceTestState>();

                        for (int j = 0 ; j < nDevices ; j++)
                        {
                            // Add throws on a duplicate device id within one window; Write's
                            // source is a dictionary, so its output holds each id once per window.
                            deviceToTestStateDictionary.Add(r.ReadInt64(), (DeviceTestState)r.ReadByte());
                        }

                        DictionaryScheduleWindowToDevices[scheduleWindow] = deviceToTestStateDictionary;
                    }
                }
                else
                {
                    DictionaryScheduleWindowToDevices = null;

                    DictionaryScheduleWindowToLocations = new Dictionary<DateTime, Dictionary<int, Dictionary<Int64, DeviceTestState>>>(nScheduleWindows);

                    for (int i = 0 ; i < nScheduleWindows ; i++)
                    {
                        DateTime scheduleWindow = BinaryFileUtility.ReadDateTime(r);

                        // Location count is one byte, matching Write's cap of 255.
                        Byte nLocations = r.ReadByte();

                        Dictionary<int, Dictionary<Int64, DeviceTestState>> locationToDeviceDictionary = new Dictionary<int, Dictionary<long, DeviceTestState>>((int)nLocations);

                        for (Byte j = 0 ; j < nLocations ; j++)
                        {
                            int locationId = r.ReadInt32();
                            UInt16 nDevices = r.ReadUInt16();

                            Dictionary<Int64, DeviceTestState> deviceToTestStateDictionary = new Dictionary<long, DeviceTestState>();

                            for (int k = 0 ; k < nDevices ; k++)
                            {
                                deviceToTestStateDictionary.Add(r.ReadInt64(), (DeviceTestState)r.ReadByte());
                            }

                            locationToDeviceDictionary[locationId] = deviceToTestStateDictionary;
                        }

                        DictionaryScheduleWindowToLocations[scheduleWindow] = locationToDeviceDictionary;
                    }
                }
            }

            // Defaults are set first so that records from older versions, which stop before these
            // fields, leave them at None or false.
            EndpointMonitorType = AvailableMonitorType.None;
            IsOrc2 = false;
            TargetObjectType = AvailableObjectType.None;

            Byte version = Version;

            if (1 < version)
            {
                EndpointMonitorType = (AvailableMonitorType)r.ReadByte();

                if (2 < version)
                {
                    IsOrc2 = r.ReadBoolean();

                    if (3 < version) TargetObjectType = (AvailableObjectType)r.ReadByte();
                }
            }

            BinaryFileUtility.ReadEndOfRecord(r);
        }

        /// <summary>
        /// Empties whichever dictionaries exist but keeps the instances; a null dictionary stays
        /// null.
        /// </summary>
        public void Clear()
        {
            DictionaryScheduleWindowToDevices?.Clear();

            DictionaryScheduleWindowToLocations?.Clear();
        }

        public override String GetMonitorHeader(MonitorFormat format)
        {
            // Header comes from the shared key-value monitor helper; the rows come from
            // GetMonitorContent.
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        /// <summary>
        /// Builds an HTML key-value table of the scalar fields, then one nested table with a row
        /// per schedule window, trimmed by MaxDevicesToMonitor and MaxLocationsToMonitor.
        /// </summary>
        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter hw = new HtmlWriter();

            hw
                .TableKeyValueRecord("Version", Version)

                    .TableKeyValueRecord("Site-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSiteJob.Instance, SiteId))
                    .TableKeyValueRecord("Is-Location-Targeted?", IsLocationTargeted)
                    .TableKeyValueRecord("Is-Orc2?", IsOrc2)
                    .TableKeyValueRecord("Monitor-Type", EndpointMonitorType)
                ;

            // Locked so the count and the enumerations below see the same contents while AddDevice
            // or expiry run on other threads.
            lock (_lockObject)
            {
                int nScheduleWindows = CountScheduleWindows;

                hw
                    .Tr()
                        .Td($"Count-Schedule-Windows ({nScheduleWindows})")
                        .Td()
                ;

                if (0 < nScheduleWindows)
                {
                    hw
                        .Table()
                            .Tr()
                                .Th("Schedule<br/>Window (UTC)")
                            ;

                    if (!IsLocationTargeted)
                    {
                        hw
                                .Th("#-of-Devices")
                                .Th("Device-Ids")

                            .TrEnd()
                        ;

                        // Each row shows the window in UTC, the device count and up to
                        // MaxDevicesToMonitor "id:state" pairs.
                        foreach (KeyValuePair<DateTime, Dictionary<Int64, DeviceTestState>> scheduleWindowToDeviceKvp in DictionaryScheduleWindowToDevices)
                        {
                            Dictionary<Int64, DeviceTestState> devicesDictionary = scheduleWindowToDeviceKvp.Value;

                            int nDevices = devicesDictionary.Count;

                            hw
                                .Tr()
                                    .Td(DateTimeUtility.GetString(scheduleWindowToDeviceKvp.Key, DateTimeUtility.Format.MonitorFull_UTC))
                                    .Td(nDevices, HtmlWriter.AlignmentValue.Center)
                                    .Td()
                                ;

                            if (0 < nDevices)
                            {
                                var countDevices = 0;

                                foreach (KeyValuePair<Int64, DeviceTestState> deviceIdKvp in devicesDictionary)
                                {
                                    // The separator is appended before the cap check, so the
                                    // "more" note follows a comma like any other item.
                                    if (0 < countDevices++) hw.Append(", ");

                                    // Example with 13 devices: on the 11th, countDevices becomes
                                    // 11, which passes 10, so "...(13 - 10 = 3 more)" is appended
                                    // and the loop stops.
                                    if (MaxDevicesToMonitor < countDevices)
                                    {
                                        hw.Append($"...({nDevices - (countDevices - 1)} more)");

                                        break;
                                    }

                                    hw.Append($"{deviceIdKvp.Key}:{deviceIdKvp.Value}");
                                }
                            }
                            else
                            {
                                hw.Space();
                            }

                            hw
                                    .TdEnd()
                                .TrEnd()
                            ;
                        }
                    }
                    else
                    {
                        hw
                                .Th("#-of-Locations")
                                .Th("Location-To-Devices")

                            .TrEnd()
                        ;

                        foreach (KeyValuePair<DateTime, Dictionary<int, Dictionary<Int64, DeviceTestState>>> scheduleWindowToLocationKvp in DictionaryScheduleWindowToLocations)
                        {
                            Dictionary<int, Dictionary<Int64, DeviceTestState>> locationDictionary = scheduleWindowToLocationKvp.Value;

                            // Holds the location count for the "#-of-Locations" column, not a
                            // device count.
                            int nDevices = locationDictionary.Count;

                            hw
                                .Tr()
                                    .Td(DateTimeUtility.GetString(scheduleWindowToLocationKvp.Key, DateTimeUtility.Format.MonitorFull_UTC))
                                    .Td(nDevices, HtmlWriter.AlignmentValue.Center)
                                    .Td()

                                    .Table()
                                        .Tr()
                                            .Th("Location-ID")
                                            .Th("#-of-Devices")
                                            .Th("Device-Ids")

                                        .TrEnd()
                            ;

                            var countLocations = 0;

                            foreach (KeyValuePair<int, Dictionary<Int64, DeviceTestState>> locationIdKvp in locationDictionary)
                            {
                                // Only the first MaxLocationsToMonitor locations get a row; the
                                // rest are skipped without a "more" note.
                                if (MaxLocationsToMonitor <= countLocations++) break;

                                Dictionary<Int64, DeviceTestState> devicesDictionary = locationIdKvp.Value;

                                int countDevices = devicesDictionary.Count;

                                int locationId = locationIdKvp.Key;

                                // For continent targeting the location id is a continent value,
                                // cast through Byte to AvailableContinent for display.
                                if (AvailableObjectType.Continent == TargetObjectType)
                                {
                                    hw
                                            .Tr()
                                                .Td((AvailableContinent)(Byte)locationId)
                                                .Td(countDevices, HtmlWriter.AlignmentValue.Center)
                                                .Td()
                                    ;
                                }
                                else
                                {
                                    // The target object type picks which feeder job's monitor page
                                    // the location anchor links to; any other type falls back to
                                    // the sonar location job.
                                    IMonitorQuery mq = null;

                                    if (AvailableObjectType.Country_State_City == TargetObjectType) mq = FeederCountryStateCityJob.Instance;
                                    else if (AvailableObjectType.Country_State == TargetObjectType) mq = FeederCountryStateJob.Instance;
                                    else if (AvailableObjectType.Country == TargetObjectType) mq = FeederCountryJob.Instance;
                                    else mq = FeederGlimpseSonarLocationJob.Instance;

                                    hw
                                            .Tr()
                                                .Td(MonitorQuerySingleton.GetMonitorAnchor(mq, locationId))
                                                .Td(countDevices, HtmlWriter.AlignmentValue.Center)
                                                .Td()
                                    ;
                                }

                                int countDevices2 = 0;

                                foreach (KeyValuePair<Int64, DeviceTestState> deviceIdKvp in devicesDictionary)
                                {
                                    if (0 < countDevices2++) hw.Append(", ");

                                    // Same truncation as the device-only view, counted per
                                    // location row: the 11th device ends the list with the
                                    // remaining count.
                                    if (MaxDevicesToMonitor < countDevices2)
                                    {
                                        hw.Append($"...({countDevices - (countDevices2 - 1)} more)");

                                        break;
                                    }

                                    hw.Append($"{deviceIdKvp.Key}:{deviceIdKvp.Value}");
                                }

                                hw
                                                .TdEnd()
                                            .TrEnd()
                                ;
                            }

                            hw
                                    .TableEnd()
                                    .TdEnd()
                                .TrEnd()
                            ;
                        }
                    }

                    hw
                        .TableEnd();
                }
                else
                {
                    hw.Space();
                }

                hw
                        .TdEnd()
                    .TrEnd()
                ;
            }

            return hw.ToString();
        }

        /// <summary>
        /// Compares base data, the scalar fields and both window counts first, then each window's
        /// contents; the nested checks run only when those already match.
        /// </summary>
        public Boolean Equals(GlimpseEndpointScheduledTestStateData other)
        {
            var equals = base.Equals(other)
                && SiteId.Equals(other.SiteId)
                && IsLocationTargeted.Equals(other.IsLocationTargeted)
                && IsOrc2.Equals(other.IsOrc2)
                && EndpointMonitorType.Equals(other.EndpointMonitorType)
                && CountScheduleWindowsToDevices.Equals(other.CountScheduleWindowsToDevices)
                && CountScheduleWindowsToLocations.Equals(other.CountScheduleWindowsToLocations);

            if (equals)
            {
                if (0 < CountScheduleWindowsToDevices)
                {
                    foreach (KeyValuePair<DateTime, Dictionary<Int64, DeviceTestState>> scheduleWindowToDeviceKvp in DictionaryScheduleWindowToDevices)
                    {
                        Dictionary<Int64, DeviceTestState> deviceDictionary = scheduleWindowToDeviceKvp.Value;

                        Dictionary<Int64, DeviceTestState> otherDeviceDictionary = null;

                        // SequenceEqual compares the key-value pairs in enumeration order, so
                        // matching device sets must also enumerate in the same order.
                        if (!other.DictionaryScheduleWindowToDevices.TryGetValue(scheduleWindowToDeviceKvp.Key, out otherDeviceDictionary)
                            || !deviceDictionary.SequenceEqual(otherDeviceDictionary))
                        {
                            equals = false;

                            break;
                        }
                    }
                }

                if (0 < CountScheduleWindowsToLocations)
                {
                    foreach (KeyValuePair<DateTime, Dictionary<Int32, Dictionary<Int64, DeviceTestState>>> scheduleWindowToLocationKvp in DictionaryScheduleWindowToLocations)
                    {
                        Dictionary<Int32, Dictionary<Int64, DeviceTestState>> locationDictionary = scheduleWindowToLocationKvp.Value;

                        Dictionary<Int32, Dictionary<Int64, DeviceTestState>> otherLocationDictionary = null;

                        // Window counts were already equal, so finding each of this side's windows
                        // in the other, with equal location counts, covers all windows.
                        if (!other.DictionaryScheduleWindowToLocations.TryGetValue(scheduleWindowToLocationKvp.Key, out otherLocationDictionary)
                            || (locationDictionary.Count != otherLocationDictionary.Count))
                        {
                            equals = false;

                            break;
                        }

                        foreach (KeyValuePair<int, Dictionary<Int64, DeviceTestState>> locationKvp in locationDictionary)
                        {
                            Dictionary<Int64, DeviceTestState> devicesDictionary = locationKvp.Value;

                            Dictionary<Int64, DeviceTestState> otherDeviceDictionary = null;

                            if (!otherLocationDictionary.TryGetValue(locationKvp.Key, out otherDeviceDictionary)
                                || !devicesDictionary.SequenceEqual(otherDeviceDictionary))
                            {
                                equals = false;

                                break;
                            }
                        }

                        // The inner break leaves only the location loop; this stops the window
                        // loop once a mismatch is found.
                        if (!equals) break;
                    }
                }
            }

            return equals;
        }

        /// <summary>
        /// Declared with new, so it hides the inherited member of the same name. Clears existing
        /// data, then rebuilds the instance from parameters, filling only the dictionary for the
        /// drawn targeting mode.
        /// </summary>
        public new void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            SiteId = RandomizeUtility.RandomInt(parameters, RandomizeSiteId);
            IsLocationTargeted = RandomizeUtility.RandomBoolean(parameters, RandomizeIsLocationTargeted);

            // Windows are laid out backwards from this hour-truncated time. Example: 3 windows
            // with a 15-minute gap give max, max - 15 and max - 30 minutes.
            DateTime scheduleWindowMax = DateTimeUtility.TruncateToHour(DateTime.UtcNow, 1);
            int nScheduleWindows = RandomizeUtility.RandomInt(parameters, RandomizeCountScheduleWindows);
            int minuteDifference = RandomizeUtility.RandomInt(parameters, RandomizeScheduleWindowMinuteDifference);

            if (!IsLocationTargeted)
            {
                DictionaryScheduleWindowToDevices = new Dictionary<DateTime, Dictionary<Int64, DeviceTestState>>(nScheduleWindows);

                for (Int32 i = 0 ; i < nScheduleWindows ; i++)
                {
                    DateTime scheduleWindow = scheduleWindowMax.AddMinutes(-(i * minuteDifference));
                    UInt16 nDevices = RandomizeUtility.RandomUShort(parameters, RandomizeCountDevices);

                    Dictionary<Int64, DeviceTestState> deviceToTestStateDictionary = new Dictionary<long, DeviceTestState>();

                    for (UInt16 j = 0 ; j < nDevices ; j++)
                    {
                        // Assignment through the indexer means a repeated random device id
                        // overwrites the earlier entry, so a window can end up with fewer devices
                        // than drawn.
                        deviceToTestStateDictionary[RandomizeUtility.RandomLong(parameters, RandomizeDeviceId)] = (DeviceTestState)RandomizeUtility.RandomByte(parameters, RandomizeDeviceTestState);
                    }

                    DictionaryScheduleWindowToDevices[scheduleWindow] = deviceToTestStateDictionary;
                }
            }
            else
            {
                DictionaryScheduleWindowToLocations = new Dictionary<DateTime, Dictionary<Int32, Dictionary<Int64, DeviceTestState>>>(nScheduleWindows);

                for (Int32 i = 0 ; i < nScheduleWindows ; i++)
                {
                    DateTime scheduleWindow = scheduleWindowMax.AddMinutes(-(i * minuteDifference));
                    UInt16 nLocations = RandomizeUtility.RandomUShort(parameters, RandomizeCountLocations);

                    Dictionary<Int32, Dictionary<Int64, DeviceTestState>> locationToDeviceDictionary = new Dictionary<int, Dictionary<long, DeviceTestState>>(nLocations);

                    for (Int32 j = 0 ; j < nLocations ; j++)
                    {
                        int locationId = RandomizeUtility.RandomInt(parameters, RandomizeLocationId);
                        UInt16 nDevices = RandomizeUtility.RandomUShort(parameters, RandomizeCountDevices);

                        Dictionary<Int64, DeviceTestState> deviceToTestStateDictionary = new Dictionary<long, DeviceTestState>();

                        for (UInt16 k = 0 ; k < nDevices ; k++)
                        {
                            deviceToTestStateDictionary[RandomizeUtility.RandomLong(parameters, RandomizeDeviceId)] = (DeviceTestState)RandomizeUtility.RandomByte(parameters, RandomizeDeviceTestState);
                        }

                        // A repeated random location id likewise replaces the earlier location's
                        // devices.
                        locationToDeviceDictionary[locationId] = deviceToTestStateDictionary;
                    }

                    DictionaryScheduleWindowToLocations[scheduleWindow] = locationToDeviceDictionary;
                }
            }

            // Defaults cover version 1, which has none of the trailing fields; each later field is
            // drawn only when Version is high enough to serialize it.
            EndpointMonitorType = AvailableMonitorType.None;
            IsOrc2 = false;

            if (1 < Version)
            {
                EndpointMonitorType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeEndpointMonitorType);

                if (2 < Version)
                {
                    IsOrc2 = RandomizeUtility.RandomBoolean(parameters, RandomizeIsOrc2);
                }
            }
        }

        /// <summary>
        /// Returns true with the stored state when the window, the device and (in location mode)
        /// the location all exist; otherwise false with state None. locationId is ignored in
        /// non-location mode.
        /// </summary>
        public Boolean Find(DateTime scheduleWindow,Int64 deviceId,int locationId,out DeviceTestState state)
        {
            var found = false;

            Dictionary<Int64, DeviceTestState> deviceDictionary = null;
            Dictionary<Int32, Dictionary<Int64, DeviceTestState>> locationDictionary = null;

            state = DeviceTestState.None;

            lock (_lockObject)
            {
                if (!IsLocationTargeted)
                {
                    // The null-conditional plus ?? false treats a dictionary that was never
                    // created as a miss.
                    if (DictionaryScheduleWindowToDevices?.TryGetValue(scheduleWindow, out deviceDictionary) ?? false)
                        found = deviceDictionary.TryGetValue(deviceId, out state);
                }
                else
                {
                    if (DictionaryScheduleWindowToLocations?.TryGetValue(scheduleWindow, out locationDictionary) ?? false)
                    {
                        if (locationDictionary.TryGetValue(locationId, out deviceDictionary)) found = deviceDictionary.TryGetValue(deviceId, out state);
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Records deviceState for a device in a window, creating the window and location entries
        /// as needed, and returns true only when the stored state changes. Device id 0 is always
        /// rejected.
        /// </summary>
        public Boolean AddDevice(DateTime scheduleWindow, int sonarGroupId, Int64 deviceId, int locationId, DeviceTestState deviceState,
            Int32 maxDevices, DateTime utcNow)
        {
            if (0 == deviceId)
            {
                return false;
            }

            var added = false;

            Dictionary<Int32, Dictionary<Int64, DeviceTestState>> locationDictionary = null;

            lock (_lockObject)
            {
                Dictionary<Int64, DeviceTestState> deviceDictionary = null;
                // For bandwidth tests the runs job is consulted before any change. A missing job
                // instance is treated as permission, through ?? true.
                if (IsBandwidthTest)
                {
                    if (DeviceTestState.Requested == deviceState && !(GlimpseEndpointBandwidthRunsDictionaryJob.Instance?.CanRequestBandwidthTestRun(sonarGroupId,
                            deviceId, utcNow) ?? true))
                    {
                        return false;
                    }

                    // The response is reported to the runs job whether or not the state below ends
                    // up being stored.
                    if (DeviceTestState.Responded == deviceState)
                    {
                        GlimpseEndpointBandwidthRunsDictionaryJob.Instance?.ResponseToBandwidthTestRun(sonarGroupId, deviceId, utcNow);
                    }
                }

                if (!IsLocationTargeted)
                {
                    if (null == DictionaryScheduleWindowToDevices) DictionaryScheduleWindowToDevices = new Dictionary<DateTime, Dictionary<long, DeviceTestState>>();

                    if (!DictionaryScheduleWindowToDevices.TryGetValue(scheduleWindow, out deviceDictionary))
                    {
                        deviceDictionary = new Dictionary<long, DeviceTestState>();

                        DictionaryScheduleWindowToDevices.Add(scheduleWindow, deviceDictionary);
                    }
                }
                else
                {
                    if (null == DictionaryScheduleWindowToLocations) DictionaryScheduleWindowToLocations = new Dictionary<DateTime, Dictionary<Int32, Dictionary<Int64, DeviceTestState>>>();

                    if (!DictionaryScheduleWindowToLocations.TryGetValue(scheduleWindow, out locationDictionary))
                    {
                        locationDictionary = new Dictionary<int, Dictionary<long, DeviceTestState>>();

                        DictionaryScheduleWindowToLocations.Add(scheduleWindow, locationDictionary);
                    }

                    // New locations are created only while the window holds fewer than
                    // MaxLocations (255); past that deviceDictionary stays null and nothing is
                    // added.
                    if (!locationDictionary.TryGetValue(locationId, out deviceDictionary))
                    {
                        if (locationDictionary.Count < MaxLocations)
                        {
                            deviceDictionary = new Dictionary<long, DeviceTestState>();

                            locationDictionary.Add(locationId, deviceDictionary);
                        }
                    }
                }

                DeviceTestState currentState = DeviceTestState.None;

                if (null != deviceDictionary)
                {
                    if (!deviceDictionary.TryGetValue(deviceId, out DeviceTestState dictionaryDeviceState))
                    {
                        // A maxDevices of zero or less means no caller limit, leaving the 65535
                        // cap; otherwise the smaller of the two. Example: 20 accepts a new device
                        // only while fewer than 20 are stored.
                        maxDevices = (0 >= maxDevices) ? MaxDevicesPerLocation : Math.Min(MaxDevicesPerLocation, maxDevices);

                        if (deviceDictionary.Count < maxDevices)
                        {
                            currentState = deviceState;

                            added = true;
                        }
                    }
                    else
                    {
                        // A known device is updated only when none of the new bits are already
                        // set. Example: stored Requested (1) plus Responded (2) gives 1 & 2 = 0,
                        // so the state becomes 3; a second Requested is refused.
                        if (0 == (dictionaryDeviceState & deviceState))
                        {
                            currentState = dictionaryDeviceState | deviceState;

                            added = true;
                        }
                    }
                }

                // A new bandwidth request is recorded with the runs job only after the local
                // checks pass, and a refusal from the job undoes the add.
                if (added && IsBandwidthTest && deviceState == DeviceTestState.Requested)
                {
                    added = GlimpseEndpointBandwidthRunsDictionaryJob.Instance?.RequestForBandwidthTestRun(sonarGroupId, deviceId, utcNow) ?? true;

                    // When the refused device would have been the first in its location, the
                    // location entry (which may have just been created) is removed; the window
                    // entry remains.
                    if (!added && 0 == deviceDictionary.Count) locationDictionary?.Remove(locationId);
                }

                // The state is stored only here, after every check, so a refused call leaves the
                // device entries untouched.
                if (added) deviceDictionary[deviceId] = currentState;
            }

            return added;
        }

        /// <summary>
        /// Removes every window strictly earlier than scheduleWindowMin from the dictionary for the
        /// current mode and returns how many were removed, or 0 when there are none.
        /// </summary>
        public int ExpireOldScheduleWindows(DateTime scheduleWindowMin)
        {
            int nScheduleWindows = 0;

            lock (_lockObject)
            {
                nScheduleWindows = CountScheduleWindows;

                if (0 < nScheduleWindows)
                {
                    // Keys are gathered first and removed afterwards because a Dictionary cannot
                    // be changed while its Keys are being enumerated.
                    List<DateTime> scheduleWindowRemoval = new List<DateTime>();

                    if (!IsLocationTargeted)
                    {
                        foreach (DateTime scheduleWindowKey in DictionaryScheduleWindowToDevices.Keys)
                        {
                            if (scheduleWindowKey < scheduleWindowMin) scheduleWindowRemoval.Add(scheduleWindowKey);
                        }

                        // The variable is reused: from here it holds the number of windows being
                        // removed, which is what the method returns.
                        nScheduleWindows = scheduleWindowRemoval.Count;

                        if (0 < nScheduleWindows)
                        {
                            foreach (DateTime scheduleWindowKey in scheduleWindowRemoval)
                            {
                                DictionaryScheduleWindowToDevices.Remove(scheduleWindowKey);
                            }
                        }
                    }
                    else
                    {
                        foreach (DateTime scheduleWindowKey in DictionaryScheduleWindowToLocations.Keys)
                        {
                            if (scheduleWindowKey < scheduleWindowMin) scheduleWindowRemoval.Add(scheduleWindowKey);
                        }

                        nScheduleWindows = scheduleWindowRemoval.Count;

                        if (0 < nScheduleWindows)
                        {
                            foreach (DateTime scheduleWindowKey in scheduleWindowRemoval)
                            {
                                DictionaryScheduleWindowToLocations.Remove(scheduleWindowKey);
                            }
                        }
                    }
                }
            }

            return nScheduleWindows;
        }

        /// <summary>
        /// Replaces the device dictionary with a new empty one, dropping any existing windows; the
        /// location dictionary is left as it is.
        /// </summary>
        public void InitializeDictionary()
        {
            DictionaryScheduleWindowToDevices = new Dictionary<DateTime, Dictionary<long, DeviceTestState>>();
        }
    }
}

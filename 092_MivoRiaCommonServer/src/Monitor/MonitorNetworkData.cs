/*
 * Tracks per-interface network throughput. Init takes a static snapshot of each up interface once,
 * under a shared lock: its name, speed, addresses, DNS servers and byte counters. Each Update call
 * reads the current IPv4 counters and turns the change since the previous call into bytes per
 * second and a percentage of link speed, storing one result per device in the instance. The
 * snapshot table and the previous timestamp are static, so they advance on whichever instance
 * calls Update. The instance results are shown as HTML monitor cells, written to binary or JSON,
 * compared, cloned and randomized.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
    public class MonitorNetworkData : BaseVersionedData, ICloneable, IEquatable<MonitorNetworkData>,
        IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Chooses which rate a display or total uses: Total is received plus sent, while Received
        /// and Sent are one direction each; in every switch below, any value not listed falls to
        /// Total.
        /// </summary>
        public enum NetworkBytesType { Total, Received, Sent }
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "MonitorNetworkData";

        public const string RandomizeDeviceCountKey = ClassName + ".DeviceCount";
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Metric descriptions built once in the static constructor from the format below and
        /// attached to the metrics that Update adds.
        /// </summary>
        public static readonly string MonitorDescriptionBytes;
        public static readonly string MonitorDescriptionBytesReceived;

        private static readonly RandomizeParameter RandomizeDeviceCount = new RandomizeParameter(
            RandomizeDeviceCountKey, 1, 5);
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// A threshold in bytes per second, since Update compares it with bytesPerSec and
        /// bytesReceivedPerSec; below it no time-interval metric is added.
        /// </summary>
        private const int MinNetworkBytesToCountTowardsTimeIntervalStats = 1024; // 1 KB

        /// <summary>
        /// Per-instance results keyed by device name; the sorted order means
        /// GetMonitorContentNoCell numbers devices in name order.
        /// </summary>
        private SortedDictionary<string, MonitorNetworkDeviceData> _dictionaryDeviceData = new
            SortedDictionary<string, MonitorNetworkDeviceData>();

        /// <summary>
        /// Time of the previous snapshot, set by Init and then by every Update; Update divides
        /// counter deltas by the seconds since this time.
        /// </summary>
        private static DateTime _prevTimestampUtc;
        /// <summary>
        /// Shared device table built by Init and keyed by device name, holding each device's fixed
        /// facts and its last raw counters; the reference is read under _lockObject.
        /// </summary>
        private static SortedDictionary<string, NetworkInfoFlyweight> _dictionaryDevicesStatic;
        /// <summary>
        /// Holds the first unicast address string of each up, non-loopback device; only true is
        /// ever stored, so a successful lookup means a match.
        /// </summary>
        private static Dictionary<string, bool> _dictionaryDeviceAddressesStatic;
        private static object _lockObject;
        /// <summary>
        /// Only assigned inside Init while still false, so once any up device passes the IPv6 check
        /// it stays true.
        /// </summary>
        private static bool _isIPv6Enabled;

        // To avoid endless hot restarts
        private static int _consecutiveInitFailures;
        /// <summary>
        /// Once this many NullReferenceException failures have been counted, later Init failures
        /// are logged as errors instead of warnings.
        /// </summary>
        private const int MaxConsecutiveInitFailures = 3;

        /// <summary>
        /// The {0} placeholder receives the measured quantity.
        /// </summary>
        private const string TimeIntervalMonitorDescriptionFormat = "This measures the \"{0}\" on the specified " +
            "network interface.<br/>The success count represents the #-of-measurements taken, whereby there " +
            "should be one every ~5 minutes (failures aren't applicable).";

        /// <summary>
        /// Runs once before the type is first used, so the device table is normally filled before
        /// any instance or static member is reached.
        /// </summary>
        static MonitorNetworkData()
        {
            MonitorDescriptionBytes = string.Format(TimeIntervalMonitorDescriptionFormat,
                "%-Bandwidth used (on bytes received and sent)");
            MonitorDescriptionBytesReceived = string.Format(TimeIntervalMonitorDescriptionFormat,
                "%-Bandwidth used (on bytes received only)");

            // This must be assigned before Init runs, because Init locks on it and locking on null
            // throws; the static field initializers above have already run by this point.
            _lockObject = new object();
            Init();
        }

        public static bool IsIPv6Enabled
        {
            get { return _isIPv6Enabled; }
        }

        // some methods are safe to call without calling Init() first, but some other methods operate on data
        // initialized from Init()-- to initialize all appropriate data, call Init() first
        public static void Init()
        {
            // The whole build runs under the lock so readers never take a half-filled table; C#
            // locks are reentrant, so callers that already hold _lockObject can call Init.
            lock (_lockObject)
            {
                // Builds only when there is no table or it is empty; after a build that added
                // devices, later calls do nothing, while a build that found no up devices is
                // retried on the next call.
                if ((_dictionaryDevicesStatic == null) || (_dictionaryDevicesStatic.Count == 0))
                {
                    try
                    {
                        // Existing dictionaries are reused rather than replaced, so readers that
                        // copied the reference keep seeing the same objects.
                        if (_dictionaryDevicesStatic == null)
                        {
                            _dictionaryDevicesStatic = new SortedDictionary<string, NetworkInfoFlyweight>();
                        }
                        if (_dictionaryDeviceAddressesStatic == null)
                        {
                            _dictionaryDeviceAddressesStatic = new Dictionary<string, bool>();
                        }
                        var devices = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                        var sb = new StringBuilder();
                        // Starts the interval that the first Update measures against the counters
                        // captured below.
                        _prevTimestampUtc = DateTime.UtcNow;

                        foreach (var device in devices)
                        {
                            // Devices that are not up now are left out, and Update only measures
                            // devices present in this table.
                            if (device.OperationalStatus == OperationalStatus.Up)
                            {
                                // Update derives the key the same way from the description, which
                                // is how it finds this entry again.
                                var deviceName = MonitorNetworkDeviceData.GetDeviceName(device.Description);
                                // Speed in bits per second as reported by the interface.
                                var capacity = device.Speed;
                                // These counters become the baseline for the first Update delta.
                                var stats = device.GetIPv4Statistics();
                                var props = device.GetIPProperties();

                                IPAddress address = null;
                                PhysicalAddress physicalAddress = device.GetPhysicalAddress();
                                // Cleared for each device because one builder collects every
                                // device's DNS list.
                                sb.Length = 0;
                                if (props != null)
                                {
                                    var unicastAddrs = props.UnicastAddresses;
                                    if ((unicastAddrs != null) && (0 < unicastAddrs.Count))
                                    {
                                        // Only the first unicast address is kept, both for display
                                        // and for IsIPAddressMatch.
                                        address = unicastAddrs[0].Address;
                                        // Loopback addresses are not recorded for
                                        // IsIPAddressMatch.
                                        if (device.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                                        {
                                            _dictionaryDeviceAddressesStatic[address.ToString()] = true;
                                        }
                                    }
                                    var dnsAddrs = props.DnsAddresses;
                                    if ((dnsAddrs != null) && (0 < dnsAddrs.Count))
                                    {
                                        // Joins the DNS servers as "a, b" using each address's
                                        // ToString.
                                        foreach (var dns in dnsAddrs)
                                        {
                                            if (0 < sb.Length)
                                            {
                                                sb.Append(", ");
                                            }
                                            sb.Append(dns);
                                        }
                                    }
                                }

                                // Assignment by key means that if two up devices map to the same
                                // name, only the later one is kept; the total baseline is received
                                // plus sent.
                                _dictionaryDevicesStatic[deviceName] = new NetworkInfoFlyweight(deviceName,
                                    capacity, stats.BytesReceived + stats.BytesSent, stats.BytesReceived,
                                    device.NetworkInterfaceType, address,
                                    (0 < sb.Length) ? sb.ToString() : null,
                                    (physicalAddress != null) ? physicalAddress.ToString() : null);

                                // Skips the check once any device has reported true.
                                if (!_isIPv6Enabled)
                                {
                                    _isIPv6Enabled = NetworkUtility.HasNonLinkLocalIpv6Address(device);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // sometimes, a bug in Microsoft's GetAllNetworkInterfaces() may cause a NullReferenceException

                        if ((_consecutiveInitFailures < MaxConsecutiveInitFailures) &&
                            (ex is NullReferenceException))
                        {
                            // Each of the first three NullReferenceException failures bumps the
                            // counter and logs a warning with the attempt number, e.g. "Attempt:
                            // 2/3".
                            _consecutiveInitFailures++;
                            LoggerSingleton.ILog?.From().Warn(ex, string.
                                Format("Failed to acquire NIC info. Attempt: {0}/{1}", _consecutiveInitFailures,
                                MaxConsecutiveInitFailures));
                        }
                        else
                        {
                            // Any other exception type, or a NullReferenceException once the
                            // counter has reached 3, is logged as an error; if nothing was added,
                            // the table stays empty and a later Init call retries.
                            LoggerSingleton.ILog?.From().Error(ex,
                                "Failed to acquire NIC info.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds one device's fixed facts plus its last raw counter values; Update reads and
        /// overwrites the two counters in place, so these objects carry state between Update calls
        /// on every instance.
        /// </summary>
        internal class NetworkInfoFlyweight : IKey, IMonitorHeaderContentFooter
        {
            private long _capacity;
            /// <summary>
            /// The raw cumulative received-plus-sent byte count from the last snapshot, not a rate.
            /// </summary>
            private long _previousNetworkBytes;
            private long _previousNetworkBytesReceived; // can be used to diagnose unexpected results (high bytes-received)
            private NetworkInterfaceType _interfaceType;
            private IPAddress _address;
            private string _deviceName;
            private string _dnsServers;
            private string _physicalAddress;

            internal NetworkInfoFlyweight() {}
            internal NetworkInfoFlyweight(string deviceName, long capacity, long prevNetworkBytes,
                long prevNetworkBytesReceived, NetworkInterfaceType interfaceType, IPAddress address,
                string dnsServers, string physicalAddress = null)
            {
                _deviceName = deviceName;
                _capacity = capacity;
                _previousNetworkBytes = prevNetworkBytes;
                _previousNetworkBytesReceived = prevNetworkBytesReceived;
                _interfaceType = interfaceType;
                _address = address;
                _dnsServers = dnsServers;
                _physicalAddress = physicalAddress;
            }

            public IPAddress Address
            {
                get { return _address; }
            }

            /// <summary>
            /// Link speed in bits per second; Update divides it by 8 to compare it with byte rates.
            /// </summary>
            public long Capacity
            {
                get { return _capacity; }
            }

            public string DeviceName
            {
                get { return _deviceName; }
            }

            public string DnsServers
            {
                get { return _dnsServers; }
            }

            public NetworkInterfaceType InterfaceType
            {
                get { return _interfaceType; }
            }

            public string PhysicalAddress
            {
                get { return _physicalAddress; }
            }

            public long PreviousNetworkBytes
            {
                get { return _previousNetworkBytes; }
                set { _previousNetworkBytes = value; }
            }

            public long PreviousNetworkBytesReceived
            {
                get { return _previousNetworkBytesReceived; }
                set { _previousNetworkBytesReceived = value; }
            }

            #region IKey Members

            /// <summary>
            /// Shown in the Device # column of GetMonitorContent.
            /// </summary>
            public int Index { get; set; }
            /// <summary>
            /// The key is the device name, matching the dictionary key used in Init.
            /// </summary>
            public object Key
            {
                get { return _deviceName; }
            }

            #endregion

            #region IMonitorHeaderContentFooter Members

            /// <summary>
            /// Header cells must stay in the same order as the cells in GetMonitorContent: number,
            /// name, type, address, capacity, DNS servers, physical address.
            /// </summary>
            public string GetMonitorHeader(MonitorFormat format)
            {
                var html = new HtmlWriter();
                html.Table().Tr().Th("Device #").Th("Name").Th("Type").
                    Th("Address").Th().Nobr("Capacity (bits-per-sec)").ThEnd().
                    Th().Nobr("DNS-Servers").ThEnd().
                    Th().Nobr("Physical-Address").ThEnd().
                    TrEnd();
                return html.ToString();
            }

            public string GetMonitorContent(MonitorFormat format)
            {
                var html = new HtmlWriter();
                // Capacity uses invariant group separators, e.g. 1000000000 shows as
                // 1,000,000,000.
                html.Tr().
                    Td(Index).Td(_deviceName).Td(_interfaceType).Td(_address).
                    Td(_capacity.ToString("n0", CultureInfo.InvariantCulture)).
                    Td(_dnsServers).Td(_physicalAddress).
                    TrEnd();
                return html.ToString();
            }

            /// <summary>
            /// Closes the table that GetMonitorHeader opened.
            /// </summary>
            public string GetMonitorFooter(MonitorFormat format)
            {
                return HtmlUtility.TableEnd();
            }

            #endregion
        }

        /// <summary>
        /// Renders the shared device table as a table of device facts, with a title that notes IPv6
        /// when it was detected.
        /// </summary>
        public static string GetStaticMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter(512);

            IDictionary<string, NetworkInfoFlyweight>
                dictionaryDevices = null;
            // Only the reference is read under the lock; the table is rendered after the lock is
            // released.
            lock (_lockObject)
            {
                if (_dictionaryDevicesStatic == null)
                {
                    Init();
                }

                dictionaryDevices = _dictionaryDevicesStatic;
            }

            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
                "status:network (static)" + ((_isIPv6Enabled) ? " - IPv6 Enabled" : string.Empty), true));

            html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, dictionaryDevices));
            return html.ToString();
        }

        /// <summary>
        /// Returns true only for an exact string match with an address recorded by Init; null input
        /// returns false without taking the lock.
        /// </summary>
        public static bool IsIPAddressMatch(string address)
        {
            bool result = false;
            if (address != null)
            {
                lock (_lockObject)
                {
                    // if _dictionaryDeviceAddressesStatic is null, result stays false
                    _dictionaryDeviceAddressesStatic?.TryGetValue(address, out result);
                }
            }
            return result;
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public int CountDeviceData
        {
            get { return _dictionaryDeviceData.Count; }
        }

        public IDictionary<string, MonitorNetworkDeviceData> DictionaryDeviceData
        {
            get { return _dictionaryDeviceData; }
        }

        public object Clone()
        {
            return new MonitorNetworkData(this);
        }

        public MonitorNetworkData() : base()
        {}

        /// <summary>
        /// Each device entry is replaced by its own Clone result instead of being shared between
        /// the two objects.
        /// </summary>
        public MonitorNetworkData(MonitorNetworkData copyFrom) : base(copyFrom)
        {
            _dictionaryDeviceData = new SortedDictionary<string, MonitorNetworkDeviceData>();
            foreach (var kv in copyFrom._dictionaryDeviceData)
            {
                _dictionaryDeviceData[kv.Key] = (MonitorNetworkDeviceData)kv.Value.Clone();
            }
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
        }

        /// <summary>
        /// Base fields come first, then the device dictionary; Read must consume them in this same
        /// order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            BinaryFileUtility.WriteDictionary1(writer, _dictionaryDeviceData);
        }

        /// <summary>
        /// Mirrors Write: base fields first, then the dictionary, read into the existing
        /// _dictionaryDeviceData.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            BinaryFileUtility.ReadDictionary1(reader, _dictionaryDeviceData);
        }

        /// <summary>
        /// Two header cells, matching the Total cell and then the Received cell that
        /// GetMonitorContent produces.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter(64);
            html.Th("Network<br/>Bytes /<br/>Sec").Th("Network<br/>Bytes Received /<br/>Sec");
            return html.ToString();
        }

        /// <summary>
        /// Cells follow the shared device table's order, so a device that has no result in this
        /// instance still gets a line showing zero.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter(512);

            IDictionary<string, NetworkInfoFlyweight> dictionaryDevices = null;
            lock (_lockObject)
            {
                dictionaryDevices = _dictionaryDevicesStatic;
            }
            // Total must come before Received to line up with the header order.
            html.Append(GetMonitorContentCell(dictionaryDevices, NetworkBytesType.Total));
            html.Append(GetMonitorContentCell(dictionaryDevices, NetworkBytesType.Received));

            return html.ToString();
        }

        /// <summary>
        /// Writes a JSON array with one object per device, in name order; the dictionary keys are
        /// not written, so Read rebuilds them from each item's Name.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var list = new List<JsonObject>();
            writer = new JsonObject(list);

            JsonObject jsonObjChild;
            foreach (var kv in _dictionaryDeviceData)
            {
                kv.Value.Write(out jsonObjChild);
                list.Add(jsonObjChild);
            }
        }

        /// <summary>
        /// Clears existing entries first, then rebuilds from the array; if two items share a Name,
        /// the later one replaces the earlier.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray();

            var list = reader.ArrayObject;

            _dictionaryDeviceData.Clear();
            {
                int count = list.Count;

                MonitorNetworkDeviceData item;
                for (int i = 0; i < count; i++)
                {
                    item = new MonitorNetworkDeviceData();
                    item.Read(list[i]);
                    _dictionaryDeviceData[item.Name] = item;
                }
            }
        }

        /// <summary>
        /// Equal when the base parts match, the counts match and every key here exists in other
        /// with an equal value; with equal counts, that also means both key sets are the same.
        /// </summary>
        public bool Equals(MonitorNetworkData other)
        {
            bool isEqual = base.Equals(other) &&
                CountDeviceData.Equals(other.CountDeviceData);
            if (isEqual && (0 < CountDeviceData))
            {
                MonitorNetworkDeviceData otherValue;
                foreach (var kv in _dictionaryDeviceData)
                {
                    // Assigns and tests in one step, so isEqual is false when the loop stops
                    // early.
                    if (!(isEqual = (other._dictionaryDeviceData.TryGetValue(kv.Key, out otherValue) &&
                        otherValue.Equals(kv.Value))))
                    {
                        break;
                    }
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Sets Version from RandomizeVersion (declared with CurrentVersionValue), then fills the
        /// dictionary with a device count drawn from RandomizeDeviceCount (declared with 1 and 5).
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            RandomizeUtility.RandomizeDictionary(_dictionaryDeviceData, parameters,
                RandomizeUtility.RandomInt(parameters, RandomizeDeviceCount));
        }

        /// <summary>
        /// Unlike GetMonitorContent, this lists only this instance's devices, without a td wrapper,
        /// and returns an empty string for any format other than HTML.
        /// </summary>
        public string GetMonitorContentNoCell(MonitorFormat format, NetworkBytesType networkBytesType)
        {
            if (format != MonitorFormat.HTML)
            {
                return string.Empty;
            }

            var html = new HtmlWriter(512);

            MonitorNetworkDeviceData value;
            long bytes;
            float percentage;
            int deviceNumber = 0;
            foreach (var kv in _dictionaryDeviceData)
            {
                value = kv.Value;
                switch (networkBytesType)
                {
                    case NetworkBytesType.Total:
                    default:
                    {
                        bytes = value.NetworkBytes;
                        percentage = value.NetworkBytesPercentage;
                        break;
                    }
                    case NetworkBytesType.Received:
                    {
                        bytes = value.NetworkBytesReceived;
                        percentage = value.NetworkBytesReceivedPercentage;
                        break;
                    }
                    case NetworkBytesType.Sent:
                    {
                        bytes = value.NetworkBytesSent;
                        percentage = value.NetworkBytesSentPercentage;
                        break;
                    }
                }
                // Post-increment makes numbering start at 1 and puts a line break before every
                // entry but the first; e.g. two devices give "(1) 2,048 (1.50%)", a break, then
                // "(2) ...".
                if (0 < deviceNumber++)
                {
                    html.Br();
                }
                html.Nobr(string.Format(CultureInfo.InvariantCulture,
                    "({0}) {1:n0} ({2:f2}%)", deviceNumber, bytes, percentage));
            }
            return html.ToString();
        }

        /// <summary>
        /// Sums the stored per-device values, which Update fills with per-second rates, so the
        /// result is bytes per second across all devices; an empty dictionary gives 0.
        /// </summary>
        public long GetTotalNetworkBytes(NetworkBytesType networkBytesType)
        {
            long value = 0;
            MonitorNetworkDeviceData monitorNetworkDeviceData;
            foreach (var kv in _dictionaryDeviceData)
            {
                monitorNetworkDeviceData = kv.Value;
                switch (networkBytesType)
                {
                    case NetworkBytesType.Total:
                    default:
                    {
                        value += monitorNetworkDeviceData.NetworkBytes;
                        break;
                    }
                    case NetworkBytesType.Received:
                    {
                        value += monitorNetworkDeviceData.NetworkBytesReceived;
                        break;
                    }
                    case NetworkBytesType.Sent:
                    {
                        value += monitorNetworkDeviceData.NetworkBytesSent;
                        break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Iterates the shared device table rather than this instance's dictionary, so every device
        /// known to Init gets a line; a device with no stored result shows as "(n) 0 (0.00%)", and
        /// a null table gives an empty cell.
        /// </summary>
        private string GetMonitorContentCell(IDictionary<string, NetworkInfoFlyweight> dictionaryDevices,
            NetworkBytesType networkBytesType)
        {
            var html = new HtmlWriter();

            long bytes;
            float percentage;
            string deviceName;
            MonitorNetworkDeviceData monitorNetworkDeviceData;
            int deviceNumber = 0;

            html.Td();
            if (dictionaryDevices != null)
            {
                foreach (var kv in dictionaryDevices)
                {
                    deviceName = kv.Key;
                    if (_dictionaryDeviceData.TryGetValue(deviceName, out monitorNetworkDeviceData))
                    {
                        switch (networkBytesType)
                        {
                            case NetworkBytesType.Total:
                            default:
                            {
                                bytes = monitorNetworkDeviceData.NetworkBytes;
                                percentage = monitorNetworkDeviceData.NetworkBytesPercentage;
                                break;
                            }
                            case NetworkBytesType.Received:
                            {
                                bytes = monitorNetworkDeviceData.NetworkBytesReceived;
                                percentage = monitorNetworkDeviceData.NetworkBytesReceivedPercentage;
                                break;
                            }
                            case NetworkBytesType.Sent:
                            {
                                bytes = monitorNetworkDeviceData.NetworkBytesSent;
                                percentage = monitorNetworkDeviceData.NetworkBytesSentPercentage;
                                break;
                            }
                        }
                    }
                    else
                    {
                        bytes = 0;
                        percentage = 0;
                    }
                    if (0 < deviceNumber++)
                    {
                        html.Br();
                    }
                    html.Nobr(string.Format(CultureInfo.InvariantCulture,
                        "({0}) {1:n0} ({2:f2}%)", deviceNumber, bytes, percentage));
                }
            }
            html.TdEnd();
            return html.ToString();
        }

        /// <summary>
        /// For each device from Init that is still reported, turns the counter change since the
        /// previous call into bytes per second and a percentage of link speed, stores that result,
        /// advances the stored counters and may add time-interval metrics.
        /// </summary>
        public void Update(TimeIntervalMetricJob metricJob)
        {
            MonitorNetworkDeviceData monitorNetworkDeviceData = null;
            MonitorNetworkData.NetworkInfoFlyweight networkInfoData;
            string deviceName;
            double capacityBytes;
            long prevNetworkBytes;
            long prevNetworkBytesReceived;
            long networkBytes;
            long networkBytesReceived;
            long bytesPerSec;
            long bytesReceivedPerSec;
            int deviceNumber = 0;
            IPv4InterfaceStatistics stats;

            ILogger log = LoggerSingleton.ILog;

            IDictionary<string, MonitorNetworkData.NetworkInfoFlyweight>
                dictionaryDevices = null;
            // Init is called here only when the table reference is null; an empty table is used as
            // it is.
            lock (_lockObject)
            {
                if (_dictionaryDevicesStatic == null)
                {
                    Init();
                }

                dictionaryDevices = _dictionaryDevicesStatic;
            }

            DateTime utcNow = DateTime.UtcNow;
            // Example: if the previous snapshot was 300 seconds ago and the totals went from
            // 10,000,000 to 40,000,000 bytes, the rate is 30,000,000 / 300 = 100,000 bytes per
            // second.
            TimeSpan elapsedTimeSpan = (utcNow - _prevTimestampUtc);
            // A zero or negative elapsed time skips the measuring, which avoids dividing by zero;
            // the timestamp is still moved to now at the end.
            if ((dictionaryDevices != null) && (0 < elapsedTimeSpan.TotalSeconds))
            {
                try
                {
                    var devices = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                    foreach (var device in devices)
                    {
                        deviceName = MonitorNetworkDeviceData.GetDeviceName(device.Description);
                        // Interfaces that Init did not capture, such as ones that were down then,
                        // are skipped; this loop doesn't check the current status.
                        if (dictionaryDevices.TryGetValue(deviceName, out networkInfoData))
                        {
                            // Example: a 1,000,000,000 bits-per-second link gives a capacity of
                            // 125,000,000 bytes per second.
                            capacityBytes = networkInfoData.Capacity / 8d; // bit -> byte
                            prevNetworkBytes = networkInfoData.PreviousNetworkBytes;
                            prevNetworkBytesReceived = networkInfoData.PreviousNetworkBytesReceived;
                            stats = device.GetIPv4Statistics();
                            networkBytes = stats.BytesReceived + stats.BytesSent;
                            networkBytesReceived = stats.BytesReceived;
                            // A drop in the cumulative counter gives a rate of 0 instead of a
                            // negative value; the new, lower count still becomes the baseline
                            // below.
                            if (networkBytes >= prevNetworkBytes)
                            {
                                bytesPerSec = (long)Math.Round((networkBytes - prevNetworkBytes) /
                                    elapsedTimeSpan.TotalSeconds, 0);
                            }
                            else
                            {
                                // wraparound
                                bytesPerSec = 0;
                            }
                            if (networkBytesReceived >= prevNetworkBytesReceived)
                            {
                                bytesReceivedPerSec = (long)Math.Round((networkBytesReceived - prevNetworkBytesReceived) /
                                    elapsedTimeSpan.TotalSeconds, 0);
                            }
                            else
                            {
                                bytesReceivedPerSec = 0;
                            }
                            // Stored on the shared object, so the next Update, on any instance,
                            // measures from these counts.
                            networkInfoData.PreviousNetworkBytes = networkBytes;
                            networkInfoData.PreviousNetworkBytesReceived = networkBytesReceived;
                            // A fresh object replaces any earlier result for this device, so only
                            // the latest interval is kept; devices skipped in this call keep their
                            // older result.
                            monitorNetworkDeviceData = new MonitorNetworkDeviceData(deviceName);
                            monitorNetworkDeviceData.NetworkBytes = bytesPerSec;
                            monitorNetworkDeviceData.NetworkBytesPercentage =
                                (float)MathUtility.GetPercentage(
                                bytesPerSec, capacityBytes, 2);
                            monitorNetworkDeviceData.NetworkBytesReceived = bytesReceivedPerSec;
                            monitorNetworkDeviceData.NetworkBytesReceivedPercentage =
                                (float)MathUtility.GetPercentage(
                                bytesReceivedPerSec, capacityBytes, 2);
                            _dictionaryDeviceData[deviceName] = monitorNetworkDeviceData;
                            deviceNumber++;

                            // For time-interval-plotting
                            if ((metricJob != null) && (MinNetworkBytesToCountTowardsTimeIntervalStats <= bytesPerSec) &&
                                (networkInfoData.InterfaceType == NetworkInterfaceType.Ethernet))
                            {
                                // Spaces in the name become underscores, e.g. "Local Adapter 1"
                                // yields "monitor-network-Local_Adapter_1-"; metrics are added
                                // only for Ethernet devices moving at least 1024 bytes per second.
                                string opKey = "monitor-network-" + deviceName.Replace(' ', '_') + "-";

                                // The percentage is scaled by 100 and rounded to a long, so 12.34%
                                // is stored as 1234.
                                metricJob.AddMetric(opKey + "bytes-%-x-100", utcNow, 0, true,
                                    (long)Math.Round(monitorNetworkDeviceData.NetworkBytesPercentage * 100),
                                    false, null, null, MonitorDescriptionBytes);

                                // Only add received % when at least 1 KB/sec was received
                                if (MinNetworkBytesToCountTowardsTimeIntervalStats <= bytesReceivedPerSec)
                                {
                                    metricJob.AddMetric(opKey + "bytes-recv-%-x-100", utcNow, 0, true,
                                        (long)Math.Round(monitorNetworkDeviceData.NetworkBytesReceivedPercentage * 100),
                                        false, null, null, MonitorDescriptionBytesReceived);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged only when a logger exists; devices handled before the
                    // exception keep their new results and counters.
                    if (log != null)
                    {
                        log.Exception(ex);
                    }
                }
            }

            // Moved forward even when nothing was measured, so the next interval starts from this
            // call.
            _prevTimestampUtc = utcNow;
        }
    }
}

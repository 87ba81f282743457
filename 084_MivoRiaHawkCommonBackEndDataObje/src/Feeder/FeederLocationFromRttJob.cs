/*
 * Keeps the feeder's `FeederLocationFromRtt` records and builds a second map from parsed IP
 * address to record, so locations can be looked up by address. That map is rebuilt under
 * `_lockDictionary` after work that did no writing, and is swapped in whole as a new dictionary.
 * It skips records whose address does not parse or that have no country. The job also registers a
 * configurable default geo-IP lookup method and extends the monitor page with an IP search filter
 * and extra location columns.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.FileSystem;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederLocationFromRttJob : FeederGenericJob<int, FeederLocationFromRtt, LocationFromRtt>
    {
        private const string MonitorParameterIpAddress = "ip";
        private const string ClassName = nameof(FeederLocationFromRttJob);
        private const string ParameterLookupMethod = "GeoIpLookupOptionDefault";

        /// <summary>
        /// These six header cells must stay in the same order as the six cells written by
        /// `GetMonitorContentAdditionalContent`.
        /// </summary>
        private static readonly string AdditionalHeaders = $"{HtmlUtility.Th("Country")}" +
            $"{HtmlUtility.Th("State")}" +
            $"{HtmlUtility.Th("City")}" +
            $"{HtmlUtility.Th("Kilometers<br/>from-Boundary")}" +
            $"{HtmlUtility.Th("Flags")}" +
            $"{HtmlUtility.Th("Change-Date<br/>(UTC)")}";

        /// <summary>
        /// The description lists every non-zero lookup option as "number=name". It is computed from
        /// the enum, so new options appear without editing this text.
        /// </summary>
        private static readonly string ParameterLookupMethodDescription = $"This specifies the default lookup option for assigning the location based on an IP address. " +
            $"Available options are: {string.Join(", ", Enum.GetValues(typeof(AvailableGeoIpLookupOptions)).Cast<AvailableGeoIpLookupOptions>().Where(e => (int)e != 0).Select(e => $"{(int)e}={e}"))}.";

        /// <summary>
        /// The upper limit is taken from the largest enum value, so the allowed range grows when
        /// options are added to `AvailableGeoIpLookupOptions`.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterLookupMethodLimits
            = new ConfigParameterIntegerLimits(3, 1, Enum.GetValues(typeof(AvailableGeoIpLookupOptions)).Cast<AvailableGeoIpLookupOptions>().Max(e => (int)e));

        public static AvailableGeoIpLookupOptions GeoLookupDefaultMethod { get; set; }
            = (AvailableGeoIpLookupOptions)ParameterLookupMethodLimits.DefaultInt;

        public static FeederLocationFromRttJob Instance { get; private set; }

        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed => FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
            | FeederMachineJob.SendToMachineFlags.LogServersRealUser;
        public override string MonitorDescription { get; }

        /// <summary>
        /// Lookups read this field without taking the lock. `UpdateLocationDictionary` never
        /// changes the current dictionary in place; it replaces it with a new one.
        /// </summary>
        private Dictionary<IPAddressStruct, FeederLocationFromRtt> _dictionaryAddressToFeederLocation = new Dictionary<IPAddressStruct, FeederLocationFromRtt>();

        public FeederLocationFromRttJob() : base(false) 
        { 
            ObjectType = AvailableObjectType.FeederLocationFromRtt;
            MonitorDescription = base.MonitorDescription + "\nUse the ip to search for records by IP address.";
        }

        public override void AddParameters(AvailableApplicationType applicationType,
            ConfigParameterContainer parameters)
        {
            base.AddParameters(applicationType, parameters);

            parameters.Add(new IntConfigParameter(ParameterLookupMethod, ParameterLookupMethodDescription,
                ParameterLookupMethodLimits, x => GeoLookupDefaultMethod = (AvailableGeoIpLookupOptions)x));
        }

        protected override void DoPostWork(bool didWriting)
        {
            // The address map is rebuilt only when `didWriting` is false.
            if (!didWriting) UpdateLocationDictionary();
        }

        /// <summary>
        /// An address counts as found only when it is in the map and is not anycast. Missing ids
        /// become zero in the tuple, so a record with a country but no city returns a `CityId` of
        /// 0.
        /// </summary>
        public bool TryGetLocation(IPAddressStruct address, out (int CityId, int StateId, short CountryId) ret)
        {
            if (!TryGetLocation(address, out var location) || location.IsAnycast)
            {
                ret = default;
                return (false);
            }
            else
            {
                ret = (location.CityId ?? 0, location.StateId ?? 0, location.CountryId ?? (short)0);
                return (true);
            }
        }

        public bool TryGetLocation(IPAddressStruct address, out FeederLocationFromRtt ret)
            => _dictionaryAddressToFeederLocation.TryGetValue(address, out ret);

        /// <summary>
        /// Null or unparseable text gives false with a null result instead of throwing.
        /// </summary>
        public bool TryGetLocation(string address, out FeederLocationFromRtt ret)
        {
            IPAddressStruct ip = default;

            if (address == null || !IPAddressStruct.TryParse(address, ref ip))
            {
                ret = null;
                return (false);
            }

            return (TryGetLocation(ip, out ret));
        }

        public void UpdateLocationDictionary()
        {
            Dictionary<IPAddressStruct, FeederLocationFromRtt> list;
            IPAddressStruct address = default;

            lock (_lockDictionary)
            {
                // When the main dictionary has not been loaded yet, the previous address map is
                // kept unchanged.
                if (_dictionary == null)
                    return;

                list = _dictionaryAddressToFeederLocation;

                // The new map is sized from the previous map's count, as an estimate of its size.
                var newDictionary = new Dictionary<IPAddressStruct, FeederLocationFromRtt>(list.Count);

                foreach (var location in _dictionary.Values)
                {
                  // Records whose address does not parse, or that lack a country id, are left out
                  // of address lookups. When two records parse to the same address, the one
                  // enumerated later wins.
                  if (!IPAddressStruct.TryParse(location.IpAddress, ref address) || (!location.CountryId.HasValue))
                      continue;

                  newDictionary[address] = location;
                }
                _dictionaryAddressToFeederLocation = newDictionary;
            }
        }
      
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return (MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterIpAddress,
                "IP-Address",
                MonitorParameter.DataType.String));
        }

        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederLocationFromRtt> listItems, ref string extraTitleInfo)
        {
            parameters.TryGetValue(MonitorParameterIpAddress, out var address);

            if (!string.IsNullOrEmpty(address))
            {
                extraTitleInfo = $"{extraTitleInfo}{(string.IsNullOrEmpty(extraTitleInfo) ? '|' : ':')}{MonitorParameterIpAddress}={address}";

                if (listItems == null)
                    listItems = new List<FeederLocationFromRtt>();

                // An empty list means no earlier filter has produced results, so the whole
                // dictionary is searched under the lock. Otherwise, the results already found are
                // narrowed further.
                if (listItems.Count == 0)
                {
                    lock (_lockDictionary)
                    {
                        // The match is ordinal string equality on the stored text, so an address
                        // written in another form does not match.
                        listItems = _dictionary.Values.Where(f => string.Equals(f.IpAddress, address)).ToList();
                    }
                }
                else
                {
                    listItems = listItems.Where(f => string.Equals(f.IpAddress, address)).ToList();
                }                
            }
        }

        protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format) => AdditionalHeaders;

        protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederLocationFromRtt item)
        {
            return (string.Concat(
            HtmlUtility.Td(FeederLocationFromRtt.GetCountryDesc(item.CountryId)),
            HtmlUtility.Td(FeederLocationFromRtt.GetStateDesc(item.StateId)),
            HtmlUtility.Td(FeederLocationFromRtt.GetCityDesc(item.CityId)),
            HtmlUtility.Td(item.KilometersFromBoundary),
            HtmlUtility.Td(item.Flags),
            HtmlUtility.Td(DateTimeUtility.GetString(item.ChangeDate, DateTimeUtility.Format.monitor))));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Core.Monitor;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A feeder job for location records keyed by IP address.<br/>
    /// It keeps a lookup from an IP address to its city, state and country.<br/>
    /// </summary>
    public class FeederLocationFromRttJob : FeederGenericJob<int, FeederLocationFromRtt, LocationFromRtt>
    {
        #region Constants and Statics

        /// <summary>
        /// This one name is used in the monitor description, the search field and the parameter
        /// lookup, so changing it changes the query parameter users must pass.
        /// </summary>
        private const string MonitorParameterIpAddress = "ip";
        
        /// <summary>
        /// The name of the class written to the log file.
        /// </summary>
        const string ClassName = "FeederLocationFromRttJob";

        /// <summary>
        /// This is built once at type load from the enum, skipping None, in the form "number=Name",
        /// so new enum members appear without any edit here.
        /// </summary>
        static readonly string ParameterLookupMethodDescription =
            "This specifies the default lookup option for assigning the location based on an IP address. Available options are: " +
            string.Join(", ", ((IEnumerable<AvailableGeoIpLookupOptions>)Enum.GetValues(typeof(AvailableGeoIpLookupOptions))).Where(e => e != AvailableGeoIpLookupOptions.None).Select(e => $"{(int)e}={e}")) +
            ".";

        /// <summary>
        /// The maximum is the largest enum value, computed at type load. The default of 3 is also
        /// the initial GeoLookupDefaultMethod.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterLookupMethodLimits =
            new ConfigParameterIntegerLimits(defaultInt: 3, minInt: 1,
                maxInt: ((IEnumerable<AvailableGeoIpLookupOptions>)Enum.GetValues(typeof(AvailableGeoIpLookupOptions))).Select(e => (int)e).Max());

        /// <summary>
        /// The name of the parameter that will be configurable via AdminWeb.
        /// </summary>
        const string ParameterLookupMethod = "GeoIpLookupOptionDefault";

        /// <summary>
        /// The parameter the user deemed to be used for lookups.
        /// </summary>
        public static AvailableGeoIpLookupOptions GeoLookupDefaultMethod { get; set; } =
            (AvailableGeoIpLookupOptions)ParameterLookupMethodLimits.DefaultInt;

        #endregion

        #region Properties

        /// <summary>
        /// Get the instance of this job.
        /// </summary>
        public static FeederLocationFromRttJob Instance { get; private set; }

        /// <summary>
        /// The applications that receive this feed.
        /// </summary>
        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed
        {
            get
            {
                // The feed goes to both of these machine groups.
                return FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.LogServersRealUser;
            }
        }

        /// <summary>
        /// Description of the monitor, displayed to a user from a call back IMonitorProvider method.
        /// </summary>
        public override string MonitorDescription { get; }
        #endregion

        /// <summary>
        /// This dictionary is never modified after it is published. UpdateLocationDictionary builds
        /// a new one and swaps the reference, which is why TryGetLocation can read it without
        /// taking the lock.
        /// </summary>
        Dictionary<IPAddressStruct, FeederLocationFromRtt> _dictionaryAddressToFeederLocation =
            new Dictionary<IPAddressStruct, FeederLocationFromRtt>();

        /// <summary>
        /// Ctor.
        /// </summary>
        public FeederLocationFromRttJob() :
            base(false)
        {
            // The base description is extended rather than replaced, so the base help text is
            // still shown.
            this.MonitorDescription = base.MonitorDescription + "\n"
                + "Use the " + MonitorParameterIpAddress + " to search for records by IP address.";

            this.ObjectType = AvailableObjectType.LocationFromRtt;
        }

        /// <summary>
        /// Provide ways to configure tests.Identified by the above IMonitor* calls
        /// </summary>
        /// <param name="applicationType"></param>
        /// <param name="parameters"></param>
        public override void AddParameters(AvailableApplicationType applicationType, ConfigParameterContainer parameters)
        {
            base.AddParameters(applicationType, parameters);

            // The callback sets a static property, so the chosen method applies to every instance.
            // The cast is applied to the value as it arrives here.
            parameters.Add(new IntConfigParameter(ParameterLookupMethod, ParameterLookupMethodDescription, ParameterLookupMethodLimits,
                x => { GeoLookupDefaultMethod = (AvailableGeoIpLookupOptions)x; }));
        }

        /// <summary>
        /// The Monitor (and say Subclasses) that want to do something after the writing has been complete should implement this call.
        /// </summary>
        /// <param name="didWriting">If false, the lookup dictionary is rebuilt from the current data.</param>
        protected override void DoPostWork(bool didWriting)
        {
            // The lookup reflects the data only as of the last rebuild. Between rebuilds, lookups
            // may return older records.
            if (!didWriting)
            {
                UpdateLocationDictionary();
            }
        }

        /// <summary>
        /// Return a reference of a CityStateCountry lookup for a give network ip address.
        /// </summary>
        /// <param name="address">any valid ip address</param>
        /// <param name="ret">The reference needs to be assign to a Tuple of the right type. 
        /// Aka the caller needs to know for Tuple with "out" Only use the output when the method returns "True".</param>
        /// <returns>True --> the method was successful.</returns>
        public bool TryGetLocation(IPAddressStruct address,
            out (int city, int state, short country) ret)
        {
            // Anycast records are reported as not found. A null city or state becomes 0. For
            // example, CityId null, StateId 5 and CountryId 1 give (0, 5, 1). Country is never
            // null for entries built by UpdateLocationDictionary.
            if (this.TryGetLocation(address, out FeederLocationFromRtt lookup) && !lookup.IsAnycast)
            {
                ret = (lookup.CityId ?? 0, lookup.StateId ?? 0, lookup.CountryId ?? 0);
                return true;
            }
            // The out value must be assigned on every path, so failure yields all zeros.
            ret = (0, 0, (short)0);
            return false;
        }
        /// <summary>
        /// Return a reference of a CityStateCountry lookup for a give network ip address.
        /// </summary>
        /// <param name="address">any valid ip address</param>
        /// <param name="ret">The refernece need to be assign to a CityStateCountry. 
        /// Only use the value when the mehtod returns "True". </param>
        /// <returns>True --> the method was successful.</returns>
        public bool TryGetLocation(IPAddressStruct address,
            out FeederLocationFromRtt ret)
        {
            // There is no lock here. Because the reference is swapped only after the new
            // dictionary is fully built, a reader sees either the old lookup or the new one, never
            // a partial one.
            return this._dictionaryAddressToFeederLocation.TryGetValue(address, out ret);
        }                

        /// <summary>
        /// Return a reference of a CityStateCountry lookup for a give network ip address.
        /// </summary>
        /// <param name="address">any valid ip address</param>
        /// <param name="ret">The reference needs to be assign to a CityStateCountry. 
        /// Only use the value when the mehtod returns "True". </param>
        /// <returns>True --> the method was successful.</returns>
        public bool TryGetLocation(string address,
            out FeederLocationFromRtt ret)
        {
            // A null or unparsable string returns false with ret set to null.
            if (address != null && IPAddressStruct.TryParse(address, out IPAddressStruct ipAddress))
            {
                return TryGetLocation(ipAddress, out ret);
            }
            ret = null;
            return false;
        }

        /// <summary>
        /// Iterate over the dictionary and get the most current record for an IP address.
        /// </summary>
        public void UpdateLocationDictionary()
        {
            lock (this._lockDictionary)
            {
                // Before any data is loaded, the existing lookup is kept unchanged.
                if(this._dictionary == null)
                {
                    return;
                }

                var oldDictionary = this._dictionaryAddressToFeederLocation;

                // Sizing to the previous count avoids most rehashing when the data set is about
                // the same size.
                Dictionary<IPAddressStruct, FeederLocationFromRtt> newDictionary = 
                    new Dictionary<IPAddressStruct, FeederLocationFromRtt>(oldDictionary.Count);

                foreach(var locationFromRtt in this._dictionary.Values)
                {
                    // Records whose IP text does not parse, or whose CountryId is null, are left
                    // out of the lookup. When two records parse to the same address, the one
                    // enumerated last wins.
                    if (IPAddressStruct.TryParse(locationFromRtt.IpAddress, out IPAddressStruct ip))
                    {
                        if(locationFromRtt.CountryId != null)
                        newDictionary[ip] = locationFromRtt;
                    }
                }


                // A single reference assignment publishes the new lookup to lock-free readers.
                // Until this point the old one stays in use.
                _dictionaryAddressToFeederLocation = newDictionary;
            }
        }

        /// <summary>
        /// These six headers must stay in the same order and count as the six cells written by
        /// GetMonitorContentAdditionalContent.
        /// </summary>
        static readonly string AdditionalHeaders = 
            HtmlUtility.Th("Country") +
            HtmlUtility.Th("State") +
            HtmlUtility.Th("City") +
            HtmlUtility.Th("Kilometers<br/>from-Boundary") +
            HtmlUtility.Th("Flags") +
            HtmlUtility.Th("Change-Date<br/>(UTC)");

        /// <summary>
        /// Create the a customized output table about a Generic for the monitors (when user goes on the web wall page).
        /// The subclass should implement this call to add additional fields to the table.
        /// </summary>
        /// <returns>A HTML string of td's only. Format of "&lt;td&gt;datavalue&lt;/td&gt;...".</returns>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameter.CreateTableRecordForSearchOnClick(
                MonitorParameterIpAddress, 
                "IP-Address",
                MonitorParameter.DataType.Text, 
                null, 
                0);
        }

        /// <summary>
        /// Get the results for our IP address / CSC geoIP cache.
        /// </summary>
        /// <param name="parameters">to control the lookup</param>
        /// <param name="listItems">What could be found.</param>
        /// <param name="extraTitleInfo">if we need to modify the tile.</param>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederLocationFromRtt> listItems, ref string extraTitleInfo)
        {
            parameters.TryGetValue(FeederLocationFromRttJob.MonitorParameterIpAddress, out string ipAddress);

            if (!string.IsNullOrEmpty(ipAddress))
            {
                extraTitleInfo = extraTitleInfo + (string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":")
                    + FeederLocationFromRttJob.MonitorParameterIpAddress + "=" + ipAddress;

                if (listItems == null)
                {
                    listItems = new List<FeederLocationFromRtt>();
                }

                // When the base search found nothing, the whole data set is scanned under the
                // lock. Otherwise only the base results are filtered. string.Equals is ordinal, so
                // the text must match the stored IpAddress exactly.
                if (listItems.Count == 0)
                {
                    lock (_lockDictionary)
                    {
                        listItems = _dictionary.Values.Where(f => string.Equals(f.IpAddress, ipAddress)).ToList();
                    }
                }
                else
                {
                    listItems = listItems.Where(f => string.Equals(f.IpAddress, ipAddress)).ToList();
                }
            }
        }

        /// <summary>
        /// Create the additional column headers for a Monitor format type. <br/>
        /// The subclass should implement this call to add additional fields to the table.
        /// </summary>
        /// <param name="format">the type of format</param>
        /// <returns>A readler firendly string for monitor output.</returns>
        protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return AdditionalHeaders;
        }

        /// <summary>
        /// Create a the content a Monitor format type.
        /// </summary>
        /// <param name="format">the type of format</param>
        /// <param name="item">the item to convert</param>
        /// <returns>A reader firendly string for monitor output.</returns>
        protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederLocationFromRtt item)
        {
            // The cell order must match AdditionalHeaders.
            return
                HtmlUtility.Td(FeederLocationFromRtt.GetCountryDesc(item.CountryId)) +
                HtmlUtility.Td(FeederLocationFromRtt.GetStateDesc(item.StateId)) +
                HtmlUtility.Td(FeederLocationFromRtt.GetCityDesc(item.CityId)) +
                HtmlUtility.Td(item.KilometersFromBoundary) +
                HtmlUtility.Td(item.Flags) +
                HtmlUtility.Td(DateTimeUtility.GetString(item.ChangeDate, DateTimeUtility.Format.UsaSimple));
        }
    }
}

/*
 * Loads all glimpse provider product rows into an int-keyed dictionary, writes them to a
 * compressed feeder file and sends that file to several server groups. The writer reloads the
 * whole table only when a full feed is due, when the first feed is still pending, or when some row
 * changed after the last seen change date. Otherwise it leaves the data unchanged. Processes
 * without a database connection build a host-name index (_hostCache) after every read. LookupHosts
 * uses that index to find every product registered for a URL's host or any of its parent domains.
 * Monitor queries can also filter products by provider type ("t") and provider id ("p").
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederGlimpseProviderProductJob : DictionaryFeederJob<int, FeederGlimpseProviderProduct>
    {
        public const string ClassName = "FeederGlimpseProviderProductJob";

        private const string FeederFileName = "feeder_glimpse_provider.dat.gz";
        private const string MonitorParameterProductType = "t";
        private const string MonitorParameterProviderId = "p";

        /// <summary>
        /// Set once by Init under _lockGlimpseProvider, which is also exposed through
        /// LockGlimpseProvider.
        /// </summary>
        private static FeederGlimpseProviderProductJob _instance;
        private static object _lockGlimpseProvider = new object();
        /// <summary>
        /// Maps each host string to the products that list it. It is replaced as a whole by
        /// SetupHostCache and never edited in place, so readers see either the old index or the new
        /// one.
        /// </summary>
        private static IDictionary<string, IList<FeederGlimpseProviderProduct>> _hostCache = new Dictionary<string, IList<FeederGlimpseProviderProduct>>();

        private FeederMachineJob _feederMachineJob;

        public static FeederGlimpseProviderProductJob Instance => _instance;

        public static object LockGlimpseProvider => _lockGlimpseProvider;

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information "
            + " via the parameter 'id', provided that the process is not a feeder process."
            + "\n"
            + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface."
            + "\n"
            + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", "GlimpseProviderProduct");

        public override string MonitorName => "glimpse-provider-product";

        /// <summary>
        /// Exposes the live values collection of the underlying dictionary, not a snapshot.
        /// </summary>
        public ICollection<FeederGlimpseProviderProduct> Values => _dictionary.Values;

        #region Constructor

        protected FeederGlimpseProviderProductJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;

            if (useConnection)
            {
                // A process with a connection runs every 12 * 60 * 60 = 43200 seconds, which is 12
                // hours. DoWorkWriting shortens this to 30 seconds until the first feed completes.
                RunFrequencySec = 12 * 60 * 60;
            }
        }

        #endregion

        #region Feeders Methods

        /// <summary>
        /// Returns the products for the full host and for each suffix that follows a period. For
        /// "a.b.example.com" it checks "a.b.example.com", "b.example.com", "example.com" and "com".
        /// Matching is an exact, case-sensitive key lookup. The result is null when nothing
        /// matches, and url must not be null.
        /// </summary>
        public ICollection<FeederGlimpseProviderProduct> LookupHosts(string url)
        {
            // The index is read into a local once, so the whole walk uses a single snapshot even
            // if SetupHostCache swaps in a new one meanwhile.
            var lookup = _hostCache;
            if (lookup == null)
            {
                return null;
            }

            var urlLength = url.Length;

            var positionOfNextPeriod = -1;
            var hostname = url;

            // A set, because the same product can be listed under several of the suffixes checked,
            // and it should be returned only once.
            HashSet<FeederGlimpseProviderProduct> riskObjects = null;
            do
            {
                if (lookup.TryGetValue(hostname, out var items))
                {
                    if (riskObjects == null)
                    {
                        riskObjects = new HashSet<FeederGlimpseProviderProduct>();
                    }

                    var countItems = items.Count;
                    for (var i = 0; i < countItems; i++)
                    {
                        riskObjects.Add(items[i]);
                    }
                }

                //if the host continues to have more periods inside of it - keep drilling down...
                positionOfNextPeriod = url.IndexOf('.', positionOfNextPeriod + 1);

                // The walk stops when no period remains or the period is the last character. For
                // "x.com." the empty suffix after the trailing dot is never looked up.
                if (positionOfNextPeriod < 0 || positionOfNextPeriod == urlLength - 1)
                {
                    break;
                }

                hostname = url.Substring(positionOfNextPeriod + 1);
            } while (true);

            return riskObjects;
        }

        /// <summary>
        /// Rebuilds the host index for a test dictionary when no connection is used, mirroring what
        /// DoWorkReading does after a real read.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederGlimpseProviderProduct> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            if (!UseConnection)
            {
                SetupHostCache();
            }
        }

        /// <summary>
        /// Builds a new index under _lockDictionary and publishes it with a single assignment
        /// afterwards. Null and empty hosts are skipped.
        /// </summary>
        private void SetupHostCache()
        {
            Dictionary<string, IList<FeederGlimpseProviderProduct>> hostCache;
            lock (_lockDictionary)
            {
                // Initial capacity is an estimate of four hosts per product plus one: 100 products
                // give 401.
                hostCache = new Dictionary<string, IList<FeederGlimpseProviderProduct>>(_dictionary.Count() * 4 + 1);
                foreach (var value in _dictionary.Values)
                {
                    var hosts = value.Hosts;
                    int count = hosts?.Length ?? 0;
                    for (int i = 0; i < count; i++)
                    {
                        var host = hosts[i];
                        if (!string.IsNullOrEmpty(host))
                        {
                            if (!hostCache.TryGetValue(host, out var list))
                            {
                                list = new List<FeederGlimpseProviderProduct>();
                                hostCache[host] = list;
                            }

                            list.Add(value);
                        }
                    }
                }
            }

            _hostCache = hostCache;
        }

        public static FeederGlimpseProviderProductJob Init(bool useConnection) => Init(useConnection, false);

        public static FeederGlimpseProviderProductJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockGlimpseProvider)
            {
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }

                _instance = new FeederGlimpseProviderProductJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }

            return _instance;
        }

        #endregion

        #region Overrides for Feeders

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        /// <summary>
        /// Returns false without writing when ValidateFeederJob rejects this job. Otherwise it
        /// adjusts the run frequency, lets the base write, and sends the file only when new data
        /// was produced and a machine job exists.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            //adjust to a 30 sec update frequency on the first outputting since the app has just started
            if (!IsFirstFeedComplete)
            {
                //hack the frequency prior to calling DoWorkWriting, which determines the time to operate
                RunFrequencySec = 30;
            }
            else if (!DoesRunFrequencySecMatchPrevious)
            {
                //override the current run setting using the previous, in order to stop feed from being run more/less frequently than desired
                RunFrequencySec = RunFrequencySecPrevious;
            }

            var hasNewData = base.DoWorkWriting();

            if (hasNewData && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName,
                    FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
                    | FeederMachineJob.SendToMachineFlags.LogServersRealUser
                    | FeederMachineJob.SendToMachineFlags.LogServersBgp
                        | FeederMachineJob.SendToMachineFlags.LogServersWpt
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }

            return hasNewData;
        }

        /// <summary>
        /// When hasNoData is true, the whole table is reloaded and MaxChangeDateUtc becomes the
        /// newest change date read. Otherwise nothing is added and the existing data stands.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var logger = new LoggerTimer(Log);
            FeederGlimpseProviderProduct feederValue;

            var hawk = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var query = hawk.GlimpseProviderProduct;
            IQueryable<GlimpseProviderProduct> providerProducts;

            // A due full feed, or a first feed still pending, forces the reload without checking
            // for changes.
            var hasNoData = IsTimeToDoFullFeed() || !IsFirstFeedComplete;

            if (!hasNoData)
            {
                // With MaxChangeDateUtc still DateTime.MinValue, for example after reloading an
                // empty table, no change check runs. The next reload then waits for a full feed.
                if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
                {
                    providerProducts = query.Where(c => c.ChangeDate > MaxChangeDateUtc);
                    // Any row changed after MaxChangeDateUtc triggers a reload of every row, not
                    // just of the changed ones.
                    hasNoData = 0 < providerProducts.Count();
                }
            }

            if (hasNoData)
            {
                var maxUpdate = DateTime.MinValue;
                providerProducts = query.Select(c => c);

                foreach (var p in providerProducts)
                {
                    if (p.ChangeDate > maxUpdate)
                    {
                        maxUpdate = p.ChangeDate;
                    }

                    feederValue = new FeederGlimpseProviderProduct(p);
                    Add(feederValue);
                }

                MaxChangeDateUtc = maxUpdate;

                logger.Counter = CountList;
            }

            logger.Stop();
        }

        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        /// <summary>
        /// Adds the product-type and provider-id search fields to the monitor's default parameters.
        /// It returns null, so no extra table records are produced.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            var productType = new MonitorParameter(MonitorParameterProductType, "Product-Type");
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(productType);

            var providerId = new MonitorParameter(MonitorParameterProviderId, "Provider-ID");
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(providerId);

            return null;
        }

        /// <summary>
        /// Missing or non-numeric "t" and "p" values parse to 0, which means no filter on that
        /// field. With both at 0, the list and the title are left untouched.
        /// </summary>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederGlimpseProviderProduct> listItems, ref string extraTitleInfo)
        {
            int productType = 0;
            int provider = 0;

            if (parameters.TryGetValue(MonitorParameterProductType, out var value))
            {
                int.TryParse(value, out productType);
            }

            if (parameters.TryGetValue(MonitorParameterProviderId, out value))
            {
                int.TryParse(value, out provider);
            }

            if (0 < productType || 0 < provider)
            {
                var extraInfo = new StringBuilder();
                extraInfo.AppendFormat(extraTitleInfo ?? string.Empty);

                if (0 < productType)
                {
                    // The separator is ":" while the title is empty and "|" afterwards. A null
                    // title with t=3 and p=7 becomes ":producttype=3|provider=7".
                    extraInfo.AppendFormat(CultureInfo.InvariantCulture, "{0}producttype={1}", 0 < extraInfo.Length ? "|" : ":", productType);
                }

                if (0 < provider)
                {
                    extraInfo.AppendFormat(CultureInfo.InvariantCulture, "{0}provider={1}", 0 < extraInfo.Length ? "|" : ":", provider);
                }

                extraTitleInfo = extraInfo.ToString();

                if (listItems == null)
                {
                    listItems = new List<FeederGlimpseProviderProduct>();
                }

                var countListItems = listItems.Count;
                // With no earlier matches, the whole dictionary is scanned under its lock.
                // Otherwise the existing matches are narrowed in place.
                if (countListItems == 0)
                {
                    FeederGlimpseProviderProduct searchItem;

                    lock (_lockDictionary)
                    {
                        foreach (var kvp in _dictionary)
                        {
                            searchItem = kvp.Value;

                            if (0 != productType && productType != searchItem.ProviderTypeId)
                            {
                                continue;
                            }

                            if (0 != provider && provider != searchItem.ProviderId)
                            {
                                continue;
                            }

                            listItems.Add(searchItem);
                        }
                    }
                }
                else
                {
                    //post-pass remove the items from the list that do not match the product-type/provider search
                    for (int i = 0; i < countListItems; i++)
                    {
                        var searchItem = listItems[i];
                        if (0 != productType && productType != searchItem.ProviderTypeId)
                        {
                            // RemoveAt(i--) together with countListItems-- keeps the index and the
                            // bound aligned after each removal, so the item that shifts into slot
                            // i is still checked.
                            listItems.RemoveAt(i--);
                            countListItems--;
                            continue;
                        }

                        if (0 != provider && provider != searchItem.ProviderId)
                        {
                            listItems.RemoveAt(i--);
                            countListItems--;
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The machine job is fetched before base.Initialize, so DoWorkWriting can validate and
        /// send files.
        /// </summary>
        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override bool DoWorkReading()
        {
            var hasNewData = base.DoWorkReading();

            // Reader processes rebuild the host index after every read, whether or not new data
            // arrived, so LookupHosts reflects the dictionary just loaded.
            if (!UseConnection)
            {
                SetupHostCache();
            }

            return hasNewData;
        }

        #endregion
    }
}

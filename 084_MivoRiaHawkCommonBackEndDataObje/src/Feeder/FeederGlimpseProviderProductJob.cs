using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    ///<summary>
    ///Represents a feeder job that feeds glimpse provider.  The job process
    /// will write the actual feeder file and server processes will read the file.
    ///</summary>
    public class FeederGlimpseProviderProductJob : DictionaryFeederJob<int,FeederGlimpseProviderProduct>
    {
        ///<summary>
        /// Represents the name of this class
        ///</summary>
        public const string ClassName=nameof(FeederGlimpseProviderProductJob);
        private const string FeederFileName="feeder_glimpse_provider.dat.gz";
        private const string MonitorParameterProductType="t";
        private const string MonitorParameterProviderId="p";
        private static object _lockGlimpseProvider=new object();
        private static FeederGlimpseProviderProductJob _instance;
        private FeederMachineJob _feederMachineJob;
        private static IDictionary<string,IList<FeederGlimpseProviderProduct>> _hostCache=new Dictionary<string,IList<FeederGlimpseProviderProduct>>();
        
        ///<summary>
        /// Gets the singleton instance of this class
        ///</summary>
        public static FeederGlimpseProviderProductJob Instance => _instance;
        
        /// <summary>
        /// Gets the managing lock-object for all glimpse-provider feeder instances
        /// </summary>
        public static object LockGlimpseProvider=>_lockGlimpseProvider;

        ///<summary>
        /// Gets the hidden description of this monitor
        ///</summary>
        ///<seealso cref="MivoRia.Common.Server.Feeder.FeederJob.MonitorDescription"/>
        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,"Displays either the {0} totals or a specific {0}'s detailed information "+
                    " via the parameter 'id', provided that the process is not a feeder process.\n"+
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the"+
                    " class type possesses an '"+nameof(IName)+"' interface.\n"+
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such"+
                    " as: json, csv, binary, binarygzip","GlimpseProviderProduct");
            }
        }

        ///<summary>
        /// Gets the base name of this monitor.
        ///</summary>
        ///<seealso cref="MivoRia.Common.Server.Feeder.FeederJob.MonitorName"/>
        public override string MonitorName => "glimpse-provider-product";

        ///<summary>
        /// Gets the actual feeder values
        ///</summary>
        public ICollection<FeederGlimpseProviderProduct> Values => _dictionary.Values;
        
        
        ///<summary>
        /// Initializes a new instance of the singleton, non-thread safe <see cref="FeederGlimpseProviderProductJob"/> class
        ///</summary>
        ///<param name="useConnection">true to create a new database connection, false otherwise if this instance is only meant to read the feeder file</param>
        ///<param name="useConnectionWithDictionary">ignored</param>
        protected FeederGlimpseProviderProductJob(bool useConnection,bool useConnectionWithDictionary) : base(useConnection,useConnectionWithDictionary,FeederFileName)
        {
            this.IsCompressed=true;
            // Writing instances run every 12 hours by default; reading instances keep the base
            // frequency.
            if(useConnection) RunFrequencySec=(int)TimeSpan.FromHours(12).TotalSeconds;
        }
        
        ///<summary>
        /// Looks up the host in the host-cache map, together with each of its parent domains.
        ///</summary>
        ///<param name="url">the url to search for (i.e. www.yahoo.com)</param>
        ///<returns>the providers registered for the host or any of its parent domains, null if there are none</returns>
        public ICollection<FeederGlimpseProviderProduct> LookupHosts(string url)
        {
            // The cache reference is read once so a concurrent rebuild in SetupHostCache, which
            // swaps in a whole new map, cannot change it mid-lookup; the lookup only reads the map
            // it captured.
            var cache=_hostCache;
            if(cache==null) return null;
            int dotPos=-1;
            string host=url;
            HashSet<FeederGlimpseProviderProduct>feederProviderList=null;
            while(true) {
                IList<FeederGlimpseProviderProduct> list;
                if(cache.TryGetValue(host,out list)) {
                    // The set is created only on the first hit, so a host with no match in itself
                    // or any parent domain returns null rather than an empty collection; the set
                    // also removes duplicates when one product is registered for both a host and
                    // its parent.
                    if(feederProviderList==null) feederProviderList=new HashSet<FeederGlimpseProviderProduct>();
                    int cntHosts=list.Count;
                    for(int i=0;i<cntHosts;i++) feederProviderList.Add(list[i]);
                }
                if((dotPos=url.IndexOf('.',dotPos+1))<0 || dotPos==url.Length-1) {
                    break;
                }
                host=url.Substring(dotPos+1);
            }
            return feederProviderList;
        }

        /// <summary>
        /// Sets the internal dictionary used in the FeederJob to the passed in dictionary.  Called by factory methods
        /// in the MivoRia.Tests dll to insert a mock dictionary for testing purposes.
        /// </summary>
        /// <param name="dictionary">the dictionary to assign to the FeederJob's </param>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederGlimpseProviderProduct> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            // Only reading processes keep a host cache, so the test dictionary rebuilds it just as
            // a real file read would.
            if(!this.UseConnection) SetupHostCache();
        }

        private void SetupHostCache()
        {
            string[] hosts;
            string host;
            IList<FeederGlimpseProviderProduct> list;
            Dictionary<string,IList<FeederGlimpseProviderProduct>> hostMap;
            lock(_lockDictionary) {
                // The map is built fresh outside the shared field and only assigned at the end, so
                // readers see either the old complete map or the new complete map, never a
                // half-filled one. The capacity guesses about four hosts per product; the +1 keeps
                // it above zero for an empty dictionary.
                hostMap=new Dictionary<string,IList<FeederGlimpseProviderProduct>>(this._dictionary.Count()*4+1);
                foreach(var feederProvider in _dictionary.Values) {
                    hosts=feederProvider.Hosts;
                    int cntHosts=hosts==null?0:hosts.Length;
                    for(int i=0;i<cntHosts;i++) {
                        host=hosts[i];
                        // Null or empty host entries are skipped so they never become keys in the
                        // map.
                        if(string.IsNullOrEmpty(host)) continue;
                        if(!hostMap.TryGetValue(host,out list)) {
                            list=new List<FeederGlimpseProviderProduct>();
                            hostMap[host]=list;
                        }
                        list.Add(feederProvider);
                    }
                }
            }
            // Assigned after the lock is released; the swap of a single reference is what readers
            // in LookupHosts rely on.
            _hostCache=hostMap;
        }

        ///<summary>
        /// Initializes this singleton instance
        ///</summary>
        ///<param name="useConnection">true to create a new database connection, false otherwise and the feeder-file will not be created by this instance</param>
        ///<returns>a new singleton instance of <see cref="FeederGlimpseProviderProductJob"/>.</returns>
        public static FeederGlimpseProviderProductJob Init(bool useConnection)
        {
            return Init(useConnection,false);
        }
        
        ///<summary>
        /// Initializes this singleton instance
        ///</summary>
        ///<param name="useConnection">true to create a new database connection, false otherwise and the feeder-file will not be created by this instance</param>
        ///<param name="useConnectionWithDictionary">ignored</param>
        ///<returns>a new singleton instance of <see cref="FeederGlimpseProviderProductJob"/>.</returns>
        public static FeederGlimpseProviderProductJob Init(bool useConnection,bool useConnectionWithDictionary)
        {
            // The lock makes a second Init from any thread fail with an exception instead of
            // silently replacing the instance already registered with the monitor.
            lock(_lockGlimpseProvider) {
                if(_instance==null)
                {
                    _instance=new FeederGlimpseProviderProductJob(useConnection,useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                } else {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        ///<summary>
        /// Factory method to create the file header
        ///</summary>
        ///<seealso cref="MivoRia.Common.Server.Feeder.FeederJob.CreateHeader"/>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        ///<summary>
        /// Performs the actual writing of the feeder file via the <see cref="FeederMachineJob"/> machine job.
        ///</summary>
        ///<seealso cref="MivoRia.Common.Server.Feeder.FeederJob.DoWorkWriting"/>
        protected override bool DoWorkWriting()
        {
            if(!MachineJobUtility.ValidateFeederJob(this,this._feederMachineJob)) {
                return false;
            }
            // Until the first feed succeeds the job retries every 30 seconds; once it has, the
            // regular frequency saved before is restored.
            if(!this.IsFirstFeedComplete)
            {
                RunFrequencySec=((int)TimeSpan.FromSeconds(30).TotalSeconds);
            }
            else if(!this.DoesRunFrequencySecMatchPrevious)
            {
                RunFrequencySec=RunFrequencySecPrevious;
            }
            var b=base.DoWorkWriting();
            // The file is sent to the servers only when writing succeeded and a machine job is
            // present.
            if(b&&_feederMachineJob!=null)
            {
                _feederMachineJob.SendFileToServers(this.DirectoryOutputFileName,FileName,
                    FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                    FeederMachineJob.SendToMachineFlags.LogServersBgp |
                    FeederMachineJob.SendToMachineFlags.LogServersWpt |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser
                    );
            }
            return b;
        }
        
        ///<summary>
        /// Queries the glimpse provider products from the database and adds them to this feeder
        /// when a full feed is due or any of them has changed.
        ///</summary>
        ///<seealso cref="MivoRia.Common.Server.Feeder.FeederJob.DoWorkWritingQuery"/>
        protected override void DoWorkWritingQuery()
        {
            var timer=new LoggerTimer(this.Log);
            FeederGlimpseProviderProduct newGlimpseProviderProduct;
            IHawkDataContext ctx=FeederUtilityEF.GetHawkDataContextEF(this.Connection,60);
            IQueryable<GlimpseProviderProduct> q=ctx.GlimpseProviderProduct;
            IQueryable<GlimpseProviderProduct> q4;
            // A full feed is forced until the first feed has completed, and also when the
            // full-feed interval is due.
            bool isBaseFeed=IsTimeToDoFullFeed() || !this.IsFirstFeedComplete;
            DateTime changeDateMax=DateTime.MinValue;
            // Between full feeds the database is only asked whether any row changed after the
            // newest change date already fed; any change triggers a complete reload rather than a
            // delta. With no recorded change date yet, nothing is queried and no reload happens.
            if(!isBaseFeed && !this.MaxChangeDateUtc.Equals(DateTime.MinValue))
            {
                q4=from c in q where c.ChangeDate>this.MaxChangeDateUtc select c;
                isBaseFeed=0<q4.Count();
            }
            if(isBaseFeed)
            {
                q4=from c in q select c;
                foreach(var glimpseProviderProduct in q4)
                { // create a new updated feeder from the iterator
                    if(glimpseProviderProduct.ChangeDate>changeDateMax) changeDateMax=glimpseProviderProduct.ChangeDate;
                    newGlimpseProviderProduct=new FeederGlimpseProviderProduct(glimpseProviderProduct);
                    this.Add(newGlimpseProviderProduct);
                }
                // Records the newest change date seen so the next run can detect later changes. If
                // the table is empty this stays DateTime.MinValue, which also disables the change
                // check above.
                MaxChangeDateUtc=changeDateMax;
                timer.Counter=this.CountList;
            }
            timer.Stop();
        }

        ///<summary>
        /// Retrieves a monitored list item
        ///</summary>
        ///<seealso cref="MivoRia.Common.Server.Feeder.DictionaryFeederJob&lt;int, MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederGlimpseProviderProduct&gt;.GetMonitorItem(long)"/>
        protected override object GetMonitorItem(long id) =>this[(int)id];

        ///<summary>
        /// Adds additional monitor parameters for record search hmtml dynamic items
        ///</summary>
        ///<remarks>expects the application owner to override this method to <code>return null;</code> if there are no additional monitor parameters.</remarks>
        ///<seealso cref="MivoRia.Common.Server.Feeder.FeederJob.CreateAdditionalTableRecordsForSearchOnClick"/>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterProductType,"Product-Type",MonitorParameter.DataType.Long,null,0,true,false));
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterProviderId,"Provider-ID",MonitorParameter.DataType.Long,null,0,true,false));
            return null;
        }
        
        ///<summary>
        /// Gets custom return values determined by the supplied parameter values.
        ///</summary>
        ///<param name="parameters">the parameters represented as string key/value pairs</param>
        ///<param name="listItems">the list of items to return, initially referenced to null</param>
        ///<param name="extraTitleInfo">the current extra information to include in the title of the modified html page as html-encoded information</param>
        ///<remarks>by default, the protected members <see cref="MivoRia.Common.Server.Feeder.FeederJob.MonitorParameters"/>, <see cref="MivoRia.Common.Server.Feeder.FeederJob.ParamType"/>
        /// and <see cref="MivoRia.Common.Server.Feeder.FeederJob.ParamOutputType"/> will have been set during
        /// <see cref="MivoRia.Common.Server.Feeder.FeederJob.InvokeMonitorActionResultRefListItems"/> before execution of this method.</remarks>
        ///<seealso cref="MivoRia.Common.Server.Feeder.FeederJob.GetCustomMonitorResults"/>
        protected override void GetCustomMonitorResults(IDictionary<string,string> parameters, ref List<FeederGlimpseProviderProduct> listItems, ref string extraTitleInfo)
        {
            int productType=0,providerId=0;
            string val;
            // A missing or unparsable value leaves the filter at 0, which means no filtering on
            // that field; only positive values filter.
            if(parameters.TryGetValue(MonitorParameterProductType,out val))int.TryParse(val,out productType);
            if(parameters.TryGetValue(MonitorParameterProviderId,out val))int.TryParse(val,out providerId);
            if(0<productType || 0<providerId)
            {
                FeederGlimpseProviderProduct f;
                var sb=new StringBuilder();
                sb.Append(extraTitleInfo??String.Empty);
                // The first appended item is prefixed with ":" only when the title was empty,
                // otherwise with "|", e.g. "" becomes ":producttype=3|provider=7".
                if(0<productType) sb.AppendFormat(CultureInfo.InvariantCulture,"{0}producttype={1}",0<sb.Length?"|":":",productType);
                if(0<providerId) sb.AppendFormat(CultureInfo.InvariantCulture,"{0}provider={1}",0<sb.Length?"|":":",providerId);
                extraTitleInfo=sb.ToString();
                if(listItems==null) listItems=new List<FeederGlimpseProviderProduct>();
                var cntList=listItems.Count;
                // With no prior results the whole dictionary is scanned under its lock; otherwise
                // the existing results are narrowed in place.
                if(cntList==0)
                {
                    lock(_lockDictionary) {
                        foreach(var kvp in _dictionary) {
                            f=kvp.Value;
                            if((productType==0 || productType==f.ProviderTypeId) &&
                                (providerId==0 || providerId==f.ProviderId)) {
                                listItems.Add(f);
                            }
                        }
                    }
                } else {
                    for(var i=0;i<cntList;i++) {
                        f=listItems[i];
                        if((productType!=0 && productType!=f.ProviderTypeId) || (providerId!=0 && providerId!=f.ProviderId)) {
                            // The index and count are both stepped back after a removal so the
                            // item shifted into this slot is still checked.
                            listItems.RemoveAt(i--);cntList--;                        }
                    }
                }
            }
            return;
        }

        ///<summary>
        /// Initalizes this instance.
        ///</summary>
        ///<seealso cref="MivoRia.Common.Server.Feeder.FeederJob.Initialize"/>
        protected override void Initialize()
        {
            // The machine job must be captured before base initialization, since the writing path
            // validates against it.
            this._feederMachineJob=FeederMachineJob.Instance;
            base.Initialize();
        }

        ///<summary>
        /// Override to specify when the <see cref="FeederJob"/> should read the feeder-file.
        ///</summary>
        ///<seealso cref="MivoRia.Common.Server.Feeder.FeederJob.DoWorkReading"/>
        protected override bool DoWorkReading()
        {
            bool b=base.DoWorkReading();
            if(!this.UseConnection) {
                // The host cache is rebuilt only in reading processes, after each read of the
                // feeder file, so lookups reflect the dictionary that was just loaded.
                SetupHostCache();
            }
            return b;
        }
    }
}

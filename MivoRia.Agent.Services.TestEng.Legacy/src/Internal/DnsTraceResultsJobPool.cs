/*
 * Runs a single, process-wide job pool for DNS-trace results and shows its state, together with
 * DnsTraceUtility cache contents, on a monitor page. AddParameters registers a per-core queue
 * limit whose callback writes a static field. The constructor reads that field once, so the value
 * has to be configured before Init runs. Init builds the one instance under a lock, picks an
 * indexed or default cache file, and registers the pool with MonitorQuerySingleton.
 * GetMonitorResults then writes an HTML table of pool counts and the first, second and third cache
 * levels, choosing the level from the optional 'host' parameter.
 */
#region Using Directives

using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;

using MivoRia.Agent.Services.MicroserviceProcess;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;

using MivoRia.Agent.Business.GlobalPolicies.Interfaces;

using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects;
#endregion

using MivoRia.Hawk.Synthetic.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// This class will provide a command queue to persistently maintain generic requests for
    /// execution and to prioritize them based on timestamps.
    /// </summary>
    internal class DnsTraceResultsJobPool : BaseResultsJobPool<DnsTraceResultsJob>
    {
      #region Constants/Fields

      /// <summary>
      /// Default 5 queued items per core, range 0 to 100; zero disables DNS-trace jobs.
      /// </summary>
      private static readonly ConfigParameterIntegerLimits ParameterDnsTraceResultsMaxQueueSizeLimits =
         new ConfigParameterIntegerLimits(5, 0, 100);

      /// <summary>
      /// Guards only the check-and-create of _instance in Init, so two concurrent callers cannot
      /// both build a pool.
      /// </summary>
      private static object _lockObject = new object();
      /// <summary>
      /// Read only in the constructor, so a later config change does not resize an existing pool.
      /// </summary>
      private static int _maxQueueSizeStatic = ParameterDnsTraceResultsMaxQueueSizeLimits.DefaultInt;
      /// <summary>
      /// Stays null until an Init call succeeds, and no code here resets it.
      /// </summary>
      private static DnsTraceResultsJobPool _instance;

      /// <summary>
      /// Chosen when Init receives a file index of -1.
      /// </summary>
      private const string CacheFileName = "dns_trace_results_job_pool_cache.dat.gz";
      /// <summary>
      /// Used when Init is given a file index other than -1, so several pools can keep separate
      /// cache files.
      /// </summary>
      private const string CacheFileNameFormat = "dns_trace_results_job_pool_cache_{0}.dat.gz";
      /// <summary>
      /// Passed to the base class as the cache file version, together with the chosen file name.
      /// </summary>
      private const byte CurrentFileVersion = 1;
      /// <summary>
      /// Configuration key whose value lands in _maxQueueSizeStatic through the AddParameters
      /// callback.
      /// </summary>
      private const string ParameterMaxQueueSize = "MaxQueueSizeDnsTraceResults";
      private const string ParameterMaxQueueSizeDescription = "Specifies the max-#-of-items to queue up at a time for DNS-Trace result jobs, per core.  If set to zero, then no DNS-Trace results jobs will run.";
      private const string MonitorParameterHost = "host";

      #endregion

      #region Properties

      public static DnsTraceResultsJobPool Instance
      {
         // Returns null until Init has run, so callers that read it early must handle null.
         get { return _instance; }
      }

      //############################################################
      public static int MaxQueueSizeDnsTraceResultsJobs
      {
         // This is the per-core setting, not the pool's MaxQueueSize. With 4 cores and a setting
         // of 5 this returns 5, while the pool's MaxQueueSize is 20.
         get { return _maxQueueSizeStatic; }
      }

      //############################################################
      public override string MonitorDescription
      {
          get
          {
              return "Displays the current Results, the DNS-Trace job-pool size, plus cached DnsTraceUtility info.<br/>" +
                  "Use the parameter '" + MonitorParameterHost + "' to lookup cached host level info from either the 2nd or 3rd level caches."; ;
          }
      }

      //############################################################
      public override string MonitorName
      {
         get
         {
            // Also used as the page title in GetMonitorResults.
            return "dns-trace-results-job-pool";
         }
      }
       
      //############################################################
      public INodePolicy NodePolicy
      {
          // Get-only, so it can be set only in the constructor. It may be null, which makes the
          // pool fall back to one core.
          get;
      }

    #endregion

      #region Constructors/Destructors

      //############################################################
      protected DnsTraceResultsJobPool(string cacheFileName, INodePolicy nodePolicy) : base(CurrentFileVersion, cacheFileName, 1)
      {
         // Must be assigned before the next call, because CreateSyntheticNodeConfigurationData
         // reads NodePolicy.
         NodePolicy = nodePolicy;

         // Null here means no node policy was given.
         var syntheticNodeConfigurationData = CreateSyntheticNodeConfigurationData();
         // Falls back to one core when there is no node policy.
         int coresPerMachine = (null != syntheticNodeConfigurationData ? syntheticNodeConfigurationData.CoresPerMachineToUse : 1);

         // Parallel jobs scale with cores but are capped at MaxAllowedJobs.
         MaxParallelJobs = Math.Min(coresPerMachine*MaxJobsPerCore, MaxAllowedJobs);
         // Example: 4 cores with the default 5 gives a queue of 20; a setting of zero gives 0
         // regardless of cores.
         MaxQueueSize = coresPerMachine*_maxQueueSizeStatic;
      }

      #endregion

      #region Methods

      //############################################################
      public static void AddParameters(ConfigParameterContainer parameters, bool isService)
      {
         // Base-class parameters are registered first, then this pool's own limit.
         BaseResultsJobPool<DnsTraceResultsJob>.AddParameters(parameters);

         // The callback writes only the static field. A pool that already exists keeps the queue
         // size it computed at construction.
         new IntConfigParameter(ParameterMaxQueueSize, ParameterMaxQueueSizeDescription,
             ParameterDnsTraceResultsMaxQueueSizeLimits, ConfigParameter.InputTypes.Page_1_Column_4, v_ => _maxQueueSizeStatic = v_).AddTo(parameters);
      }

      //############################################################
      public static DnsTraceResultsJobPool Init()
      {
          // Passing -1 selects the default cache file name rather than an indexed one.
          return Init(-1);
      }

      //############################################################
      public static DnsTraceResultsJobPool Init(INodePolicy nodePolicy = null, ILogger logger = null)
      {
          // Throws InvalidOperationException when the pool exists, so the logger is only set by
          // the first caller.
          var job = Init(-1, nodePolicy);
          // Assigned after construction and monitor registration. A null logger is stored as is.
          job.Log = logger;
          return job;
      }

      //############################################################
      public static DnsTraceResultsJobPool Init(int fileIndex, INodePolicy nodePolicy = null)
      {
         // The null check and the creation share this lock, so at most one instance is ever built.
         lock (_lockObject)
         {
            if (null == _instance)
            {
                // A second Init throws instead of returning the existing pool.
                _instance = new DnsTraceResultsJobPool(-1 != fileIndex ? string.Format(CultureInfo.InvariantCulture, CacheFileNameFormat, fileIndex) : CacheFileName, nodePolicy);
               // Registration happens inside the lock, once, for the instance just created.
               MonitorQuerySingleton.Instance.Add(_instance);
            }
            else
            {
               throw new InvalidOperationException("The 'DnsTraceTestResultsJobPool' has already been instantiated.");
            }
         }

          // Read outside the lock, but it is the instance this call has just assigned.
          return _instance;
      }
       

       //############################################################
       public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
       {
           var html = new HtmlWriter();
           // The format is always HTML, whatever the caller's response context.
           MonitorFormat format = MonitorFormat.Html;

           //Title..
           html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

            string host;
            // Stays null when parameters is null or has no 'host' entry. Both deeper cache lookups
            // then get a null host.
            string hostIsolated = null;


           //Header..
           if ((null != parameters) && parameters.TryGetValue(MonitorParameterHost, out host))
               hostIsolated = host;

           // Opens the outer key/value table, which is closed only at the end of the method.
           html.Table().TableKeyValueHeader(); 
            // Each count is read separately, so the three values are not one consistent snapshot.
            html.TableKeyValueRecord("Max-Queue", MaxQueueSize);
            html.TableKeyValueRecord("Count-Jobs", CountJobs);
            html.TableKeyValueRecord("Count-Queue", CountQueue);

           DnsTraceDataLevel firstLevelDeep;
           DateTime firstLevelCreationTimestampUTC;
           // Both out values are filled in by DnsTraceUtility. A null level means there is no
           // first-level data to show.
           DnsTraceUtility.GetFirstLevelCacheData(out firstLevelDeep, out firstLevelCreationTimestampUTC);
   
           // The cell is left open so a nested table or a filler can go inside it.
           html.Tr().Td("First-Level-Dns-Trace-Cache").Td(); 
           if (null != firstLevelDeep)
           {
               html.Table().TableKeyValueHeader(); 
               html.TableKeyValueRecord("Age (UTC)", DateTimeUtility.GetString(firstLevelCreationTimestampUTC, DateTimeUtility.Format.Date_Time_Time_Zone_Military_String));
                     
               html.TableKeyValueRecord("Details", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, firstLevelDeep)); 

               html.TableEnd();
           }
           else 
               html.Space();
           html.TdEnd().TrEnd();

            int countDeep;
            DnsTraceDataLevel secondLevelDeep;

           //*****************************************
            //Get any second level cache hits..
            //*****************************************
            string hostForSecondLevel = (string.IsNullOrEmpty(hostIsolated) || hostIsolated.Contains(".") ? null : hostIsolated);

            // A host without a dot is sent to the second-level lookup and a dotted host to the
            // third. For example, "web" goes to level two, "web.local" goes to level three, and an
            // empty host goes to neither.
            html.Tr().Td("Second-Level-Dns-Trace-Cache").Td();

               // The count is written even when hostForSecondLevel is null. Only the detail rows
               // depend on finding an entry.
               DnsTraceUtility.GetSecondLevelCacheData(out countDeep, hostForSecondLevel, out secondLevelDeep);
               
               html.Table().TableKeyValueHeader(); 
                  html.TableKeyValueRecord("Count", countDeep);
   
                  if (null != secondLevelDeep)
                  {
                     // Shows the raw parameter value, and only when an entry was found.
                     html.TableKeyValueRecord("Host-Part", hostIsolated); 
                     html.TableKeyValueRecord("Details", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, secondLevelDeep)); 
                  }

               html.TableEnd().TdEnd().TrEnd();

           //*****************************************
            //Get any third level cache hits..
            //*****************************************
            string hostForThirdLevel = (string.IsNullOrEmpty(hostIsolated) || (false == hostIsolated.Contains(".")) ? null : hostIsolated);

            // hostForThirdLevel is non-null only for dotted hosts, so a given host can produce
            // details in at most one of the two deeper levels.
            html.Tr().Td("Third-Level-Dns-Trace-Cache").Td();

                   // Reuses secondLevelDeep as the out variable for the third-level result.
                   DnsTraceUtility.GetThirdLevelCacheData(out countDeep, hostForThirdLevel, out secondLevelDeep);
               
                   html.Table().TableKeyValueHeader(); 
                      html.TableKeyValueRecord("Count", countDeep); 
   
                       // Holds the third-level result, despite its name.
                       if (null != secondLevelDeep)
                       {
                           html.TableKeyValueRecord("Host-Part", hostIsolated);
                           html.TableKeyValueRecord("Details", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, secondLevelDeep));
                       }
                    
                html.TableEnd().TdEnd().TrEnd();

           // Closes the outer table opened before the count rows, then the HTML body and document.
           html.TableEnd().BodyEndHtmlEnd();

           return html.ToString();
       }



       //#####################################################################
       private SyntheticNodeConfigurationData CreateSyntheticNodeConfigurationData()
       {
           // Without a policy the constructor gets null and sizes the pool for one core.
           if (null == NodePolicy)
               return null;

           // Only CoresPerMachine is set; the constructor reads CoresPerMachineToUse from this
           // object.
           return new SyntheticNodeConfigurationData
           {
               CoresPerMachine = NodePolicy.CoresAllowed
           };
       }
      #endregion
   }
}

/*
 * Finds and instantiates the feeder job classes that apply to an application type, and uses them
 * to register configuration parameters, fill a job pool and set up singleton feeders for tests.
 * Discovery walks every concrete class's base chain for a closed FeederGenericJob<,,>, builds it
 * through that base's static Instantiate<T>, and filters it by its ApplicationToReceiveFeed flags.
 * RegisterApplicationParameters and SetupJobPool both call that discovery, and the pool takes
 * MaxParallelJobs from static state, so parameters should be registered first. The static
 * ApplicationType, IsFeeder and FeederJobPool are shared by every caller, and the last writer
 * wins. LoadFeederMonitoringLink separately fetches a feeder's data from a running application's
 * monitor service over HTTP.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Functions for general feeder job testing.
    /// </summary>
    public static class FeederGenericJobUtility
    {
        public const string ClassName = nameof(FeederGenericJobUtility);

        /// <summary>
        /// The configuration key is the class name joined to the property name, giving
        /// "FeederGenericJobUtilityMaxParallelJobs".
        /// </summary>
        private const string ParameterMaxParallelJobs = ClassName + nameof(MaxParallelJobs);
        private const string ParameterMaxParallelJobsDescription = "Specifies the max number of parallel FeederGenericJob instances.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new(6, 2, 16);
        /// <summary>
        /// Starts at the limits' default and changes only when the callback registered in
        /// AddParameters runs; SetupJobPool reads it when it creates a pool.
        /// </summary>
        public static int MaxParallelJobs { get; private set; } = ParameterMaxParallelJobsLimits.DefaultInt;

        public static AvailableApplicationType ApplicationType { get; private set; }
        /// <summary>
        /// Written by GetFeedersForApplicableType and true only for CPServer.
        /// </summary>
        public static bool IsFeeder { get; private set; }
      

        /// <summary>
        /// Gets the job pool instance.
        /// </summary>
        public static TplJobPool? FeederJobPool { get; private set; }


        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // The lambda writes the parsed value into the static MaxParallelJobs, so a pool
            // created later by SetupJobPool picks it up.
            parameters.Add(new IntConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits, x => MaxParallelJobs = x));
        }

        /// <summary>
        /// Gets feeders for applicable type.
        /// </summary>
        /// <param name="applicationType">Type of the application.</param>
        /// <param name="additionalAssemblies">The additional assemblies.</param>
        /// <returns></returns>
        public static IEnumerable<IFeederGenericJob> GetFeedersForApplicableType(AvailableApplicationType applicationType, List<Assembly>? additionalAssemblies = null)
        {
            // Because this method is an iterator, these assignments run only when enumeration
            // starts, not when the method is called.
            ApplicationType = applicationType;
            IsFeeder = ApplicationType == AvailableApplicationType.CPServer;

            var genericType = typeof(FeederGenericJob<,,>);

            IEnumerable<Type> allTypes = Assembly.GetExecutingAssembly().GetTypes();

            // The property pattern is false for both null and an empty list, so only the executing
            // assembly is scanned in those cases.
            if (additionalAssemblies is { Count: > 0 })
                allTypes = allTypes.Concat(additionalAssemblies.SelectMany(a => a.GetTypes()));

            foreach (var type in allTypes)
            {
                // Only concrete, non-generic classes can be built through Instantiate<T>, so open
                // or closed generic types, abstract classes, interfaces and structs are skipped.
                if (type.IsGenericType || type.IsAbstract || type.IsInterface || type.IsValueType)
                    continue;

                Type? genericJobType = null;

                var typeToCheck = type.BaseType;
                // Walks up the inheritance chain so indirect subclasses are found too; for Leaf :
                // Mid : FeederGenericJob<A,B,C>, the first step checks Mid and the second finds
                // the closed generic base.
                while (typeToCheck != typeof(object))
                {
                    if (typeToCheck.IsGenericType && typeToCheck.GetGenericTypeDefinition() == genericType)
                    {
                        genericJobType = typeToCheck;
                        break;
                    }
                    typeToCheck = typeToCheck.BaseType;
                }

                if (genericJobType is null)
                    continue;

                // The "as" cast yields null when the created object does not implement
                // IFeederGenericJob.
                var feederObject = Instantiate(type, genericJobType) as IFeederGenericJob;

                var property = type.GetProperty($"ApplicationToReceiveFeed",
                    BindingFlags.Instance | BindingFlags.Public);

                // The property is read by reflection and widened to long so any integral flag type
                // converts to SendToMachineFlags.
                var longValue = Convert.ToInt64(property.GetValue(feederObject));
                var machineFlags = (FeederMachineJob.SendToMachineFlags)longValue;

                var isValid = false;
                // CPServer accepts every feeder, CaptureAgent skips all of them through the loop's
                // continue, and application types not listed leave isValid false. For example,
                // flags of HawkGui | CaptureServer pass for HawkGuiBrowser and CaptureServer but
                // not for SyntheticAgent.
                switch (ApplicationType)
                {
                    case AvailableApplicationType.HawkAgentService:
                        isValid = (FeederMachineJob.SendToMachineFlags.HawkAgentService & machineFlags) > 0;
                        break;
                    case AvailableApplicationType.HawkGuiBrowser:
                        isValid = (FeederMachineJob.SendToMachineFlags.HawkGui & machineFlags) > 0;
                        break;
                    case AvailableApplicationType.CPServer:
                        isValid = true;
                        break;
                    case AvailableApplicationType.PromethuesExporter:
                        isValid = (FeederMachineJob.SendToMachineFlags.PromethuesExporter & machineFlags) > 0;
                        break;
                    case AvailableApplicationType.CaptureServer:
                        isValid = (FeederMachineJob.SendToMachineFlags.CaptureServer & machineFlags) > 0;
                        break;
                    case AvailableApplicationType.SyntheticAgent:
                        isValid = (FeederMachineJob.SendToMachineFlags.SyntheticAgent & machineFlags) > 0;
                        break;
                    case AvailableApplicationType.BackHault:
                        isValid = (FeederMachineJob.SendToMachineFlags.BackHaul & machineFlags) > 0;
                        break;
                    case AvailableApplicationType.SyntheticPreloadServer:
                        isValid = (FeederMachineJob.SendToMachineFlags.SyntheticPreload & machineFlags) > 0;
                        break;
                    case AvailableApplicationType.CaptureAgent:
                        continue;
                }

                if (isValid)
                    yield return feederObject;
            }
        }

        private static object? Instantiate(Type type, Type genericJobType)
        {
            // https://stackoverflow.com/questions/32598172/make-instance-of-type-that-inherits-from-generic-class

            //This generates the FeederGenericJob<TFeeder, TData, TId> version from the input subclass type but with the right TFeeder, TData, and TId.
            Type[] feederGenericJobArguments = genericJobType.GetGenericArguments();
            // The result is the same closed type as genericJobType, rebuilt from its own type
            // arguments.
            var derivedFeederGenericJobClassType = typeof(FeederGenericJob<,,>).MakeGenericType(feederGenericJobArguments);

            //This invokes FeederGenericJob<TFeeder, TData, TId>.Instantiate<TFeederSubclass>() function using .net reflection 
            //The='this<TFeederSubclass> generates a version of it generic version of the instatiate function using the type param given here.
            var method = derivedFeederGenericJobClassType.GetMethod("Instantiate", BindingFlags.Public | BindingFlags.Static);
            // Closes Instantiate<T> over the concrete subclass, and it is invoked with a null
            // target because the method is static and takes no arguments.
            var generic = method.MakeGenericMethod(type);
            return generic.Invoke(null, []);
        }


        /// <summary>
        /// to test performance of loading for POCO to XFeeder.
        /// cannot do .GetAssembly(typeof).  Here @ DEV-pc, value is MivoRia.Common.Core and then subsequent tests fail (or could do by type names)
        /// but you have the name of type.
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="appType"></param>
        /// <param name="feederName"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="ApplicationException"></exception>
        public static List<TValue>? LoadFeederMonitoringLink<TValue>(AvailableApplicationType appType, string feederName, MonitorFormat format = MonitorFormat.Json, string host = "localhost", bool showStats = true)
            where TValue : class, IBinaryReaderWriter, new()
        {
            // Declared outside the try so the finally block can report the count of whatever was
            // loaded, or 0 if loading failed.
            List<TValue>? ret = null;

            var success = false;
            var client = new HttpClient();
            long length = 0;
            var sw = new StopWatch(true);

            // AppTuples must hold an entry for appType; its second item decides between a
            // port-based URL and a virtual-directory URL.
            if (!ApplicationPorts.AppTuples.TryGetValue(appType, out var from)) throw new InvalidOperationException($"Unrecognized app-type: {appType}");
            
            // With a port, "localhost" and 8080 give "localhost:8080/monitorservice". Without one,
            // CaptureServer gives "localhost/hawkcaptureserver/monitorservice.svc", while
            // HawkAgentService omits the "hawk" prefix and gives
            // "localhost/hawkagentservice/monitorservice.svc".
            var path = host;
            if (from.Item2 is not null)
                path += $":{from.Item2}/monitorservice";
            else
            {
                path += "/";
                if (appType != AvailableApplicationType.HawkAgentService)
                    path += "hawk";

                path += $"{appType.ToString().ToLowerInvariant()}/monitorservice.svc";
            }

            try
            {
                var response = client.GetAsync($"http://{path}/web/query?name={feederName}&parameters=fmt,{format.ToString().ToLowerInvariant()}").Result;
                response.EnsureSuccessStatusCode();

                switch (format)
                {
                    case MonitorFormat.Raw:
                    case MonitorFormat.Compressed:
                        {
                            var bytes = response.Content.ReadAsByteArrayAsync().Result;
                            // Length is the size of the received body, taken before any
                            // decompression, so the stats line shows bytes on the wire.
                            length = bytes.Length;
                            if (format == MonitorFormat.Compressed) bytes = CompressionUtility.Decompress(bytes);
                            ret = BinaryFileUtility.ConvertFromByteArrayToList<TValue>(bytes);
                        }
                        break;
                    case MonitorFormat.Json:
                    case MonitorFormat.Simple:
                    case MonitorFormat.PrettySimple:
                    // Every format other than Raw and Compressed, including unknown values, is
                    // read as JSON text.
                    default:
                        {
                            var json = response.Content.ReadAsStringAsync().Result;
                            length = json.Length;
                            var responseObject = new JsonObject();
                            responseObject.Parse(json);
                            ret = JsonObject.FromJsonArray<TValue>(json);
                        }
                        break;
                }
                success = true;
            }
            finally
            {
                // Runs whether or not an exception was thrown, so a failed call still prints a
                // line showing success "n" before the exception propagates.
                if (showStats)
                    Console.WriteLine($"feeder: {feederName}; fmt: {$"{format}".PadLeft(10)}; span: {sw.Stop(false):f6}; length: {$"{length:n0}".PadLeft(10)}; count: {$"{ret?.Count ?? 0:n0}".PadLeft(10)}; success: {(success ? "y" : "n")}");
            }
            return ret;
        }

        /// <summary>
        /// Registers the application parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="applicationType">Type of the application.</param>
        /// <param name="additionalAssemblies"></param>
        public static void RegisterApplicationParameters(ConfigParameterContainer parameters, AvailableApplicationType applicationType, List<Assembly>? additionalAssemblies = null)
        {
            // Set eagerly here because the assignment inside GetFeedersForApplicableType only
            // happens once the sequence below is enumerated.
            ApplicationType = applicationType;
            
            // Every feeder object is built fresh by reflection on each enumeration, so these
            // instances are separate from the ones SetupJobPool adds to the pool.
            var feederJobs = GetFeedersForApplicableType(applicationType, additionalAssemblies);
            foreach (var feeder in feederJobs)
                feeder.AddParameters(applicationType, parameters);
        }

        /// <summary>
        /// Setup the <see cref="JobPool"/> and corresponding feeder jobs for the app.
        /// </summary>
        /// <param name="applicationType"></param>
        /// <param name="tplJobPool"></param>
        /// <param name="connectionString"></param>
        public static void SetupJobPool(AvailableApplicationType? applicationType = null, TplJobPool? tplJobPool = null, String? connectionString = null, List<Assembly>? additionalAssemblies = null)
        {
            // A null argument keeps the ApplicationType left by an earlier call.
            if (applicationType is not null)
                ApplicationType = applicationType.Value;

            // A pool passed in keeps its own MaxParallelJobs; only a newly created pool takes the
            // current static value.
            tplJobPool ??= new TplJobPool($"{ApplicationType}-FeederPool")
            {
                MaxParallelJobs = MaxParallelJobs
            };

            // Fundamental, HawkDataServer and HawkDataServerAgent get a pool with no feeder jobs
            // added.
            if (ApplicationType != AvailableApplicationType.Fundamental &&
                ApplicationType != AvailableApplicationType.HawkDataServer &&
                ApplicationType != AvailableApplicationType.HawkDataServerAgent)
            {
                var feederJobs = GetFeedersForApplicableType(ApplicationType, additionalAssemblies);

                foreach (var feederJob in feederJobs)
                    tplJobPool.Add(feederJob as Job);
            }

            // Assigned even when null, which replaces any connection string the passed pool
            // already had.
            tplJobPool.ConnectionString = connectionString;
            FeederJobPool = tplJobPool;
        }

        /// <summary>
        /// Initializes the context for feeder testing.
        /// this uses the *FEAKE* version  of the classes below
        /// which are a Dictionary<key> container (from Core)
        /// I added to add/remove/put objects to make this mimic the EF & XML databases.
        /// </summary>
        /// <param name="useConnectionWithDictionary"></param>
        /// <param name="additionalAssemblies"></param>
        public static HawkDataContextFake InitializeContextForFeederTestingEF(bool useConnectionWithDictionary = false, List<Assembly>? additionalAssemblies = null)
        {
            // The fake context is stored for FeederUtilityEF and its tables are created before any
            // feeders are initialized below.
            var context = new HawkDataContextFake();
            FeederUtilityEF.ContextForUnitTest = context;
            //Creates the FAKE versions of all tables (Dictionary).
            HawkDataContextFake.SetupEmptyTables(context);
            InitializeRequiredFeedersForTesting(useConnectionWithDictionary, additionalAssemblies);
            return context;
        }

        private static void InitializeRequiredFeedersForTesting(bool useConnectionWithDictionary = false, List<Assembly>? additionalAssemblies = null)
        {
            var parameters = new ConfigParameterContainer();
            // Parameters are registered first so that DatabaseConnectionString is read from the
            // filled container in the next call.
            RegisterApplicationParameters(parameters, AvailableApplicationType.CPServer, additionalAssemblies);
            SetupJobPool(AvailableApplicationType.CPServer, connectionString: parameters.DatabaseConnectionString);

            // Now that the feeder machine job has been initialized, has to be initialized for HawkComputeServer object
            MachineJobUtility.SkipThisMachineCheck = true;
            // Each "Instance ?? Init" keeps an existing singleton, so repeated calls within one
            // process do not initialize a job twice. The machine check flag is set before
            // FeederMachineJob.Init runs.
            var machineObj = FeederMachineJob.Instance ??
                             FeederMachineJob.Init(true, true, AvailableApplicationType.CPServer);

            // With this class name the cache folder is c:\test\FeederGenericJobUtility\cache.
            FileSystemCompatibility.InitializeFileCopyQueueJobPool(Path.Combine($@"c:\test\{ClassName}", "cache"));
            var productObj = FeederProductJob.Instance ?? FeederProductJob.Init(true, useConnectionWithDictionary);
            var clientObj = FeederClientJob.Instance ?? FeederClientJob.Init(true, useConnectionWithDictionary);
            var metricObj = TimeIntervalMetricJob.Instance ?? TimeIntervalMetricJob.Init();
            var testObj = FeederTestJob<FeederTest>.Instance ?? FeederTestJob<FeederTest>.Init(true, useConnectionWithDictionary);

            // Runs after the product, client, metric and test jobs have been created.
            machineObj.InitializePublic();
        }


        /// <summary>
        /// Feeder jobs are std/singleton jobs added to the given JobPool.
        /// </summary>
        public static void SetupGenericFeederJobs(AvailableApplicationType availableApplicationType = AvailableApplicationType.CPServer, List<Assembly>? additionalAssemblies = null)
        {
            // The existence of the FeederCustomInternetServiceJob singleton is the guard, so setup
            // runs at most once while that instance exists.
            if (FeederCustomInternetServiceJob.Instance is null)
            {
                var parameters = new ConfigParameterContainer();
                RegisterApplicationParameters(parameters, availableApplicationType, additionalAssemblies);
                // Parameters use the given application type, but the job pool is always set up for
                // CPServer.
                SetupJobPool(AvailableApplicationType.CPServer, connectionString: parameters.DatabaseConnectionString);
            }
        }
    }
}

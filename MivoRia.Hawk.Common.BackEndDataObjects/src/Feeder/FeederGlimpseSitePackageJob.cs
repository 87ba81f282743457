using System;
using System.Data.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Custom feeder file job for the <see cref="GlimpseSitePackage"/>.
    /// </summary>
    public class FeederGlimpseSitePackageJob : DictionaryFeederJob<byte, FeederGlimpseSitePackage>
    {
        #region Constants and Readonlys

        /// <summary>
        /// The name of the class.
        /// </summary>
        public const string ClassName = "FeederGlimpseSitePackageJob";

        #endregion // Constants and Readonlys

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FeederGlimpseSitePackageJob"/> class.
        /// This constructor should be private, but setup this way so we can test this class.
        /// </summary>
        /// <param name="useConnection">Whether to use the connection.</param>
        /// <param name="useConnectionWithDictionary">Use a connection with a dictionary.</param>
        protected FeederGlimpseSitePackageJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // The file name ends in .gz, which matches the compressed output.
            IsCompressed = true;
            // 3600 seconds, so the file is rebuilt once an hour.
            RunFrequencySec = 3600;
            // Below-normal priority keeps this hourly export from competing with request-serving
            // threads.
            Priority = ThreadPriority.BelowNormal;
        }

        #endregion // Constructors and Destructor

        #region Properties

        /// <summary>
        /// Gets the singleton instance of the job.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Glimpse",
            Justification = "Microsoft Bug--They don't recognize Camel Case.")]
        public static FeederGlimpseSitePackageJob Instance
        {
            // Null until Init has been called.
            get { return _instance; }
        }

        /// <summary>
        /// Gets the monitor name.
        /// </summary>
        public override string MonitorName
        {
            get { return "glimpse-site-package"; }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MivoRia.Common.Core.Monitor.MonitorQuerySingleton.Add(MivoRia.Common.Interfaces.Core.IMonitorQuery)", Justification = "An external only message"),
        SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override string MonitorDescription
        {
            get
            {
                return String.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, " +
                    "regular-expression parameter 'name', provided the class type possesses an " +
                    "'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another " +
                    "format besides HTML (like 'json').",
                    "GlimpseSitePackage");
            }
        }

        #endregion // Properties

        #region Methods


        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="useConnection">if set to <c>true</c> [use connection].</param>
        /// <returns>The singleton instance of the job.</returns>
        /// <exception cref="MivoRia.Common.Core.Utility.SingletonAlreadyInitializedException">Thrown, if the singleton instance is already initialized.</exception>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MivoRia.Common.Core.Monitor.MonitorQuerySingleton.Add(MivoRia.Common.Interfaces.Core.IMonitorQuery)", Justification = "There is no localizable string in the feeder project yet"),
        SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public static FeederGlimpseSitePackageJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="useConnection">if set to <c>true</c> [use connection].</param>
        /// <param name="useConnectionWithDictionary">Use the connection with the dictionary.</param>
        /// <returns>The singleton instance of the job.</returns>
        /// <exception cref="MivoRia.Common.Core.Utility.SingletonAlreadyInitializedException">Thrown, if the singleton instance is already initialized.</exception>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MivoRia.Common.Core.Monitor.MonitorQuerySingleton.Add(MivoRia.Common.Interfaces.Core.IMonitorQuery)", Justification = "There is no localizable string in the feeder project yet"),
        SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public static FeederGlimpseSitePackageJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The lock makes the check and the assignment one step, so two threads calling Init
            // together cannot both create an instance.
            lock (_lockSynthetic)
            {
                // A second Init throws instead of replacing the instance, because the first one is
                // already registered with the monitor.
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }

                _instance = new FeederGlimpseSitePackageJob(useConnection, useConnectionWithDictionary);
                // Registered inside the lock so the monitor only ever sees the single instance
                // that Instance returns.
                MonitorQuerySingleton.Instance.Add(_instance);
            }

            return _instance;
        }

        /// <summary>
        /// Initializes anything needed before the library is used.
        /// </summary>
        protected override void Initialize()
        {
            // Set before base.Initialize, which may leave the job disabled; the field must already
            // be set when DoWorkWriting checks it.
            _feederMachineJob = FeederMachineJob.Instance;

            // We have to initalize base classes after we have initialized our singletons
            // because if the feeder job is initially disabled, the base class jobs won't
            // be updated.
            base.Initialize();
        }

        /// <summary>
        /// Creates the header to be used when reading and writing.
        /// </summary>
        /// <returns>
        /// A base header
        /// </returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            // The header version tells readers of the file which format to expect.
            return new BaseFileHeader(FeederGlimpseSitePackage.CurrentVersionValue);
        }

        /// <summary>
        /// Does the work of the job.
        /// </summary>
        /// <returns>
        /// True, if wrote the file without error; otherwise, false.
        /// </returns>
        protected override bool DoWorkWriting()
        {
            // Returns false before any database query or file write when the shared machine job
            // rejects this feeder, so nothing is sent for that run.
            if (MachineJobUtility.ValidateFeederJob(this, _feederMachineJob) == false)
            {
                return false;
            }

            var rv = base.DoWorkWriting();
            // Sends the file only after a successful write, so the servers never receive a partly
            // written or failed file. A null machine job skips the send but still reports the
            // write result.
            if (rv == true && _feederMachineJob != null)
            {
                // The two flags are combined, so one call delivers the same file to both the log
                // servers and the partition-updater services.
                _feederMachineJob.SendFileToServers(
                    DirectoryOutputFileName,
                    FileName,
                    FeederMachineJob.SendToMachineFlags.LogServersGlimpse |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesGlimpse);
            }
            
            return rv;
        }

        /// <summary>
        /// Performs the query on the database to return the data that should be written.
        /// It allows us to break out the work.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var timer = new LoggerTimer(Log, "FeederGlimpseSitePackageJob.DoWorkWritingQuery");
            
            var context = new HawkDataContext(Connection);

            var table = context.GlimpseSitePackage;
            // Limits the full-table read to 60 seconds.
            context.CommandTimeout = 60;
            // Reads every row with no filter, so the file always holds the whole table; an empty
            // table still writes a file with no entries.
            var strings = from c in table select c;

            foreach (var item in strings)
            {
                var feeder = new FeederGlimpseSitePackage(item);
                Add(feeder);
            }

            // Records the number of entries collected for the timing log.
            timer.Counter = CountList;
            timer.Stop();
        }

        /// <summary>
        /// Gets the enumerated item if the monitor has a dictionary.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// An object or null if none.
        /// </returns>
        protected override object GetMonitorItem(long id)
        {
            // The monitor passes a long id but the dictionary is keyed by byte, so unchecked keeps
            // only the low 8 bits; for example 258 reads the entry for key 2 rather than throwing.
            return this[unchecked((byte) id)];
        }
        #endregion // Methods

        #region Fields and Constants

        /// <summary>
        /// The writer uses this name for the output file and the same name is passed when it is
        /// sent to the servers.
        /// </summary>
        private const string FeederFileName = "feeder_glimpse_site_package.dat.gz";
        private static FeederGlimpseSitePackageJob _instance;
        private static object _lockSynthetic = new object();
        private FeederMachineJob _feederMachineJob;
        #endregion Fields and Constants
    } // End Class: FeederGlimpseSitePackageJob
} // End Namespace

using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using LogInterval = MivoRia.Common.Core.Log.LogFile.LogInterval;

namespace MivoRia.Common.Server.Log
{
    /// <summary>
    /// Bad log singleton wrapper.
    /// This is a thread safe singleton.
    /// </summary>
    public class BadLogFileSingleton
    {
        #region Class Constants

        /// <summary>
        /// This class' name.
        /// </summary>
        public const String ClassName = "BadLogFileSingleton";

        #endregion Class Constants

        #region Private Members

        /// <summary>
        /// The current instance.
        /// </summary>
        private static BadLogFileSingleton _instance;

        /// <summary>
        /// The current singleton value.
        /// </summary>
        private static BadLogFile _badLogFile;

        /// <summary>
        /// Lock for thread safety.
        /// </summary>
        private static Object _lockObject = new Object();

        /// <summary>
        /// The current statically configured <see cref="BadLogFile.LogFrequency"/>.
        /// </summary>
        private static long _badLogFrequencyStatic = BadLogFile.LogFrequencyLimits.Default;

        #endregion Private Members

        #region Class - Properties

        /// <summary>
        /// Bad Log.
        /// </summary>
        public static BadLogFile BadLog
        {
            get { return _badLogFile; }
        }

        /// <summary>
        /// The current statically configured <see cref="BadLogFile.LogFrequency"/>.
        /// </summary>
        public static long BadLogFrequencyStatic
        {
            get { return _badLogFrequencyStatic; }
        }

        #endregion Class - Properties

        #region Class - Constructor & Destructor

        /// <summary>
        /// Default constructor with one hour interval and no compression.
        /// </summary>
        /// <param name="directory">The directory in which to create files</param>
        protected BadLogFileSingleton(String directory)
            : this(directory, LogInterval.Hourly, false, null)
        {
        }

        /// <summary>
        /// Constructor with no compression and no header example.
        /// </summary>
        /// <param name="directory">See <see cref="BadLogFile.Directory"/>.</param>
        /// <param name="interval">See <see cref="BadLogFile.Interval"/>.</param>
        protected BadLogFileSingleton(String directory, LogInterval interval)
            : this(directory, interval, false, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="directory">See <see cref="BadLogFile.Directory"/>.</param>
        /// <param name="interval">See <see cref="BadLogFile.Interval"/>.</param>
        /// <param name="isCompressed">See <see cref="BadLogFile.IsCompressed"/>.</param>
        /// <param name="header">See <see cref="BadLogFile.Header"/>.</param>
        protected BadLogFileSingleton(String directory, LogInterval interval, bool isCompressed, BaseFileHeader header)
        {
            // The file is stored in a static field, so BadLog exposes it through the static
            // property.
            _badLogFile = new BadLogFile(directory, interval, isCompressed, header);
            // The file is registered with the maintenance job only when that job exists at
            // construction time.
            LogFileMaintenanceJob.Instance?.Add(_badLogFile);
        }

        #endregion Class - Constructor & Destructor

        #region Parameter Names

        private const string ParameterBadLogFrequency = "BadLogFrequency";
        private const string ParameterBadLogFrequencyDescription = "Specifies the frequency in which bad-log records get written to disk.";
        #endregion Parameter Names

        #region Parameters

        /// <summary>
        /// Add local class parameters.
        /// </summary>
        /// <param name="parameters"></param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var paramBadLogFrequency = new ConfigParameter(ParameterBadLogFrequency, ParameterBadLogFrequencyDescription, BadLogFile.LogFrequencyLimits);
            paramBadLogFrequency.OnSetValue += param_OnSetValueBadLogFrequency;
            parameters.Add(paramBadLogFrequency);
        }

        /// <summary>
        /// update the current internal copy of the given config parameter
        /// </summary>
        private static void param_OnSetValueBadLogFrequency(object sender, EventArgs e)
        {
            // This only changes the value used by BadLogFile instances created after it; existing
            // files keep their copied frequency.
            _badLogFrequencyStatic = ((ConfigParameter)sender).ValueLong;
        }

        #endregion Parameters

        #region Class - Methods

        /// <summary>
        /// Initialize in the application root directory bad log hourly non-compressed active file.
        /// </summary>
        /// <returns>Bad Log.</returns>
        public static BadLogFile Init()
        {
            // The default directory is a "bad" subfolder of the application root directory.
            return Init(FileUtility.ConcatenateDirectoryAndFile(FileUtility.RootDirectory, "bad"), LogInterval.Hourly, false, null);
        }

        /// <summary>
        /// Initialize the bad log hourly non-compressed active file.
        /// </summary>
        /// <param name="directory">See <see cref="BadLogFile.Directory"/>.</param>
        /// <returns>Bad Log.</returns>
        public static BadLogFile Init(String directory)
        {
            return Init(directory, LogInterval.Hourly, false, null);
        }

        /// <summary>
        /// Initialize the bad log non-compressed active file.
        /// </summary>
        /// <param name="directory">See <see cref="BadLogFile.Directory"/>.</param>
        /// <param name="interval">See <see cref="BadLogFile.Interval"/>.</param>
        /// <returns>Bad Log.</returns>
        public static BadLogFile Init(String directory, LogInterval interval)
        {
            return Init(directory, interval, false, null);
        }

        /// <summary>
        /// Initialize the bad log active file.
        /// </summary>
        /// <param name="directory">See <see cref="BadLogFile.Directory"/>.</param>
        /// <param name="interval">See <see cref="BadLogFile.Interval"/>.</param>
        /// <param name="isCompressed">See <see cref="BadLogFile.IsCompressed"/>.</param>
        /// <param name="header">See <see cref="BadLogFile.Header"/>.</param>
        /// <returns>Bad Log.</returns>
        public static BadLogFile Init(String directory, LogInterval interval, bool isCompressed, BaseFileHeader header)
        {
            lock (_lockObject)
            {
                // A second Init without a Finish in between throws an exception instead of
                // replacing the current file.
                if (_instance == null)
                {
                    _instance = new BadLogFileSingleton(directory, interval, isCompressed, header);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            // The field is read outside the lock, so a concurrent Finish can make this return
            // null.
            return _badLogFile;
        }

        /// <summary>
        /// Finish work.
        /// </summary>
        public static void Finish()
        {
            lock (_lockObject)
            {
                if (_instance != null)
                {
                    // The file is closed before the fields are cleared, and clearing _instance
                    // allows Init to be called again.
                    _badLogFile.Close();
                    _badLogFile = null;
                    _instance = null;
                }
            }
        }

        #endregion Class - Methods
    } // class BadLogFileSingleton
}

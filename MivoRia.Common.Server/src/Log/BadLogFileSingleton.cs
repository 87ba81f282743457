/*
 * Holds one process-wide BadLogFile behind static members. Init takes a lock, creates the
 * singleton and throws if one already exists. The constructor builds the BadLogFile and registers
 * it with the maintenance job when that job exists. Finish closes the log and clears both statics
 * so that Init can run again. Separately, AddParameters registers a configuration parameter whose
 * set event updates the static frequency read through BadLogFrequencyStatic, a value that does not
 * depend on Init.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using System;

namespace MivoRia.Common.Server.Log
{
    /// <summary>
    /// PERFORMANCE CRITICAL: MUST BE THREAD SAFE
    /// A BadLogFile Singleton class. All BadLogFile.WriteXXX() members can be called through this singleton
    /// </summary>
    public class BadLogFileSingleton
    {
        /// <summary>
        /// The name of the class (ex: for error messages)
        /// </summary>
        public const string ClassName = nameof(BadLogFileSingleton);

        #region Static Members

        /// <summary>
        /// Name under which the frequency parameter is registered in the configuration container.
        /// </summary>
        private const string ParameterBadLogFrequency = "BadLogFrequency";
        private const string ParameterBadLogFrequencyDescription = "Specifies the frequency in which bad-log records get written to disk.";

        /// <summary>
        /// this is used as a locking object.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// An instance of a singleton class
        /// </summary>
        private static BadLogFileSingleton _instance = null;

        /// <summary>
        /// The static instance BadLogFile.
        /// </summary>
        private static BadLogFile _badLogFile = null;

        /// <summary>
        /// Gets the static instance of the _badLogFile
        /// </summary>
        public static BadLogFile BadLog { get { return _badLogFile; } }

        /// <summary>
        /// Starts at the default of the same limits object given to the parameter, and changes only
        /// when that parameter's value is set.
        /// </summary>
        private static long _badLogFrequencyStatic = BadLogFile.LogFrequencyLimits.Default;

        public static long BadLogFrequencyStatic
        {
            get
            {
                return _badLogFrequencyStatic;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Each constructor writes the static _badLogFile, so any construction replaces the log
        /// that BadLog and Init hand out.
        /// </summary>
        protected BadLogFileSingleton(string directory)
            : this(directory, LogFile.LogInterval.Hour, false, null)
        {
        }

        protected BadLogFileSingleton(string directory, LogFile.LogInterval interval)
            : this(directory, interval, false, null)
        {
        }

        protected BadLogFileSingleton(string directory, LogFile.LogInterval interval, bool isCompressed, BaseFileHeader header)

        {
            // If LogFileMaintenanceJob.Instance is null, the file is created but never registered
            // for maintenance.
            _badLogFile = new BadLogFile(directory, interval, isCompressed, header);
            // Add badLogFile to the Maintenance singleton so it is automatically maintained.
            LogFileMaintenanceJob.Instance?.Add(_badLogFile);
        }

        #endregion

        /// <summary>
        /// The handler sees only values set after it is attached, so values assigned to the
        /// parameter earlier are not copied into the static frequency.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter p = new ConfigParameter(ParameterBadLogFrequency, ParameterBadLogFrequencyDescription, BadLogFile.LogFrequencyLimits);
            p.OnSetValue += new EventHandler(param_OnSetValueBadLogFrequency);
            parameters.Add(p);
        }

        public static BadLogFile Init()
        {
            // Default location is a "bad" folder under FileUtility.RootDirectory, with hourly
            // files, no compression and no header.
            return Init(FileUtility.ConcatenateDirectoryAndFile(FileUtility.RootDirectory, "bad"), LogFile.LogInterval.Hour, false, null);
        }

        public static BadLogFile Init(string directory)
        {
            return Init(directory, LogFile.LogInterval.Hour, false, null);
        }

        public static BadLogFile Init(string directory, LogFile.LogInterval interval)
        {
            return Init(directory, interval, false, null);
        }

        public static BadLogFile Init(string directory, LogFile.LogInterval interval, bool isCompressed, BaseFileHeader header)

        {
            // The lock makes the null check and the creation one step, so two threads cannot both
            // construct the singleton.
            lock (_lockObject)
            {
                if (_instance == null)
                    _instance = new BadLogFileSingleton(directory, interval, isCompressed, header);
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }

            // Returns the static log created by the constructor, the same object BadLog exposes.
            return _badLogFile;
        }



        /// <summary>
        /// Does nothing if Init has not run or Finish already ran; once it has cleared the fields,
        /// Init may be called again.
        /// </summary>
        public static void Finish()
        {
            lock (_lockObject)
            {
                if (_instance != null)
                {
                    // Close runs under the lock before the references are cleared, and any caller
                    // that kept the object from BadLog or Init still holds the closed log.
                    _badLogFile.Close();
                    _badLogFile = null;
                    _instance = null;
                }
            }
        }


        /// <summary>
        /// The cast assumes the sender is the ConfigParameter built in AddParameters and throws for
        /// any other type.
        /// </summary>
        private static void param_OnSetValueBadLogFrequency(object sender, EventArgs e)
        {
            _badLogFrequencyStatic = ((ConfigParameter)sender).ValueLong;
        }
    }
}

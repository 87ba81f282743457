/*
 * Holds one process-wide ConfigParameterContainer behind a static property, with a single lock
 * around every access. Callers run one Init overload first. The shorter overloads fill in missing
 * arguments, taking the description from ProcessUtility and passing null for the registry key and
 * database prefix, and hand off to one of two locked Init methods. Those methods either build a
 * new container or adopt a given one. A second Init before Finish throws
 * SingletonAlreadyInitializedException, and Finish clears everything so Init can run again.
 */
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Configuration
{
    public class ConfigParameterContainerSingleton
    {
        #region Data Members

        public const string ClassName = "ConfigParameterContainerSingleton";
        /// <summary>
        /// Only marks whether Init has run; the instance keeps no data of its own, since both
        /// constructors write the static _parameters field directly.
        /// </summary>
        private static ConfigParameterContainerSingleton? _instance;
        /// <summary>
        /// One lock object serializes Init, Finish and every read or write of Parameters, so a
        /// reader never sees the container half replaced.
        /// </summary>
        private static object? _lockObject = new object();

        private static ConfigParameterContainer? _parameters;
        /// <summary>
        /// Holds null until an Init call succeeds and again after Finish; the setter is internal,
        /// so code outside this assembly can set the container only through Init.
        /// </summary>
        public static ConfigParameterContainer Parameters
        {
            get
            {
                lock (_lockObject!)
                {
                    return _parameters!;
                }
            }
            internal set
            {
                lock (_lockObject!)
                {
                    _parameters = value;
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds a fresh container from the given settings; being protected, instances come only
        /// from Init or a subclass.
        /// </summary>
        protected ConfigParameterContainerSingleton(string? description, ConfigParameterContainer.Options options, ConfigParameter.InputTypes inputTypes, string? regKey, string? databasePrefix)
        {
            _parameters = new ConfigParameterContainer(description, options, inputTypes, regKey, databasePrefix);
        }
        protected ConfigParameterContainerSingleton(ConfigParameterContainer parameters)
        {
            _parameters = parameters;
        }

        #endregion

        #region Singleton Methods

        /// <summary>
        /// The other overloads that supply a missing input type pass InputTypes.None, but this one
        /// selects NameValueCollection.
        /// </summary>
        public static ConfigParameterContainer Init()
        {
            return Init(ProcessUtility.ApplicationDescription, ConfigParameterContainer.Options.None, ConfigParameter.InputTypes.NameValueCollection, null, null);
        }
        public static ConfigParameterContainer Init(string description)
        {
            return Init(description, ConfigParameterContainer.Options.None, ConfigParameter.InputTypes.None, null, null);
        }
        public static ConfigParameterContainer Init(ConfigParameterContainer.Options options)
        {
            return Init(ProcessUtility.ApplicationDescription, options, ConfigParameter.InputTypes.None, null, null);
        }
        public static ConfigParameterContainer Init(string description, ConfigParameterContainer.Options options)
        {
            return Init(description, options, ConfigParameter.InputTypes.None, null, null);
        }
        public static ConfigParameterContainer Init(ConfigParameterContainer.Options options, string regKey)
        {
            return Init(ProcessUtility.ApplicationDescription, options, ConfigParameter.InputTypes.None, regKey, null);
        }
        public static ConfigParameterContainer Init(string description, ConfigParameterContainer.Options options, string regKey)
        {
            return Init(description, options, ConfigParameter.InputTypes.None, regKey, null);
        }
        public static ConfigParameterContainer Init(ConfigParameterContainer.Options options, ConfigParameter.InputTypes inputTypes)
        {
            return Init(ProcessUtility.ApplicationDescription, options, inputTypes, null, null);
        }
        public static ConfigParameterContainer Init(string description, ConfigParameterContainer.Options options, ConfigParameter.InputTypes inputTypes)
        {
            return Init(description, options, inputTypes, null, null);
        }
        public static ConfigParameterContainer Init(ConfigParameterContainer.Options options, ConfigParameter.InputTypes inputTypes, string regKey)
        {
            return Init(ProcessUtility.ApplicationDescription, options, inputTypes, regKey, null);
        }
        public static ConfigParameterContainer Init(string description, ConfigParameterContainer.Options options, ConfigParameter.InputTypes inputTypes, string regKey)
        {
            return Init(description, options, inputTypes, regKey, null);
        }
        public static ConfigParameterContainer Init(ConfigParameterContainer.Options options, ConfigParameter.InputTypes inputTypes, string regKey, string databasePrefix)
        {
            return Init(ProcessUtility.ApplicationDescription, options, inputTypes, regKey, databasePrefix);
        }
        public static ConfigParameterContainer Init(string description, ConfigParameterContainer.Options options, ConfigParameter.InputTypes inputTypes, string regKey, string databasePrefix)
        {
            lock (_lockObject!)
            {
                // The check and the assignment sit under the same lock, so two threads racing
                // through Init cannot both create an instance; the later one gets the exception.
                if (_instance == null)
                    _instance = new ConfigParameterContainerSingleton(description, options, inputTypes, regKey, databasePrefix);
                else
                    throw new SingletonAlreadyInitializedException(ClassName);

                // Reading Parameters takes the lock again while it is already held; C# lock is
                // reentrant for the same thread, so this does not deadlock.
                return Parameters;
            }
        }
        /// <summary>
        /// Adopts a container the caller already built instead of constructing one, under the same
        /// once-only rule.
        /// </summary>
        public static ConfigParameterContainer Init(ConfigParameterContainer parameters)
        {
            lock (_lockObject!)
            {
                if (_instance == null)
                    _instance = new ConfigParameterContainerSingleton(parameters);
                else
                    throw new SingletonAlreadyInitializedException(ClassName);

                return Parameters;
            }
        }
        /// <summary>
        /// Does nothing if Init has not run; otherwise clearing _instance is what lets a later Init
        /// succeed instead of throwing.
        /// </summary>
        public static void Finish()
        {
            lock (_lockObject!)
            {
                if (_instance != null)
                {
                    Parameters = null!;
                    _instance = null!;
                }
            }
        }

        #endregion

    }
}

/*
 * Keeps one process-wide instance of the concrete Model feeder job. `Init` creates it under a
 * lock, registers it with the monitor singleton, and throws `SingletonAlreadyInitializedException`
 * on any later call. `Instance` returns null until `Init` has run. The two `CreateFeederModel`
 * overrides build a `FeederModel` either from an entity row or from a bare id.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Server.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederModelJob : FeederModelJobBase<FeederModel>
    {

        public const string ClassName = "FeederModelJob";


        private static FeederModelJob _instance;
        private static object _lock = new object();


        public static FeederModelJob Instance
        {
            get { return _instance; }
        }

        
        protected FeederModelJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary)
        {
            // Nothing to do.
        }


        /// <summary>
        /// Uses false for `useConnectionWithDictionary`.
        /// </summary>
        public static FeederModelJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        public static FeederModelJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The lock makes concurrent `Init` calls create at most one instance. Every caller
            // after the first gets the exception.
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new FeederModelJob(useConnection, useConnectionWithDictionary);

                    /* Add item to the monitor queue. */
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }
            return _instance;
        }


        /// <summary>
        /// The base job calls this for each entity row read from the Model query.
        /// </summary>
        protected override FeederModel CreateFeederModel(MivoRia.Hawk.Common.DataObjectsEF.Model item)
        {
            return new FeederModel(item);
        }

        /// <summary>
        /// The base job calls this for ids of deleted Model rows, where only the id is known.
        /// </summary>
        protected override FeederModel CreateFeederModel(short id)
        {
            return new FeederModel(id);
        }

    }
}

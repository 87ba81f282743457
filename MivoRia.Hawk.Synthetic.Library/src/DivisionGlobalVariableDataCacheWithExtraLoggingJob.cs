/*
 * Provides a singleton subclass of DivisionGlobalVariableDataCacheJob, built for a given
 * application type. Init creates it once under a private lock, registers it with the monitor query
 * registry, and throws SingletonAlreadyInitializedException on any later call. The only other
 * member passes its argument unchanged to the base's UpdateMostRecentDownloadData.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class DivisionGlobalVariableDataCacheWithExtraLoggingJob : DivisionGlobalVariableDataCacheJob
    {
        #region Variables

        private static object _lockObject = new Object();
        private static DivisionGlobalVariableDataCacheWithExtraLoggingJob _instance;

        #endregion

        #region Constructor / init

        //  Must sub-class and prevent outside instantiations
        protected DivisionGlobalVariableDataCacheWithExtraLoggingJob( AvailableApplicationType appType ) : base( appType )
        { }

        //	Must call to intialize the singleton.
        public static DivisionGlobalVariableDataCacheWithExtraLoggingJob Init( AvailableApplicationType appType )
        {
            // _lockObject and _instance belong to this class only, so Init is serialized here
            // whatever locking the base class does.
            lock ( _lockObject )
            {
                if ( _instance == null )
                {
                    _instance = new DivisionGlobalVariableDataCacheWithExtraLoggingJob( appType );

                    MonitorQuerySingleton.Instance.Add( _instance );
                }
                else
                    throw ( new SingletonAlreadyInitializedException( "DivisionGlobalVariableDataCacheJob" ) );
            }

            return ( _instance );
        }

        protected void UpdateMostRecentDownloadData( bool updateToDisk )
        {
            // updateToDisk is passed through as-is; this class adds no behavior of its own here.
            base.UpdateMostRecentDownloadData( updateToDisk );
        }

        #endregion
    }
}

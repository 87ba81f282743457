/*
 * Starts and stops the process-wide insight background jobs. Init claims a one-time start under a
 * shared lock, loads configuration parameters once, and then, only when InsightUtility reports
 * insight as active, starts the background job and the flex publish job, each only if its own
 * switch is on and no instance exists yet. Terminate releases the claim and stops whichever jobs
 * this module started, so Init can run again afterwards, though parameters are not reloaded then.
 * The job fields are static and shared by every InsightModule instance.
 */
using System;
using System.Security.Cryptography;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

#pragma warning disable CP1000 // do not use nameof()
#pragma warning disable CP1001 // do not use InvalidEnumArgumentException("arg", (int)arg, enumType)

namespace MivoRia.Common.Server.Insight
   {
    public class InsightModule : IDisposable
        {
        public InsightFlexPublishJob InsightFlexPublishJob
            {
            get{ return(_insightFlexPublishJob); }
            }
        public string ModuleName
            {
            get{ return("InsightModule"); }
            }

        public InsightModule()
            {
            }
        ~InsightModule()
            {
            Dispose(false);
            }

        public static void Init()
            {
            bool needsInit=false;
            // The flag is tested and set inside the lock, but the start-up work runs outside it,
            // so only the first of several concurrent callers does the work; the others return at
            // once, possibly before the jobs are running.
            lock(_lockObject)
                {
                needsInit=(!_isInitialized);
                if(needsInit)
                    _isInitialized=true;
                }
            if(needsInit)
                {
                InitParameters();
                if(InsightUtility.Active)
                    {
                    if(InsightUtility.BackgroundJobActive)
                        {
                        // A job whose Instance already exists is left alone and this module does
                        // not take hold of it, so Terminate will not stop that job.
                        if(InsightBackgroundJob.Instance == null)
                            {
                            _backgroundJob=InsightBackgroundJob.Init();
                            _backgroundJob.Start();
                            }
                        }
                    if(InsightUtility.FlexPublishJobActive)
                        {
                        if(InsightFlexPublishJob.Instance == null)
                            {
                            _insightFlexPublishJob=InsightFlexPublishJob.Init();
                            _insightFlexPublishJob.Start();
                            }
                        }
                    }
                }
            }
        public static void Terminate()
            {
            bool needsTerminate=false;
            lock(_lockObject)
                {
                // Reading and clearing the flag together means only one caller after a successful
                // Init performs the stop.
                needsTerminate=_isInitialized;
                _isInitialized=false;
                }
            if(needsTerminate)
                {
                if(_backgroundJob != null)
                    _backgroundJob.Stop(5000);
                if(_insightFlexPublishJob != null)
                    _insightFlexPublishJob.Stop(5000);
                }
            }

        private static void InitParameters()
            {
            lock(_lockObject)
                {
                // This flag is set before loading and is never reset, not even by Terminate, so
                // configuration is read once per process and a failed load is not retried.
                if(!_isParameterized)
                    {
                    _isParameterized=true;
                    try
                        {
                        var config=new ConfigParameterContainer();
                        // A failure in SetConfiguration is swallowed so that AddParameters and
                        // GetValues still run; any later failure abandons loading silently.
                        try
                            {
                            config.SetConfiguration();
                            }
                        catch(Exception)
                            {
                            }
                        InsightUtility.AddParameters(config);
                        config.GetValues();
                        }
                    catch(Exception)
                        {
                        }
                    }
                }
            }

        public void Dispose()
            {
            Dispose(true);
            GC.SuppressFinalize(this);
            }
        protected virtual void Dispose(bool disposing)
            {
            // No resources are owned, so both the Dispose and finalizer paths only set the flag.
            if(!_isDisposed)
                {
                if(disposing)
                    {
                    }
                _isDisposed=true;
                }
            }

        private static object _lockObject=new Object();
        private const string SessionDataKey="data";
        private static bool _isInitialized;
        private static bool _isParameterized;
        private static InsightBackgroundJob _backgroundJob;
        private static InsightFlexPublishJob _insightFlexPublishJob;
        private bool _isDisposed;
        }
    }

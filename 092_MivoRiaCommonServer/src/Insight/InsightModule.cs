/*
 * Ties insight into the ASP.NET pipeline. The static Init loads configuration once and starts the
 * background and publish jobs, if enabled, only on the first call; Terminate stops them. For each
 * request, BeginRequest parses the insight request header into an InsightModuleData stored in
 * HttpContext.Items. EndRequest turns that object into response headers.
 */
using System;
using System.Web;

using MivoRia.Common.Core.Configuration;

namespace MivoRia.Common.Server.Insight
{
    public class InsightModule : IDisposable, IHttpModule
    {
        private static object _lockObject = new object();
        private const string SessionDataKey = "data";

        private bool _isDisposed;
        /// <summary>
        /// These flags and job references are static, so they are shared by every module instance
        /// ASP.NET creates.
        /// </summary>
        private static bool _isInitialized;
        private static bool _isParameterized;
        private static InsightBackgroundJob _backgroundJob;
        private static InsightFlexPublishJob _insightFlexPublishJob;

        public InsightFlexPublishJob InsightFlexPublishJob { get { return _insightFlexPublishJob; } }
        public string ModuleName { get { return "InsightModule"; } }

        public InsightModule()
        {
        }

        ~InsightModule()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Parameters load first so the InsightUtility settings checked below come from
        /// configuration. The test-and-set under the lock lets only the first caller start jobs.
        /// The Instance checks keep the singleton Init methods from throwing.
        /// </summary>
        public static void Init()
        {
            InitParameters();
            bool initialized = false;
            lock (_lockObject)
            {
                if ((initialized = !_isInitialized))
                {
                    _isInitialized = true;
                }
            }
            if (initialized)
            {
                if (InsightUtility.Active)
                {
                    if (InsightUtility.BackgroundJobActive && (null == InsightBackgroundJob.Instance))
                    {
                        _backgroundJob = InsightBackgroundJob.Init();
                        _backgroundJob.Start();
                    }
                    if (InsightUtility.FlexPublishJobActive && (null == InsightFlexPublishJob.Instance))
                    {
                        _insightFlexPublishJob = InsightFlexPublishJob.Init();
                        _insightFlexPublishJob.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the flag, so a later Init takes the start path again. The job singletons are
        /// still set at that point, so it starts nothing new.
        /// </summary>
        public static void Terminate()
        {
            bool terminated = false;
            lock (_lockObject)
            {
                terminated = _isInitialized;
                _isInitialized = false;
            }

            if (terminated)
            {
                if(null != _backgroundJob)
                {
                    _backgroundJob.Stop(5000);
                }
                if (null != _insightFlexPublishJob)
                {
                    _insightFlexPublishJob.Stop(5000);
                }
            }
        }

        /// <summary>
        /// The flag is set before loading, so a failed load is not retried. A failure in
        /// SetConfiguration does not stop the parameters from being registered and read.
        /// </summary>
        private static void InitParameters()
        {
            lock (_lockObject)
            {
                if (!_isParameterized)
                {
                    _isParameterized = true;
                    try
                    {
                        ConfigParameterContainer cpContainer = new ConfigParameterContainer();
                        try
                        {
                            cpContainer.SetConfiguration();
                        }
                        catch (Exception) { }
                        InsightUtility.AddParameters(cpContainer);
                        cpContainer.GetValues();
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Handlers are attached only when insight is active; otherwise requests pass through
        /// untouched.
        /// </summary>
        public void Init(HttpApplication context)
        {
            Init();
            if (InsightUtility.Active)
            {
                context.BeginRequest += new EventHandler(this.application_BeginRequest);
                context.EndRequest += new EventHandler(this.application_EndRequest);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        private void application_BeginRequest(Object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;

            InsightRequestData requestData = new InsightRequestData();
            // Parse returns false when there is nothing to report. No data is stored, and
            // EndRequest adds no header.
            if (requestData.Parse(context.Request))
            {
                InsightModuleData data = new InsightModuleData(requestData);

                context.Items[SessionDataKey] = data;
            }
        }

        private void application_EndRequest(Object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;

            // Exceptions while building or appending the header are swallowed, so the response
            // itself is never affected.
            if (context.Items.Count > 0)
            {
                try
                {
                    InsightModuleData data = context.Items[SessionDataKey] as InsightModuleData;
                    if (null != data)
                    {
                        InsightResponseData response = new InsightResponseData(data);
                        response.AppendResponseHeader(context.Response);
                    }
                }
                catch (Exception) { }
            }
        }
    }
}

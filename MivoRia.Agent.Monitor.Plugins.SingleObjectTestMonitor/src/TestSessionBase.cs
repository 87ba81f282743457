/*
 * Base for a single-object test session. Initialize builds the policy, the header store and the
 * option store from the requested capabilities, so it must run before any Set* call or option
 * getter. The Set* methods record header and option overrides at step scope or at transaction
 * scope, and any exception they raise is caught and logged at debug level. EndSession stamps the
 * end time, clears the transaction data and hands the results to the caller, leaving the session
 * with no results. Step data is cleared only through the protected ClearStepLevelData.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Common.Shared.SafeRegex;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal abstract class TestSessionBase : WebDriverSessionBase
    {
        private const string MaskedData = "********";

        #region Properties

        protected MonitorContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// Casts the current step's metric to WaterfallMetricItem; it is valid only while _results
        /// is set, that is, before EndSession nulls it.
        /// </summary>
        protected WaterfallMetricItem CurrentMetric
        {
            get { return (WaterfallMetricItem) CurrentStep.CurrentMetric; }
        }

        protected StepResults CurrentStep
        {
            get { return (StepResults) CurrentMonitorResult.CurrentStep; }
        }

        protected MonitorTestResults CurrentMonitorResult
        {
            get { return (MonitorTestResults) _results.CurrentMonitorResult; }
        }

        protected Timestamp CurrentTimestamp
        {
            get { return _context.CurrentTimestamp; }
        }

        protected Uri CurrUrl { get; set; }

        protected MonitorTestSessionPolicy Policy
        {
            get { return _policy; }
        }

        protected TestResults Results
        {
            get { return _results; }
        }

        protected CancellationToken CancellationToken { get { return _cancellationToken; } }

        /// <summary>
        /// ClearTransactionLevelData disposes this source, while DisposeStepCancellationTokenSource
        /// both disposes it and resets the property to null.
        /// </summary>
        protected CancellationTokenSource StepCancellationTokenSource { get; set; }

        protected HttpHeaderCollection HttpHeaderCollection
        {
            get { return _httpHeaderCollection; }
        }

        protected TestOptionCollection TestOptionCollection
        {
            get { return _testOptionCollection; }
        }

        #endregion

        #region ISession Implementation
        public virtual void BeginSession()
        {
            // can be overridden in child classes
            // Empty in Base as we do not need to initialize anything as of now
        }

        #endregion

        #region ITestSession Implementation

        public override ITestResults EndSession()
        {
            // The end time is the context's current timestamp at the moment of this call.
            _results.SetEndTime(CurrentTimestamp);
            ClearTransactionLevelData();

            var results = _results;

            // Nulling the field hands ownership of the results to the caller. Afterwards, the
            // Current* properties and a second EndSession would dereference null.
            _results = null;

            return results;
        }

        public override Uri CurrentUrl
        {
            get { return CurrUrl; }
        }

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            if (desiredCapabilities == null)
            {
                throw new ArgumentNullException(nameof(desiredCapabilities));
            }

            // The policy is created first because the option collection takes it as its fallback
            // source.
            _policy = new MonitorTestSessionPolicy(desiredCapabilities);

            _httpHeaderCollection = new HttpHeaderCollection();

            _testOptionCollection = new TestOptionCollection(_policy);
        }

        #region Method(s)

        /// <summary>
        /// Step-scoped, the header goes into StepRequestHeaders, which ClearStepLevelData empties,
        /// and the log line masks its value. A Cookie value is merged into any existing Cookie
        /// header for the same pattern instead of being added again.
        /// </summary>
        public override void SetHeader(string headerName, string overrideValue, Regex childRegex = null)
        {
            try
            {
                Log.Info(
                    $"{nameof(TestSessionBase)}.{nameof(SetHeader)} - {nameof(SetHeader)} called [{headerName}: {childRegex};{MaskedData}");

                if (headerName.Equals("Cookie", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddOrUpdateCookie(HttpHeaderCollection.StepRequestHeaders, overrideValue, childRegex);
                }
                else
                {
                    HttpHeaderCollection.StepRequestHeaders.Add(new HttpHeader(headerName, overrideValue, childRegex));
                }
            }
            catch (Exception e)
            {
                Log.Debug($"{nameof(TestSessionBase)}.{nameof(SetHeader)}", e);
            }
        }

        /// <summary>
        /// Transaction-scoped counterpart of SetHeader; the header stays until EndSession clears
        /// the transaction data.
        /// </summary>
        public override void SetHeaderAll(string headerName, string overrideValue, Regex childRegex = null)
        {
            try
            {
                Log.Info(
                    $"{nameof(TestSessionBase)}.{nameof(SetHeaderAll)} - {nameof(SetHeaderAll)} called [{headerName}: {childRegex};{MaskedData}");

                if (headerName.Equals("Cookie", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddOrUpdateCookie(HttpHeaderCollection.TransactionRequestHeaders, overrideValue, childRegex);
                }
                else
                {
                    HttpHeaderCollection.TransactionRequestHeaders.Add(new HttpHeader(headerName, overrideValue, childRegex));
                }
            }
            catch (Exception e)
            {
                Log.Debug($"{nameof(TestSessionBase)}.{nameof(SetHeaderAll)}", e);
            }
        }

        public override void SetOption(string optionName, string optionValue, Regex childRegex = null)
        {
            try
            {
                // Only the auth-password option is masked in the log; every other option value is
                // logged in full.
                Log.Info($"{nameof(TestSessionBase)}.{nameof(SetOption)} - {nameof(SetOption)} called [" +
                         optionName +
                         ": " + $"{childRegex};{(optionName.Equals("common.test.auth-password", StringComparison.InvariantCultureIgnoreCase) ? MaskedData : optionValue)}");
                // The option is appended, never replaced. Lookups take the first match, so a later
                // SetOption with the same name and scope does not override an earlier one within
                // the step.
                TestOptionCollection.StepTestOptions.Add(new TestOption(optionName, optionValue, childRegex));
            }
            catch (Exception e)
            {
                Log.Debug($"{nameof(TestSessionBase)}.{nameof(SetOption)}", e);
            }
        }

        public override void SetOptionAll(string optionName, string optionValue, Regex childRegex = null)
        {
            try
            {
                Log.Info($"{nameof(TestSessionBase)}.{nameof(SetOptionAll)} - {nameof(SetOptionAll)} called [" +
                         optionName +
                         ": " + $"{childRegex};{(optionName.Equals("common.test.auth-password", StringComparison.InvariantCultureIgnoreCase) ? MaskedData : optionValue)}");
                // The same first-match rule applies here, so an earlier transaction option with
                // this name and scope keeps winning.
                TestOptionCollection.TransactionTestOptions.Add(new TestOption(optionName, optionValue, childRegex));
            }
            catch (Exception e)
            {
                Log.Debug("TestSessionBase.SetOptionAll", e);
            }
        }

        #endregion

        #endregion

        #region Constructor(s)

        /// <summary>
        /// The results object is created at construction, stamped with the context's current
        /// timestamp. One monitor result is appended so that CurrentMonitorResult has a target
        /// before any step is added.
        /// </summary>
        protected TestSessionBase(MonitorContext context, CancellationToken cancellationToken)
            : base("Mivoria Single Object (SNO) Test Monitor",
                context.LoggerServices,
                ResourceManagementStrategy.SingletonInAgent,
                TestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            _cancellationToken = cancellationToken;
            // Keeps a typed reference to the results object that the base class holds; the cast
            // throws if that object is of another type.
            _results = (TestResults)TestResults;
            _results.AppendMonitorResult(new MonitorTestResults());
        }

        #endregion

        #region Protected Method(s)

        protected void AddMetric()
        {
            // The metric starts at the current context timestamp and is appended to whichever step
            // CurrentStep returns at that moment.
            var metric = new WaterfallMetricItem { StartTimestamp = CurrentTimestamp };
            CurrentStep.AppendMetric(metric);
        }

        protected void AddStepMetric()
        {
            // The step is added before the metric, so the new metric lands in the new step.
            AddStep();
            AddMetric();
        }

        protected void AddStepMetric(Uri url)
        {
            // The URL is recorded before the step is created, so CurrentUrl reports it while the
            // step runs.
            CurrUrl = url;
            AddStepMetric();
        }

        protected void ClearStepLevelData()
        {
            HttpHeaderCollection.ClearStepLevelData();
            TestOptionCollection.ClearStepLevelData();
        }

        private void AddOrUpdateCookie(List<HttpHeader> requestHeaders, string cookieValue, Regex childRegex)
        {
            // The value must split into exactly a name and a value around '='. For example,
            // "sid=abc" passes, while "sid", "a=b=c" and "=abc" (whose empty part is dropped) are
            // logged and ignored.
            var primaryCookie = cookieValue.Split('=', StringSplitOptions.RemoveEmptyEntries);

            //[Actual]Cookie Name|Custom Value - actual split of the overridden value
            if (primaryCookie.Length != 2)
            {
                Log.Info($"{nameof(TestSessionBase)}.{nameof(AddOrUpdateCookie)} - Invalid Cookie value: {cookieValue}");
                return;
            }

            // An existing Cookie header found for this pattern is rewritten in place; otherwise a
            // new header is added.
            var existingCookieHeader = requestHeaders.GetHeader("Cookie", childRegex);

            if (existingCookieHeader == null)
            {
                requestHeaders.Add(new HttpHeader("Cookie", cookieValue, childRegex));
            }
            else
            {
                var existingCookies = existingCookieHeader.Value.Split(';', StringSplitOptions.RemoveEmptyEntries);
                var finalCookie = new StringBuilder();

                foreach (var existingCookie in existingCookies)
                {
                    //[Actual]Cookie Name|Custom Value - actual split of the overridden value
                    var split= existingCookie.Split('=', StringSplitOptions.None);

                    if (!split[0].Trim().Equals(primaryCookie[0].Trim()))//Remove the duplicates
                    {
                        finalCookie.Append(existingCookie);
                        finalCookie.Append(';');
                    }
                }

                // The new pair always goes last: it replaces any cookie with the same name, and
                // the other cookies keep their order.
                finalCookie.Append(cookieValue);

                //A new header value is being set which should overwrite the Request Header.
                existingCookieHeader.Value = finalCookie.ToString();
            }
        }

        /// <summary>
        /// Called from EndSession to drop the transaction-scoped headers and options and to release
        /// the step token source.
        /// </summary>
        private void ClearTransactionLevelData()
        {
            HttpHeaderCollection.ClearTransactionLevelData();
            TestOptionCollection.ClearTransactionLevelData();

            StepCancellationTokenSource?.Dispose();
        }

        protected void DisposeStepCancellationTokenSource()
        {
            // Setting the property to null after disposal lets the null-conditional checks skip
            // the disposed source and leaves room for a fresh one.
            StepCancellationTokenSource?.Dispose();
            StepCancellationTokenSource = null;
        }

        #endregion


        #region Data Member(s)

        private MonitorContext _context;
        private MonitorTestSessionPolicy _policy;
        private TestResults _results;
        private CancellationToken _cancellationToken;

        private HttpHeaderCollection _httpHeaderCollection;
        private TestOptionCollection _testOptionCollection;

        #endregion
    }
}

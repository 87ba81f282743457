/*
 * Runs a single SNO request for one step and records its outcome. Process appends a new waterfall
 * metric item stamped with the start time, runs an HTTP state machine built by the factory, and
 * maps each failure to an error code. Cancellation, certificate, URL and unexpected errors are
 * recorded and swallowed. DNS, fatal and test errors are recorded or logged and then thrown on.
 * Step-level policy data is cleared on every path.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    class SnoProcessor : ISnoProcessor
    {
        #region Public Constructor

        public SnoProcessor(IMonitorContext context, IHttpStateMachineFactory httpStateMachineFactory, Interfaces.IHttpClientFactory httpClientFactory, IHttpProxyProviderFactory httpProxyProviderFactory)
        {
            // Timing conversion is built from the same timing provider that stamps metric items.
            // The context's logger services are dereferenced without a null check, so they must be
            // present.
            this.TimingUtility = TimingConverterFactory.Create(context.TimingProvider);
            this.Context = context;
            this.Log = this.Context.LoggerServices.GetLogger(this.GetType());
            this.HttpStateMachineFactory = httpStateMachineFactory;
            this.HttpClientFactory = httpClientFactory;
            this.HttpProxyProviderFactory = httpProxyProviderFactory;
        }

        #endregion Public Constructor

        #region Private Properties

        private IMonitorContext Context { get; set; }
        private ILog Log { get; set; }
        private IHttpStateMachineFactory HttpStateMachineFactory { get; set; }
        private IHttpClientFactory HttpClientFactory { get; set; }
        private IHttpProxyProviderFactory HttpProxyProviderFactory { get; set; }
        private ITimingConverter TimingUtility { get; set; }

        #endregion Private Properties

        #region Public Methods

        public void Process(Uri url, StepResults stepResults, ISnoMonitorTestSessionPolicy policy, CancellationToken cancellationToken)
        {
            // The metric is appended before the try, so that any failure, even one before the
            // state machine starts, has an item to carry its error code.
            var snoMetricItem = GetNewMetricItem(url);
            stepResults.AppendMetric(snoMetricItem);
            try
            {
                // If the token is already cancelled here, the state machine is never built and the
                // call lands in the too-much-time-request branch.
                cancellationToken.ThrowIfCancellationRequested();
                using (var stateMachine = HttpStateMachineFactory.Create(Context, HttpClientFactory, HttpProxyProviderFactory))
                {
                    stateMachine.Run(url, policy, cancellationToken, stepResults);
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation, whether from the test or from the step timeout, is recorded on
                // both the step and its current metric and is not rethrown, so the step ends
                // normally with this code.
                AssignErrorCode("common.results.error.too-much-time-request", stepResults, policy.UniqueId, ex);
            }
            catch (DnsException ex)
            {
                // The DNS exception's message is used as the error code and also as the message of
                // the SDK test error that replaces it.
                AdjustWaterfallTiming(stepResults);
                AssignErrorCode(ex.Message, stepResults, policy.UniqueId, ex);
                throw new Sdk.Support.TestErrorException("Mivoria Single Object (SNO) Test Monitor", ex.Message, string.Empty);
            }
            catch (FatalPluginMonitorException ex)
            {
                Log.Fatal($"[{policy.UniqueId}]{nameof(SnoProcessor)}.{nameof(Process)}", ex);
                throw;
            }
            catch (TestErrorException ex)
            {
                AssignErrorCode(ex.ErrorCode, stepResults, policy.UniqueId, ex);
                throw;
            }
            catch (CertificateException ex)
            {
                // These three branches set the code only on the item appended above, not on the
                // step's ErrorCode. The exception is logged but not rethrown, and anything not
                // matched earlier becomes unknown-failure.
                snoMetricItem.ErrorCode = "common.results.error.other-certificate-failure";
                Log.Info($"[{policy.UniqueId}]{nameof(SnoProcessor)}.{nameof(Process)}", ex);
            }
            catch (UriFormatException ex)
            {
                snoMetricItem.ErrorCode = "common.results.error.other.invalid-url";
                Log.Info($"[{policy.UniqueId}]{nameof(SnoProcessor)}.{nameof(Process)}", ex);
            }
            catch (Exception ex)
            {
                snoMetricItem.ErrorCode = "common.results.error.unknown-failure";
                Log.Info($"[{policy.UniqueId}]{nameof(SnoProcessor)}.{nameof(Process)}", ex);
            }
            finally
            {
                policy.ClearStepLevelData();
            }
        }

        void AdjustWaterfallTiming(StepResults stepResults)
        {
            // Requires the step's current metric to be a WaterfallMetricItem; any other type
            // throws InvalidCastException. The blocked frame first spans from the item's start to
            // the DNS begin. The start then moves to the step's begin when this is the step's only
            // metric, and to the step's end otherwise. Both frames are then converted against that
            // new start, with DNS converted from the blocked frame's end so it follows the blocked
            // time.
            var waterfallMetricItem = (WaterfallMetricItem)stepResults.CurrentMetric;

            waterfallMetricItem.BlockedTiming = new TimeFrame(waterfallMetricItem.StartTimestamp, waterfallMetricItem.DnsTiming.Begin);
            waterfallMetricItem.StartTimestamp = stepResults.Metrics.Count == 1 ? stepResults.StepTiming.Begin : stepResults.StepTiming.End;
            waterfallMetricItem.BlockedTiming = TimingUtility.ToTimeFrame(waterfallMetricItem.StartTimestamp, waterfallMetricItem.BlockedTiming);
            waterfallMetricItem.DnsTiming = TimingUtility.ToTimeFrame(waterfallMetricItem.BlockedTiming.End, waterfallMetricItem.DnsTiming);
        }

        void AssignErrorCode(string errorCode, StepResults stepResults, string uniqueLogId, Exception ex)
        {
            // Unlike the certificate, URL and unknown branches, this sets the code on the step
            // itself and on whatever metric is current, which need not be the item Process
            // appended.
            stepResults.ErrorCode = errorCode;
            ((WaterfallMetricItem)stepResults.CurrentMetric).ErrorCode = errorCode;
            Log.Info($"[{uniqueLogId}]{nameof(SnoProcessor)}.{nameof(AssignErrorCode)}", ex);
        }

        WaterfallMetricItem GetNewMetricItem(Uri url)
        {
            var snoMetricItem = new WaterfallMetricItem()
            {
                Url = url
            };
            // The start timestamp is taken when the item is created, before the state machine
            // runs.
            snoMetricItem.StartTimestamp = Context.TimingProvider.GetTimestamp();
            return snoMetricItem;
        }

        #endregion Public Methods
    }
}

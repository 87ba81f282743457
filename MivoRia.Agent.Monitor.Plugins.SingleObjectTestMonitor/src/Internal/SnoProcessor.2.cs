/*
 * Fetches one URL for a step. It appends a new waterfall metric, stamped with the current time, to
 * the step, then runs a state machine that is created for this call and disposed afterwards.
 * Exceptions are turned into error codes. Cancellation, certificate, URL-format and unexpected
 * failures are recorded and swallowed. DNS, fatal and test errors are rethrown to the session.
 * Step-level policy data is cleared on every exit path.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;

internal class SnoProcessor : ISnoProcessor
{
    private IMonitorContext Context { get; set; }
    private ILog Log { get; set; }
    private IHttpStateMachineFactory HttpStateMachineFactory { get; set; }
    private IHttpClientFactory HttpClientFactory { get; set; }
    private IHttpProxyProviderFactory HttpProxyProviderFactory { get; set; }
    private ITimingConverter TimingUtility { get; set; }


    public SnoProcessor(IMonitorContext context, IHttpStateMachineFactory httpStateMachineFactory, IHttpClientFactory httpClientFactory, IHttpProxyProviderFactory httpProxyProviderFactory)
    {
        // The timing converter is built from the context's timing provider, the same clock that
        // stamps new metrics.
        TimingUtility = TimingConverterFactory.Create(context.TimingProvider);
        Context = context;
        Log = Context.LoggerServices.GetLogger(GetType());
        HttpStateMachineFactory = httpStateMachineFactory;
        HttpClientFactory = httpClientFactory;
        HttpProxyProviderFactory = httpProxyProviderFactory;
    }

    public void Process(Uri url, StepResults stepResults, ISnoMonitorTestSessionPolicy policy, CancellationToken cancellationToken)
    {
        var metricItem = GetNewMetricItem(url);
        // The metric joins the step before the run starts, so the error handlers below can reach
        // it through the step.
        stepResults.AppendMetric(metricItem);

        try
        {
            // An already-expired token stops here, before any state machine is created.
            cancellationToken.ThrowIfCancellationRequested();

            using (var httpStateMachine = HttpStateMachineFactory.Create(Context, HttpClientFactory, HttpProxyProviderFactory))
            {
                httpStateMachine.Run(url, policy, cancellationToken, stepResults);
            }
        }
        catch (OperationCanceledException ex)
        {
            // Both a step timeout and a session cancellation end up here; the code goes on the
            // step and the metric, and the test carries on.
            AssignErrorCode("common.results.error.too-much-time-request", stepResults, policy.UniqueId, ex);
            return;
        }
        catch (DnsException ex)
        {
            // The waterfall timing is rebased before the code is set, so a DNS failure still shows
            // blocked and DNS spans relative to the step.
            AdjustWaterfallTiming(stepResults);
            AssignErrorCode(ex.Message, stepResults, policy.UniqueId, ex);
            // The DNS message becomes the error text of the TestErrorException that reaches the
            // session.
            throw new TestErrorException("Mivoria Single Object (SNO) Test Monitor", ex.Message, string.Empty);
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
            // This and the two handlers below set the code only on the metric, so the step's
            // ErrorCode stays as it was.
            metricItem.ErrorCode = "common.results.error.other-certificate-failure";
            Log.Info($"[{policy.UniqueId}]{nameof(SnoProcessor)}.{nameof(Process)}", ex);
            return;
        }
        catch (UriFormatException ex)
        {
            metricItem.ErrorCode = "common.results.error.other.invalid-url";
            Log.Info($"[{policy.UniqueId}]{nameof(SnoProcessor)}.{nameof(Process)}", ex);
            return;
        }
        catch (Exception ex)
        {
            metricItem.ErrorCode = "common.results.error.unknown-failure";
            Log.Info($"[{policy.UniqueId}]{nameof(SnoProcessor)}.{nameof(Process)}", ex);
            return;
        }
        finally {
            // Runs after the swallowing returns and the rethrows alike, so no step-level data
            // carries into the next call.
            policy.ClearStepLevelData();
        }
    }

    /// <summary>
    /// The WaterfallMetricItem timing actually start before the metric is append into the step, to make sure it is relative to the previous step,
    /// so here it shift if needed and convert the items into step valid timings
    /// </summary>
    /// <param name="stepResults"></param>
    private void AdjustWaterfallTiming(StepResults stepResults) {
        // The first span runs from the raw metric start to the DNS begin, measured before the
        // start is moved.
        var metricItem = (WaterfallMetricItem)stepResults.CurrentMetric;
        metricItem.BlockedTiming = new TimeFrame(metricItem.StartTimestamp, metricItem.DnsTiming.Begin);
        // When this metric is the only one in the step it is anchored at the step begin; otherwise
        // it follows the StepTiming end.
        metricItem.StartTimestamp = stepResults.Metrics.Count == 1 ? stepResults.StepTiming.Begin : stepResults.StepTiming.End;
        // Blocked timing is converted with the new start as its anchor, and DNS timing with the
        // converted blocked end, so the two stay back to back.
        metricItem.BlockedTiming = TimingUtility.ToTimeFrame(metricItem.StartTimestamp,metricItem.BlockedTiming);
        metricItem.DnsTiming = TimingUtility.ToTimeFrame(metricItem.BlockedTiming.End,metricItem.DnsTiming);
    }


    private void AssignErrorCode(string errorCode, StepResults stepResults, string uniqueLogId, Exception ex)
    {
        // The code is written both to the step and to its current metric, which must be a
        // WaterfallMetricItem.
        stepResults.ErrorCode = errorCode;
        ((WaterfallMetricItem)stepResults.CurrentMetric).ErrorCode = errorCode;
        Log.Info($"[{uniqueLogId}]{nameof(SnoProcessor)}.{nameof(AssignErrorCode)}", ex);
    }

    /// <summary>
    /// The start timestamp is taken when the item is built, before the state machine runs, so it
    /// includes any setup time.
    /// </summary>
    private WaterfallMetricItem GetNewMetricItem(Uri url) =>
        new WaterfallMetricItem
        {
            Url = url,
            StartTimestamp = Context.TimingProvider.GetTimestamp()
        };
}

/*
 * Runs one single-object test session. Each Get call either merges a child request into the
 * current step or closes the previous step, opens a new one and arms a per-step timeout. It then
 * rewrites the URL scheme to plain HTTP or HTTPS and hands the URL, the current step and the
 * policy to the URL processor. The step token is linked to the session token, so either the step
 * deadline or the session cancellation stops the work, and DeleteSession can cancel an in-flight
 * step.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;

internal class SnoMonitorTestSession : TestSessionBase
{
    public SnoMonitorTestSession(SnoMonitorContext context, ISnoProcessor urlProcessor, ISslHandshakeDataUtility sslHandshakeDataUtility, ICertificateConverter certificateConverter, IScrubber scrubber, CancellationToken cancellationToken) : base(context, urlProcessor, sslHandshakeDataUtility, certificateConverter, scrubber, cancellationToken) {}

    public override void BeginSession()
    {
        base.BeginSession();
    }

    public override void DeleteSession()
    {
        // Cancels without disposing; the null-conditional makes this a no-op when no step has been
        // started yet.
        Log?.Info($"[{Policy?.UniqueId}] DeleteSession() called, CancellationToken triggered.");
        StepCancellationTokenSource?.Cancel();
    }

    public override MivoRia.Agent.Monitor.Domain.Entities.ITestResults EndSession()
    {
        return base.EndSession();
    }

    public override void Get(Uri url)
    {
        Log.Info($"[{Policy.UniqueId}]---------- SNO Monitor Started ----------(url={url})");

        if (Policy.IsChildRequest)
        {
            // A child request opens no new step and keeps the step token source made by the last
            // non-child call, so a non-child Get must come first.
            Policy.ConsolidateStepLevelData();
        }
        else
        {
            // Old step data and the old token source are released before the next step opens, so
            // the new step starts with an empty state.
            ClearPreviousStepData();
            EndPreviousStepAndAddNewStepIfNotFirstStep();

            // MaxStepTime is cast to int before the multiply, so it counts in whole seconds; a
            // value of 30 arms a 30000 ms timer.
            StepCancellationTokenSource = new CancellationTokenSource((int)Policy.MaxStepTime * 1_000);
            // The linked source fires when either the session token or the step timer fires, and
            // it is what the processor receives.
            StepCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, StepCancellationTokenSource.Token);
        }

        Uri normalizedUrl;

        try
        {
            normalizedUrl = UriSchemeRecover(url);
        }
        catch (InvalidOperationException)
        {
            // A failure to rebuild the URI is reported as an invalid "url" argument instead of
            // surfacing the original exception.
            throw new InvalidArgumentException(string.Empty, "url");
        }

        UrlProcessor.Process(normalizedUrl, CurrentStep, Policy, StepCancellationTokenSource.Token);
        Log.Info($"[{Policy.UniqueId}]---------- SNO Monitor Ended ----------");
    }

    private void ClearPreviousStepData()
    {
        Policy.ClearPreviousStepData();
        DisposeStepCancellationTokenSource();
    }

    private Uri UriSchemeRecover(Uri url)
    {
        var builder = new UriBuilder(url);

        if (builder.Scheme == "cp-sno-http") {
            builder.Scheme = Uri.UriSchemeHttp;
        } else if (builder.Scheme == "cp-sno-https") {
            builder.Scheme = Uri.UriSchemeHttps;
        } else if (builder.Scheme != Uri.UriSchemeHttp && builder.Scheme != Uri.UriSchemeHttps) {
            builder.Scheme = Uri.UriSchemeHttp;
        }

        return builder.Uri;
    }
}

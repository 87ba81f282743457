/*
 * Drives one SNO step per navigation. Get normalizes the requested address and hands it to the URL
 * processor together with the current step, the policy and a per-step cancellation token.
 * Top-level requests clear earlier step data, close the previous step and start a step timeout.
 * Child requests instead consolidate step-level data into the running step. DeleteSession only
 * cancels that step token, and session begin and end are left to the base class.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Proxy.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    class SnoMonitorTestSession : TestSessionBase
    {
        public SnoMonitorTestSession(SnoMonitorContext context,
                                     ISnoProcessor urlProcessor,
                                     ISslHandshakeDataUtility sslHandshakeDataUtility,
                                     ICertificateConverter certificateConverter,
                                     IScrubber scrubber,
                                     CancellationToken cancellationToken) : base(context, urlProcessor, sslHandshakeDataUtility, certificateConverter, scrubber, cancellationToken)
        { }

        public override void BeginSession()
        {
            base.BeginSession();
        }

        public override void DeleteSession()
        {
            // Null-conditional access means a delete before any step has started logs and cancels
            // nothing.
            Log?.Info($"[{Policy?.UniqueId}] DeleteSession() called, CancellationToken triggered.");
            StepCancellationTokenSource?.Cancel();
        }

        public override ITestResults EndSession()
        {
            return base.EndSession();
        }

        public override void Get(Uri url)
        {
            Log.Info($"[{Policy.UniqueId}]---------- SNO Monitor Started ----------(url={url})");
            // A child request keeps the current step and its existing token source, and no new
            // timeout is started.
            if (Policy.IsChildRequest)
            {
                Policy.ConsolidateStepLevelData();
            }
            else
            {
                ClearPreviousStepData();

                EndPreviousStepAndAddNewStepIfNotFirstStep();

                // The cast applies to MaxStepTime before the multiplication, and the result is a
                // delay in milliseconds; for example, a MaxStepTime of 30 cancels the source after
                // 30000 ms. The next line replaces the field with a source linked to both the
                // test's token and this timeout, so either one cancels the step.
                this.StepCancellationTokenSource = new CancellationTokenSource((int)Policy.MaxStepTime * 1000);
                this.StepCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, StepCancellationTokenSource.Token);
            }

            // An InvalidOperationException while rebuilding the address becomes the SDK's
            // invalid-argument error naming the url parameter.
            Uri uri;
            try
            {
                uri = UriSchemeRecover(url);
            }
            catch (InvalidOperationException)
            {
                throw new Sdk.Support.InvalidArgumentException(string.Empty, nameof(url));
            }

            UrlProcessor.Process(uri, CurrentStep, Policy, StepCancellationTokenSource.Token);
            Log.Info($"[{Policy.UniqueId}]---------- SNO Monitor Ended ----------");
        }

        private void ClearPreviousStepData()
        {
            Policy.ClearPreviousStepData();
            DisposeStepCancellationTokenSource();
        }

        private Uri UriSchemeRecover(Uri url)
        {
            UriBuilder ub = new(url);

            switch (ub.Scheme)
            {
                case "cp-sno-http":
                    ub.Scheme = "http";
                    break;
                case "cp-sno-https":
                    ub.Scheme = "https";
                    break;
                case "http":
                case "https":
                    break;
                default: // No scheme or unsupported scheme, we set default to "http"
                    ub.Scheme = "http";
                    break;
            }

            return ub.Uri;
        }
    }
}

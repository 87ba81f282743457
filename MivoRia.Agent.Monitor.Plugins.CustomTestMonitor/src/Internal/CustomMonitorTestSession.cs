/*
 * Test session that runs the configured script once per navigation and writes options into the
 * policy. Get creates a step-scoped cancellation source before processing. It disposes that source
 * in finally, so the source never outlives one call, even when the processor throws.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Common.Shared.SafeRegex;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal
{
    internal class CustomMonitorTestSession : TestSessionBase
    {
        public CustomMonitorTestSession(CustomMonitorContext context, ICustomProcessor urlProcessor, CancellationToken cancellationToken)
            : base(context, urlProcessor, cancellationToken)
        {
        }

        public override void Get(Uri url)
        {
            try
            {
                // Start and end markers carry the test id. The end marker is skipped when Process
                // throws.
                Log.Info($"[{Policy.TestId}]----- Custom Plugin Monitor Started -----");
                CurrUrl = url;
                // Must run before Process, because the step token passed to the processor comes
                // from this source.
                InitializeStepCancellationTokenSource();
                UrlProcessor.Process(url, CurrentStep, Policy, StepCancellationTokenSource.Token);
                Log.Info($"[{Policy.TestId}]----- Custom Plugin Monitor Ended -----");
            }
            finally
            {
                DisposeStepCancellationTokenSource();
            }
        }

        public override void SetOption(string optionName, string optionValue, Regex childRegex = null)
        {
            // Only the value of the auth-password option is masked; every other value is logged as
            // given.
            Log.Info($"{nameof(CustomMonitorTestSession)}.{nameof(SetOption)} - [{Policy.TestId}] SetOption called [{optionName} : {childRegex} = {(optionName.Equals("common.test.auth-password") ? "********" : optionValue)}]");

            Policy.SetOption(optionName, optionValue, null);
        }

        public override void SetOptionAll(string optionName, string optionValue, Regex childRegex = null)
        {
            // Behaves exactly like SetOption, including its log line.
            SetOption(optionName, optionValue, childRegex);
        }
    }
}

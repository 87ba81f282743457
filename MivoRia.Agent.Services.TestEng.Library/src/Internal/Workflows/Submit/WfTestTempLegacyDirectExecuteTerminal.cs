//
using System;
using System.Collections.Generic;
using Autofac;
//
using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
//
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit
{
    /// <summary>
    /// Terminal submit step that runs a single-object test directly through the monitors director.
    /// It stores the results on the envelope and announces them with a result-available message,
    /// and it never calls the next step.
    /// </summary>
    internal class WfTestTempLegacyDirectExecuteTerminal : AbstractWorkflowStep<ITestEnvelope>
    {
        protected IMessageDispatcher MessageDispatcher { get; }
        
        protected ITestMonitorsDirector MonitorsDirector { get; }
        
        /// <summary>
        /// Explicit cast of the injected director. It throws InvalidCastException if that director
        /// does not also implement the temporary interface, so the direct dispatch in Process
        /// depends on it.
        /// </summary>
        protected ITestMonitorsDirectorTemporary? TempMonitorsDirector => (ITestMonitorsDirectorTemporary?)MonitorsDirector;

        protected ILifetimeScope Scope { get; }

        public WfTestTempLegacyDirectExecuteTerminal(
            IWorkflowStep<ITestEnvelope> nextStep, 
            ILifetimeScope globalScope,
            ICancellationToken cancellationToken,
            IMessageDispatcher messageDispatcher, 
            ITestMonitorsDirector monitorsDirector)
            : base(nextStep, cancellationToken)
        {
            Scope = globalScope;
            MessageDispatcher = messageDispatcher;
            MonitorsDirector = monitorsDirector;
        }

        public override void Process(ITestEnvelope value)
        {
            CancellationToken.Token.ThrowIfCancellationRequested();

            // execute the test
            if (!(value.Test is ISingleObjectTest))
                throw new NotSupportedException("This workflow step only supports SNO tests.");

            // Capabilities are built fresh for each test from the envelope's settings and flags.
            SnoMonitorCapabilities caps = new(value);
            // Only the first URL of the test is dispatched.
            var url = value.Test.Test.Urls[0];
            // The results come back as the return value of this call rather than through a later
            // message.
            var results = TempMonitorsDirector.TemporaryDirectDispatchTest(url, caps);

            
            // The envelope is changed in place, so the message created next carries these results.
            var messageObj = (ITestEnvelopeMutable)value;
            messageObj.TestResults = results;

            // back out the test completed message
            var testCompleteMsg = CreateTestResultAvailableMessage(value);
            // Delivering this message is the step's only output; nothing is forwarded to NextStep.
            MessageDispatcher.DeliverMessage(testCompleteMsg);
        }

        protected ITestResultAvailableMessage CreateTestResultAvailableMessage(ITestEnvelope testEnvelope, string? statusMessage = null)
        {
            // Autofac matches each TypedParameter to a constructor parameter by type. The
            // registered message type therefore receives this service's own address, the envelope
            // and the status text, which is null unless a caller passes one.
            return Scope.Resolve<ITestResultAvailableMessage>(
                new TypedParameter(typeof(MicroserviceAddress), MicroserviceAddress.Self),
                new TypedParameter(typeof(ITestEnvelope), testEnvelope),
                new TypedParameter(typeof(string), statusMessage)
            );
        }

        /// <summary>
        /// Capability bag handed to the monitor. It starts from fixed defaults, and the constructor
        /// then layers per-test values on top.
        /// </summary>
        private class SnoMonitorCapabilities : ITestMonitorCapabilities
        {
            private const int MaxBytesPerRequest = 15000000; // 15 MB
            private static readonly Seconds MaxStepTime = new Seconds(30); // 30 seconds... 

            public IReadOnlyDictionary<string, object> Capabilities => _Caps;
            /// <summary>
            /// The dictionary is initialized per instance, so writes in the constructor never reach
            /// another test's capabilities. The defaults are 15000000 bytes per request and a
            /// 30-second step time.
            /// </summary>
            private Dictionary<string, object> _Caps { get; } = new Dictionary<string, object>()
            {
                { "common.test.max-bytes-request", MaxBytesPerRequest },
                { "common.test.max-step-time", MaxStepTime },
            };

            public SnoMonitorCapabilities(ITestEnvelope testEnvelope)
            {
                var testSettings = testEnvelope.Test.Test;
                _Caps["common.test.test-id"] = TestEnvelopeUtility.GetTestId(testEnvelope);
                _Caps["common.test.flag.debug-on-error"] = TestEnvelopeUtility.HasTestFlag(testEnvelope, AvailableTestFlag.DebugOnError);
                _Caps["common.test.flag.verify-on-error"] = TestEnvelopeUtility.HasTestFlag(testEnvelope, AvailableTestFlag.Verify);

                // Credentials and send data are added only when present, so the monitor sees a
                // missing key rather than a null value.
                if (testSettings.AuthenticationPassword != null)
                    _Caps["common.test.auth-password"] = new TestPassword(testSettings.AuthenticationPassword);
                if (testSettings.AuthenticationUserName != null)
                    _Caps["common.test.auth-username"] = new TestUserName(testSettings.AuthenticationUserName);
                
                if (testSettings.RequestSendData != null)
                    _Caps["common.test.send-data-bytes"] = testSettings.RequestSendData;
                
                // This entry is written unconditionally, unlike the optional entries above.
                _Caps["common.test.max-downloads-bytes"] = testSettings.MaxDownloadBytes;

                // A test-specific step limit replaces the 30-second default. For example, a
                // MaxStepRuntime of 60 seconds overwrites the entry set by the initializer.
                if (testSettings.MaxStepRuntime.HasValue)
                    _Caps["common.test.max-step-time"] = testSettings.MaxStepRuntime.Value;

                // The flag is inverted: revocation checking is on unless the test sets
                // IgnoreCertificateRevocation.
                _Caps["common.test.network-check-cert-revocation"] =
                    !TestEnvelopeUtility.HasTestFlag(testEnvelope,
                        AvailableTestFlag.IgnoreCertificateRevocation);

                _Caps["common.test.flag.ignore-ssl-errors"] =
                    TestEnvelopeUtility.HasTestFlag(testEnvelope,
                        AvailableTestFlag.IgnoreServerCertificate);

                _Caps["common.test.capture-headers"] = TestEnvelopeUtility.HasTestFlag(testEnvelope, AvailableTestFlag.CaptureHeaders);
                _Caps["common.test.capture-headers-on-error"] = TestEnvelopeUtility.HasTestFlag(testEnvelope, AvailableTestFlag.CaptureHeadersOnError);
                _Caps["common.test.capture-response-content"] = TestEnvelopeUtility.HasTestFlag(testEnvelope, AvailableTestFlag.CaptureResponseContent);
                _Caps["common.test.capture-response-content-on-error"] = TestEnvelopeUtility.HasTestFlag(testEnvelope, AvailableTestFlag.CaptureResponseContentOnError);
            }
        }
    }
}

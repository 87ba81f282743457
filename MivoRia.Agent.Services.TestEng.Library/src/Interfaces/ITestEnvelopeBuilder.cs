/*
 * Builds a test envelope step by step. Each With call returns the builder, so the calls can be
 * chained before Build returns the finished envelope. The two WithTestManagement overloads both
 * take the child monitor type flags and the monitor set. They differ only in whether the test kind
 * comes as a multi-test object or as an AvailableTestType value.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    internal interface ITestEnvelopeBuilder {

        ITestEnvelopeBuilder WithTestEnvelope(ITestEnvelope testEnvelope);

        ITestEnvelopeBuilder WithTestManagement(AvailableMonitorTypeFlags childMonitorTypeFlags, MonitorSetId monitorSetId, IMultiTestType multiTestType);

        ITestEnvelopeBuilder WithTestManagement(AvailableMonitorTypeFlags childMonitorTypeFlags, MonitorSetId monitorSetId, AvailableTestType availableTestType);

        /// <summary>
        /// Takes a list of URLs and a test id for the settings part of the envelope.
        /// </summary>
        ITestEnvelopeBuilder WithTestSettings(IList<Uri> urls, TestId testId);

        ITestEnvelopeBuilder WithWebHookSettings();

        /// <summary>
        /// Takes a runtime Type rather than an instance.
        /// </summary>
        ITestEnvelopeBuilder WithBaseTest(Type testType);

        ITestEnvelopeBuilder WithContext();

        ITestEnvelope Build();

        void Reset();
    }
}

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    /// <summary>
    /// Use ITestEnvelopeBuilder to build ITestEnvelope and its composition.
    /// </summary>
    internal interface ITestEnvelopeBuilder
    {
        /// <summary>
        /// Defines the Test envelope and its prepopulated information and clears the decorator made of BaseTest and MultiTestType.
        /// Given TestEnvelope will be populated with corresponding information and the got into decorator is cleared.
        /// </summary>
        /// <param name="testEnvelope"></param>
        /// <returns></returns>
        ITestEnvelopeBuilder WithTestEnvelope(ITestEnvelope testEnvelope);

        /// <summary>
        /// To populate the TestManagement information for SubTests only, Not Applicable for TestSettings
        /// </summary>
        /// <param name="childMonitorTypeFlags"></param>
        /// <param name="monitorSetId"></param>
        /// <param name="multiTestType"></param>
        /// <returns></returns>
        ITestEnvelopeBuilder WithTestManagement(AvailableMonitorTypeFlags childMonitorTypeFlags, MonitorSetId monitorSetId, IMultiTestType multiTestType);

        /// <summary>
        /// To populate the TestManagement information for tests.
        /// </summary>
        /// <param name="childMonitorTypeFlags"></param>
        /// <param name="monitorSetId"></param>
        /// <param name="availableTestType"></param>
        /// <returns></returns>
        ITestEnvelopeBuilder WithTestManagement(AvailableMonitorTypeFlags childMonitorTypeFlags, MonitorSetId monitorSetId, AvailableTestType availableTestType);

        /// <summary>
        /// To populate the TestSettings.
        /// </summary>
        /// <param name="urls"></param>
        /// <param name="testId"></param>
        /// <returns></returns>
        ITestEnvelopeBuilder WithTestSettings(IList<Uri> urls, TestId testId);

        /// <summary>
        /// To populate the WebHook Settings.
        /// </summary>
        /// <returns></returns>
        ITestEnvelopeBuilder WithWebHookSettings();


        /// <summary>
         /// Populates the BaseTest using the passed type. 
         /// </summary>
         /// <param name="testType"></param>
         /// <returns></returns>
        ITestEnvelopeBuilder WithBaseTest(Type testType);

        /// <summary>
        /// Using the current decorator which contains BaseTest and MultiTestType, Populates the TestEnvelope.
        /// </summary>
        /// <returns></returns>
        ITestEnvelopeBuilder WithContext();

        /// <summary>
        /// Gives TestEnvelope.
        /// </summary>
        /// <returns></returns>
        ITestEnvelope Build();

        /// <summary>
        /// To reset the TestEnvelope
        /// </summary>
        void Reset();
    }
}

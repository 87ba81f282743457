#region

using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

#endregion


namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    /// <inheritdoc cref="ITestEnvelopeBuilder" />
    /// <summary>
    ///   Abstracted creation of <see cref="ITestEnvelope" /> i.e. (test-object message part of <see
    ///   cref="T:Microsoft.ServiceFabric.Services.Remoting.Interfaces.IService" />) from components ( <see cref="IBaseTest" />, <see cref="T:MivoRia.Agent.Services.Messages.Interfaces.ITestEnvelope" />, <see cref="ITestManagement" />, <see cref="ITestSettings" />and <see cref="IWebHookPublishSettings" />) available in a controlled environment.
    /// </summary>
    internal class TestEnvelopeBuilder : ITestEnvelopeBuilder
    {
        /// <summary>
        /// These fields hold the state between the chained With calls. Reset must clear each one
        /// before the builder is reused.
        /// </summary>
        private IBaseTest  _baseTest { get; set; }
        private ITestEnvelope  _testEnvelope { get; set; }
        private ITestEnvelope  _primaryTestEnvelope { get; set; }
        private ITestManagement  _testManagement { get; set; }
        private ITestSettings _testSettings { get; set; }
        private IWebHookPublishSettings _webhookSettings { get; set; }

        protected IDtoEntityFactory DtoEntityFactory { get; }

        protected ITestEnvelopeFactory TestEnvelopeFactory { get; }

        protected ITestObjectMapper TestObjectMapper { get; }
        public TestEnvelopeBuilder(IDtoEntityFactory    dtoEntityFactory,
                                   ITestEnvelopeFactory testEnvelopeFactory,
                                   ITestObjectMapper testObjectMapper)
        {
          // No null checks are done here, unlike the processors.
          DtoEntityFactory   = dtoEntityFactory;
          TestEnvelopeFactory = testEnvelopeFactory;
          TestObjectMapper = testObjectMapper;
        }

        /// <inheritdoc />
        /// <summary>
        ///   Uses attributes from the primary test-object message envelope to build a contemporary test-object message envelope.
        /// </summary>
        /// <param name="primaryTestEnvelope">A primary test-object message envelope</param>
        /// <returns>A contemporary test-message builder</returns>
        public ITestEnvelopeBuilder WithTestEnvelope(ITestEnvelope primaryTestEnvelope)
        {
            // Must be called first, because every later With step reads this envelope.
            _primaryTestEnvelope = primaryTestEnvelope;
            return this;
        }

        /// <inheritdoc />
        /// <summary>
        ///   Creates test management entity from monitor-specific test-management entity of primary-test-message envelope and "node-to-node" test-message envelope based on attributes passed.
        /// </summary>
        /// <param name="monitorTypeFlag">A bit flag designating a monitor type such as CP-TraceRoute-UDP.DLL</param>
        /// <param name="monitorSetId">Indicates monitors servicing a test-object message</param>
        /// <param name="multiTest">Represents a variety of node-to-node tests</param>
        /// <returns>A contemporary test-message builder</returns>
        public ITestEnvelopeBuilder WithTestManagement(AvailableMonitorTypeFlags monitorTypeFlag, MonitorSetId monitorSetId, IMultiTestType multiTest)
        {
            // The mapper's result is modified after mapping, so the values set here override
            // whatever the mapper copied.
            _testManagement = DtoEntityFactory.Create<ITestManagement>();
            var testManagement = TestObjectMapper.MapTestManagement(_testManagement, _primaryTestEnvelope, multiTest);
            testManagement.MonitorTypeBitFlags = monitorTypeFlag;
            testManagement.GroupNumber = (int)monitorSetId;
            return this;
        }

        /// <inheritdoc/>
        /// <summary>
        /// Creates test management entity from monitor-specific test-management entity of primary-test-message envelope and a test of specific test-type as designated by the test-type
        /// </summary>
        /// <param name="monitorTypeFlag">A bit flag designating a monitor type such as CP-TraceRoute-UDP.DLL</param>
        /// <param name="monitorSetId">Indicates monitors servicing a test-object message</param>
        /// <param name="availableTestType">Type of the test as defined in block of hard-coded constants starting from 33 mapping to test name.</param>
        /// <returns>A contemporary test-message builder</returns>
        public ITestEnvelopeBuilder WithTestManagement(AvailableMonitorTypeFlags monitorTypeFlag, MonitorSetId monitorSetId, AvailableTestType availableTestType)
        {
            // Same mapping as the multi-test overload, but the test type comes from the caller
            // rather than the node.
            _testManagement = DtoEntityFactory.Create<ITestManagement>();
            var testManagement = TestObjectMapper.MapTestManagement(_testManagement, _primaryTestEnvelope);
            testManagement.TestTypeId = availableTestType;
            testManagement.MonitorTypeBitFlags = monitorTypeFlag;
            testManagement.GroupNumber = (int)monitorSetId;
            return this;
        }
        /// <inheritdoc />
        /// <summary>
        ///   Creates a test-setting entity based on attributes passed.
        /// </summary>
        /// <param name="urls">An URL</param>
        /// <param name="testId">An unique test identifier</param>
        /// <returns>A contemporary test-message builder</returns>
        public ITestEnvelopeBuilder WithTestSettings(IList<Uri> urls, TestId testId)
        {
            // The mapper's settings come first, then TestId is always taken from the argument.
            _testSettings = DtoEntityFactory.Create<ITestSettings>();
            var testSetting = TestObjectMapper.MapTestSettings(_testSettings, _primaryTestEnvelope, urls);
            testSetting.TestId = testId;
            return this;
        }

        /// <inheritdoc />
        /// <summary>
        ///   Creates a web-hook setting entity from monitor-specific web-hook entity of primary-test-message envelope and "node-to-node" test-message envelope based on attributes passed.
        /// </summary>
        /// <returns>A contemporary test-message builder</returns>
        public ITestEnvelopeBuilder WithWebHookSettings()
        {
            // The mapper's return value is not used. Only the entity stored in the field is
            // attached later.
            _webhookSettings = DtoEntityFactory.Create<IWebHookPublishSettings>();
            var webHookSetting = TestObjectMapper.MapWebHookPublishSettings(_webhookSettings, _primaryTestEnvelope);
            return this;
        }

        /// <inheritdoc />
        /// <summary>
        ///   Based on the passed type, instantiates the base-test message object for the test-message envelope.
        /// </summary>
        /// <returns>A contemporary test-message builder</returns>
        public ITestEnvelopeBuilder WithBaseTest(Type testType)
        {
            // The `as` cast yields null when the type is not an IBaseTest. Must come after the
            // test management, settings and webhook steps, because it attaches the entities those
            // steps stored.
            _baseTest = DtoEntityFactory.Create(testType) as IBaseTest;
            var baseTest = (IBaseTestMutable) TestObjectMapper.MapMonitorSpecificSettings(_baseTest, _primaryTestEnvelope);
            baseTest.Test = _testSettings;
            baseTest.TestManagement = _testManagement;
            baseTest.WebHookPublishSettings = _webhookSettings;
            return this;
        }

        /// <inheritdoc />
        /// <summary>
        ///   Creates a test-message envelope based on the specified test settings and context attributes.
        /// </summary>
        /// <returns>A contemporary test-message builder</returns>
        public ITestEnvelopeBuilder WithContext()
        {
            // Must come after WithBaseTest, because it wraps the current _baseTest. Context
            // settings are read from the primary envelope.
            _testEnvelope = TestEnvelopeFactory.Create(_baseTest, TestEnvelopeUtility.GetContextSettings(_primaryTestEnvelope));
            return this;
        }

        /// <inheritdoc />
        /// <summary>
        ///   Builds the final output object i.e. test-message.
        /// </summary>
        /// <returns>A contemporary test-message object</returns>
        public ITestEnvelope Build()
        {
            // Returns null when WithContext has not run since the last Reset.
            return _testEnvelope;
        }

        /// <inheritdoc />
        /// <summary>
        ///   Resets backing attributes allowing for its reuse to create multiple builder objects.
        /// </summary>
        public void Reset()
        {
            // Also clears the primary envelope, so WithTestEnvelope has to be called again after
            // every reset.
            _baseTest        = null;
            _testEnvelope    = null;
            _testManagement  = null;
            _testSettings    = null;
            _webhookSettings = null;
            _primaryTestEnvelope = null;
        }
    }
}

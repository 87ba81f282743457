/*
 * Builds a flat snapshot of a legacy test from a test envelope. The constructor treats the
 * envelope's test as an ILegacyMonoTest and copies its expected runtime, group number, test id and
 * raw payload. It reads the workflow id from the envelope's context settings and stamps the
 * current UTC time. All work happens in the constructor, so a new instance already holds every
 * value, and the properties stay settable afterwards.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Legacy
{
    using System;
    using MivoRia.Agent.Domain.Entities.Test.Interfaces;
    using MivoRia.Agent.Services.Messages.Interfaces;


    internal class LegacyTestPayload
    {
        /// <summary>
        /// Key used to find the workflow id in the envelope's ContextSettings.
        /// </summary>
        private const string ContextKeySubmitWorkFlowId = "TestEng:SubmitWorkFlowId";
        /// <summary>
        /// The standard "o" round-trip specifier gives ISO 8601 text with fractional seconds, so
        /// the text can be parsed back without loss.
        /// </summary>
        private const string RoundTripTimeFormat = "o";

        public string ExpectedRuntime { get; set; }

        public string MessageTimeStamp { get; set; }

        public int MonitorSetId { get; set; }

        public byte[] Payload { get; set; }

        public string TestId { get; set; }

        public string WorkFlowId { get; set; }


        public LegacyTestPayload(ITestEnvelope testEnvelope)
        {
            var legacyMonoTest =
                testEnvelope.Test as ILegacyMonoTest;

            ExpectedRuntime = legacyMonoTest.TestManagement.ExpectedRuntime.ToString(
                RoundTripTimeFormat);
            // The envelope's GroupNumber is stored under the name MonitorSetId.
            MonitorSetId = legacyMonoTest.TestManagement.GroupNumber;

            TestId = legacyMonoTest.Test.TestId.ToString();

            // A null payload stops construction with ArgumentNullException, so an instance never
            // exists without payload bytes.
            Payload = legacyMonoTest.Payload ??
                      throw new
                          ArgumentNullException(
                              $"Test payload cannot be null");

            // A null value under the workflow key also throws, and this check runs only after the
            // payload check has passed.
            WorkFlowId = testEnvelope.ContextSettings[
                             ContextKeySubmitWorkFlowId] ??
                         throw new
                             ArgumentNullException(
                                 $"WorkFlow ID cannot be null");

            // Stamped last from UtcNow, so the text ends in the Z suffix and marks the end of
            // construction.
            MessageTimeStamp =
                DateTime.UtcNow.ToString(
                    RoundTripTimeFormat);
        }
    }
}

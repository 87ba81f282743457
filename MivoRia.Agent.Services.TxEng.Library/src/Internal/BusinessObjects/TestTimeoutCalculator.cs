/*
 * Works out timeout budgets, in milliseconds, for a test envelope. A heartbeat test that sets
 * MaxStepRuntime uses that runtime, converted from seconds, as its test, step and pre-processing
 * limit. Every other case reads its limits from the injected ITestSettingsPolicy. The
 * pre-processing limit takes the larger of the running-calculation step value and the policy's
 * pre-processing time. The running-calculation step value supports only transactional and
 * single-URL tests and throws for any other type, so a non-heartbeat test of another type also
 * throws from GetMaxPreProcessingTime.
 */
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Interfaces;
using System;
using System.ComponentModel;
using System.Linq;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.BusinessObjects
{
    public class TestTimeoutCalculator : ITestTimeoutCalculator
    {
        /// <summary>
        /// Only the presence of this key in ContextSettings marks a heartbeat test; its value is
        /// never read.
        /// </summary>
        private const string HeartbeatTestIdentifierKey = "IsHeartbeatTest";

        protected ITestSettingsPolicy _TestSettingsPolicy { get; set; }

        #region Private Methods

        private bool IsTransactionTest(ITestManagement testManagement)
        {
            return testManagement.TestTypeId == AvailableTestType.Transactional;
        }

        private bool IsSingleUrlTest(ITestManagement testManagement)
        {
            return testManagement.TestTypeId == AvailableTestType.SingleUrl;
        }

        #endregion


        /// <summary>
        /// Creates a new instance of this object for use.
        /// </summary>
        /// <param name="testSettingsPolicy"></param>
        public TestTimeoutCalculator(ITestSettingsPolicy testSettingsPolicy)
        {
            _TestSettingsPolicy = testSettingsPolicy;
        }

        /// <summary>
        /// Gets the maximum test time for a test.
        /// </summary>
        public Milliseconds GetMaxTestTime(ITestEnvelope testEnvelope)
        {
            var testSettings = testEnvelope.Test.Test;

            // Both conditions must hold; a heartbeat test without MaxStepRuntime falls back to the
            // policy's MaxTestTime.
            if (IsHeartbeatApiTest(testEnvelope) && testSettings.MaxStepRuntime != null)
            {
                return GetMaxStepRuntimeMSec(testSettings);
            }
            else
            {
                return _TestSettingsPolicy.MaxTestTime;
            }
        }
        /// <summary>
        /// Gets the pre-processing time check scheduled
        /// </summary>
        public Milliseconds GetMaxPreProcessingTime(ITestEnvelope testEnvelope)
        {
            var testSettings = testEnvelope.Test.Test;

            if (IsHeartbeatApiTest(testEnvelope) && testSettings.MaxStepRuntime != null)
            {
                return GetMaxStepRuntimeMSec(testSettings);
            }
            else
            {
                // For example, a running step value of 30000 and a policy pre-processing time of
                // 60000 give 60000, so the policy value acts as a floor.
                return new Milliseconds(Math.Max(
                    (int)GetRunningCalculationStepTimeValue(testEnvelope),
                    (int)_TestSettingsPolicy.MaxPreProcessingTime));
            }
        }

        /// <summary>
        /// Gets the max time for a step in a test before a time out. 
        /// </summary>
        public Milliseconds GetMaxStepTime(ITestEnvelope testEnvelope)
        {
            var testSettings = testEnvelope.Test.Test;

            if (IsHeartbeatApiTest(testEnvelope) && testSettings.MaxStepRuntime != null)
            {
                return GetMaxStepRuntimeMSec(testSettings);
            }
            else
            {
                // Without a heartbeat runtime, the step limit is the whole-test maximum rather
                // than a separate per-step policy value.
                return _TestSettingsPolicy.MaxTestTime;
            }
        }

        /// <summary>
        /// Gets the running calculation step time value.
        /// </summary>
        /// <param name="testEnvelope">The test envelope.</param>
        public Milliseconds GetRunningCalculationStepTimeValue(ITestEnvelope testEnvelope)
        {
            var testSettings = testEnvelope.Test.Test;
            var testManagement = testEnvelope.Test.TestManagement;

            // The type comes from TestManagement, so the heartbeat flag plays no part here, and
            // MaxStepRuntime applies to any supported test that sets it.
            if (IsTransactionTest(testManagement) || IsSingleUrlTest(testManagement))
            {
                if (testSettings.MaxStepRuntime != null)
                {
                    return GetMaxStepRuntimeMSec(testSettings);
                }
                else
                {
                    return _TestSettingsPolicy.RunningCalculationStepTimeValue;
                }
            }
            else
            {
                throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE! Specified test type is not supported yet!");
            }
        }

        private Milliseconds GetMaxStepRuntimeMSec(ITestSettings testSettings)
        {
            // Conversion uses the TypeDescriptor converter for Seconds; callers check
            // MaxStepRuntime for null first because .Value is read directly.
            var converter = TypeDescriptor.GetConverter(typeof(Seconds));
            return (Milliseconds)converter.ConvertTo(testSettings.MaxStepRuntime.Value, typeof(Milliseconds));
        }

        private bool IsHeartbeatApiTest(ITestEnvelope testEnvelope) => testEnvelope.ContextSettings.ContainsKey(HeartbeatTestIdentifierKey);
    }
}

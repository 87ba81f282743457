using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Heartbeat tests with MaxStepRuntime use that limit for test, step and pre-processing. The
    /// running step value throws for unsupported test types, and so does pre-processing unless the
    /// heartbeat limit applies.
    /// </summary>
    internal interface ITestTimeoutCalculator
    {
        /// <summary>
        /// Gets the maximum test time for a test.
        /// </summary>
        Milliseconds GetMaxTestTime(ITestEnvelope testEnvelope);


        /// <summary>
        /// Gets the max time for a step in a test before a time out. 
        /// </summary>
        Milliseconds GetMaxStepTime(ITestEnvelope testEnvelope);

        /// <summary>
        /// Gets the running calculation step time value.
        /// </summary>
        /// <param name="testEnvelope">The test envelope.</param>
        Milliseconds GetRunningCalculationStepTimeValue(ITestEnvelope testEnvelope);

        /// <summary>
        /// Gets the pre-processing time check scheduled
        /// </summary>
        Milliseconds GetMaxPreProcessingTime(ITestEnvelope testEnvelope);
    }
}

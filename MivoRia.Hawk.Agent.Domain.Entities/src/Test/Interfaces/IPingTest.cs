/*
 * Defines a ping test as a base test with an attempt count and a buffer size, read-only and mapped
 * onto ISyntheticNodeTest, plus a mutable twin.
 */
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    /// <summary>
    /// ITestSettings maps the same PingAttempts and PingBufferSize sources as a short and a
    /// nullable Bytes, so the two views differ in type.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest))]
    public interface IPingTest : IBaseTest
    {
        /// <summary>
        /// ISyntheticNodeTest.PingAttempts
        /// </summary>
        
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PingAttempts")]
        int AttemptCount { get; }

        /// <summary>
        /// ISyntheticNodeTest.PingBufferSize
        /// </summary>

        [CpUnit]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PingBufferSize")]
        Bytes BufferSize { get; }
    }
    
    public interface IPingTestMutable : IBaseTestMutable
    {
        int AttemptCount { get; set; }
        [CpUnit]
        Bytes BufferSize { get; set; }
    }
}

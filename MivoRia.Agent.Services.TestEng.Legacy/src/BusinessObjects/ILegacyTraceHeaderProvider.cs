using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.BusinessObjects
{
    /// <summary>
    /// Adds trace headers to a synthetic node test before it runs; the test's request headers are
    /// changed in place.
    /// </summary>
    public interface ILegacyTraceHeaderProvider
    {
        /// <summary>
        /// Generates trace headers and injects them into the test.
        /// when enabled, generated trace headers are injected into the <see cref="SyntheticNodeTest.RequestHeaders"/> property.
        /// </summary>
        /// <param name="test">The test to inject the trace headers into.</param>
        void GenerateAndInjectTraceHeaders(SyntheticNodeTest test);
    }
}

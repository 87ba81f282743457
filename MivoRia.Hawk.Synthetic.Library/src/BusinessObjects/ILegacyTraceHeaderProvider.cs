/*
 * Contract that generates trace headers and injects them into a synthetic node test, and that
 * reads a trace id back from a test's headers.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    public interface ILegacyTraceHeaderProvider
    {
        void GenerateAndInjectTraceHeaders(SyntheticNodeTest test);

        string ExtractTraceIdFromHeader(SyntheticNodeTest test);
    }
}

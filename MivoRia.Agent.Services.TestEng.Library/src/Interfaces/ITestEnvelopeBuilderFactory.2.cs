/*
 * Factory contract that hands out an ITestEnvelopeBuilder through a parameterless Create.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    internal interface ITestEnvelopeBuilderFactory
    {
        ITestEnvelopeBuilder Create();
    }
}

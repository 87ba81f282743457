/*
 * Hands out ITestEnvelopeBuilder instances through one parameterless Create method.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    internal interface ITestEnvelopeBuilderFactory {

        ITestEnvelopeBuilder Create();
    }
}

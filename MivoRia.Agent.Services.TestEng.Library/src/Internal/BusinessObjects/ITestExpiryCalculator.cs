/*
 * Returns true when the given test envelope has expired.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    internal interface ITestExpiryCalculator {
        bool IsTestExpired(ITestEnvelope testEnvelope);
    }
}

using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Interface that defines an algorithm for calculating test expiration.
    /// </summary>
    internal interface ITestExpiryCalculator
    {
        /// <summary>
        /// Checks if a test envelope is expired based on currently set policies
        /// </summary>
        /// <param name="testEnvelope"></param>
        /// <returns></returns>
        bool IsTestExpired(ITestEnvelope testEnvelope);
    }
}

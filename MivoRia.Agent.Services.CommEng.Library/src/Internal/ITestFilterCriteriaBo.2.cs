using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Interface to the business object that receives a sync or async synthetic node test along with a filtering policy and then applies the policy to the test. This serves as a test-filtering mechanism.
    /// </summary>
    internal interface ITestFilterCriteriaBo
    {
        /// <summary>
        /// Determines if the supplied test is to be filtered and removed from a possible list of associated tests.
        /// </summary>
        /// <param name="test"> The test to evaluate for filtering. Must not be <c> null </c>. </param>
        /// <returns><c> true </c> if the test is indeed filtered (and should be removed), <c> false </c> otherwise.</returns>
        bool IsFiltered(ISyntheticNodeTest test);
    }
}

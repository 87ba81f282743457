/*
 * Decides whether a test runs in single-URL mode from the scheme of its first URL, its transaction
 * script and its test type.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System.Linq;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    internal class TestExecutionModeSelector : ITestExecutionModeSelector
    {
        public bool IsSingleUrlTxTest(IBaseTest test)
        {
            // First() throws InvalidOperationException when the test has no URLs.
            var testScheme = test.Test.Urls.First().Scheme;
            var isUnscriptedTest = test.Test.TransactionScript == null && test.TestManagement.TestTypeId == default(AvailableTestType);
            // The scheme comparison is exact and case-sensitive. For example, "cp-mobile-https"
            // returns true, while "https" on a test that has a transaction script returns false.
            return isUnscriptedTest || testScheme == "cp-playwright-http" ||
                    testScheme == "cp-playwright-https" ||
                    testScheme == "cp-puppeteer-http" ||
                    testScheme == "cp-puppeteer-https" ||
                    testScheme == "cp-mobile-http" ||
                    testScheme == "cp-mobile-https";
        }
    }
}

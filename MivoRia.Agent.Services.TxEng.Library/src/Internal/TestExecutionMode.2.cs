/*
 * Execution modes passed to both the test context factory and the web driver remote factory.
 */
namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
	internal enum TestExecutionMode
	{
		NonBrowserSingleUrl,
		Transactional,
	}
}

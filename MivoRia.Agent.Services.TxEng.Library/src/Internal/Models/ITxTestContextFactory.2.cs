using MivoRia.Agent.Services.TxEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Models;

/// <summary>
/// Factory that creates a test context instance.
/// </summary>
internal interface ITxTestContextFactory
{
	/// <summary>
	/// Creates an instance of a <see cref="ITxTestContext"/>.
	/// </summary>
	/// <param name="testExecutionMode">The test execution mode</param>
	/// <returns>The created test context</returns>
	ITxTestContext Create(TestExecutionMode testExecutionMode);
}

using MivoRia.Agent.Services.TxEng.Library.Internal.Models;

namespace MivoRia.Agent.Services.TxEng.Library.Interfaces
{
	/// <summary>
	/// Scoped version of a context factory.
	/// </summary>
	internal interface IScopedTxTestContextFactory : ITxTestContextFactory
	{
		/// <summary>
		/// Called from context of <see cref="ITxTestContext"/>.
		/// Informs the factory that the context is no longer needed
		/// and the factory scope has to be disposed of and all dependencies returned to their respective lifetime scopes.
		/// </summary>
		/// <param name="context">The test context</param>
		void Cleanup(ITxTestContext context);
	}
}

/*
 * Resolves a results processor from the Autofac lifetime scope. The envelope is only checked for
 * null, and every call resolves the same named registration, "LegacyWorkflow".
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

using System;
using Autofac;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

internal class ResultsProcessorFactory
	: IResultsProcessorFactory
{
	public ResultsProcessorFactory(ILifetimeScope scope)
	{
		ArgumentNullException.ThrowIfNull(scope, nameof(scope));

		this.Scope = scope;
	}

	private ILifetimeScope Scope { get; }

	public IResultsProcessor Create(
		ITestEnvelope testEnvelope)
	{
		ArgumentNullException.ThrowIfNull(testEnvelope, nameof(testEnvelope));

		// Resolution happens on each call, so whether instances are shared depends on how
		// "LegacyWorkflow" is registered in the scope.
		var testResultsProcessor = this
			.Scope
			.ResolveNamed<IResultsProcessor>("LegacyWorkflow");
		return testResultsProcessor;
	}
}

/*
 * Resolves test envelopes, processing queues, script-execution messages and workflow chains from
 * the container's global lifetime scope, passing each call's arguments as Autofac parameters. The
 * scope is read from the scope provider on every use rather than cached. The envelope paths copy
 * the caller's context into a new dictionary for each envelope. Envelopes built in one call
 * therefore never share a context instance, and later changes to the caller's dictionary do not
 * reach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Registration;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Queues;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal
{
	internal class TestEngFactory : ITestEnvelopeFactory, ITestEnvelopeProcessingQueueFactory, ITransactionExecuteScriptMessageFactory, IWorkflowChainFactory
	{

		#region Private Members

		private IContainerScopeProvider _Container { get; set; }
		private ILifetimeScope _Scope
		{
			get { return _Container.GlobalScope; }
		}
		private IMicroserviceDirectory _MicroserviceDirectory
		{
			// ResolveOptional yields null when no directory is registered, so the parameter built
			// below can hand null to the script message's constructor.
			get { return _Scope.ResolveOptional<IMicroserviceDirectory>(); }
		}

		private TypedParameter _MicroserviceDirectoryParameter
		{
			get { return new TypedParameter(typeof(IMicroserviceDirectory), _MicroserviceDirectory); }
		}

		#endregion

		#region ITestEnvelopeFactory

		IList<ITestEnvelope> ITestEnvelopeFactory.Create(IList<IBaseTest> listTests, IReadOnlyDictionary<string, string> context)
		{
			IList<ITestEnvelope> listTestMessages = new List<ITestEnvelope>();

			// Each test gets its own copy of the context; an empty list gives an empty result
			// list.
			foreach (IBaseTest baseTest in listTests)
			{
				var contextEntries = context.ToDictionary(entry => entry.Key, entry => entry.Value);

				var testMessage = _Scope.Resolve<ITestEnvelope>(
					new TypedParameter(typeof(IBaseTest), baseTest),
					new TypedParameter(typeof(IReadOnlyDictionary<string, string>), contextEntries)
				);

				listTestMessages.Add(testMessage);
			}

			return listTestMessages;
		}

		IList<ITestEnvelope> ITestEnvelopeFactory.Create(IList<Tuple<IBaseTest, Exception>> listTestsWithEx, IReadOnlyDictionary<string, string> context)
		{
			IList<ITestEnvelope> listTestMessages = new List<ITestEnvelope>();

			foreach (var (baseTest, ex) in listTestsWithEx)
			{
				var contextEntries = context.ToDictionary(entry => entry.Key, entry => entry.Value);

				if (ex != null)
				{
					// Dictionary.Add throws ArgumentException if the caller's context already
					// holds this key. Only the exception's type name is recorded, not its message.
					contextEntries.Add("common.results.error.invalid-url", ex.GetType().Name);
				}

				// The context is copied twice on this path: once above so the error key can be
				// added, and again inside CreateTestEnvelope.
				var testMessage = CreateTestEnvelope(baseTest, contextEntries);

				listTestMessages.Add(testMessage);
			}

			return listTestMessages;
		}

		public ITestEnvelope Create(IBaseTest baseTest, IReadOnlyDictionary<string, string> context)
		{
			return CreateTestEnvelope(baseTest, context);
		}

		#endregion

		#region ITestEnvelopeProcessingQueueFactory
		ITestEnvelopeProcessingQueue ITestEnvelopeProcessingQueueFactory.Create(TestProcessingQueueType type, MonitorSetId monitorSet, int maxDrains)
		{
			// The queue is looked up by the enum member's name, so each TestProcessingQueueType
			// value needs a named registration with exactly that text. The maxDrains value is
			// matched to a constructor parameter by name, so renaming that parameter breaks
			// resolution.
			string name = type.ToString();

			return _Scope.ResolveNamed<ITestEnvelopeProcessingQueue>(name,
				new TypedParameter(typeof(MonitorSetId), monitorSet),
				new NamedParameter("maxDrains", maxDrains)
			);
		}
		#endregion

		#region ITransactionExecuteScriptMessageFactory
		ITransactionExecuteScriptMessage ITransactionExecuteScriptMessageFactory.Create(ITestEnvelope testEnvelope)
		{
			return _Scope.Resolve<ITransactionExecuteScriptMessage>(
				_MicroserviceDirectoryParameter,
				new TypedParameter(typeof(ITestEnvelope), testEnvelope)
				);
		}

		#endregion

		#region IWorkflowChainFactory

		IWorkflowStep<ITestEnvelope> IWorkflowChainFactory.Create(string workflowName)
		{
			return _Scope.ResolveWorkflow(workflowName);
		}

		#endregion

		#region Constructors

		public TestEngFactory(IContainerScopeProvider scopeProvider)
		{
			_Container = scopeProvider;
		}

		#endregion

		#region Private Methods

		private ITestEnvelope CreateTestEnvelope(IBaseTest baseTest, IReadOnlyDictionary<string, string> context)
		{
			// Copying here means the envelope always receives a dictionary this factory created,
			// including through the public Create overload, which passes the caller's context
			// straight in.
			IReadOnlyDictionary<string, string> newContext = context.ToDictionary(entry => entry.Key, entry => entry.Value);

			var testMessage = _Scope.Resolve<ITestEnvelope>(
				new TypedParameter(typeof(IBaseTest), baseTest),
				new TypedParameter(typeof(IReadOnlyDictionary<string, string>), newContext)
			);

			return testMessage;
		}

		#endregion
	}
}

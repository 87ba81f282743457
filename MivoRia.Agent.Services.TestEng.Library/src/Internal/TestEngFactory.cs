/*
 * Creates test envelopes, processing queues, script messages and workflow chains by resolving them
 * from the container's global lifetime scope. Call arguments are passed on as typed or named
 * constructor parameters. The envelope overloads that start from a base test copy the caller's
 * context into a new dictionary for each test, so those envelopes do not share one mutable map.
 * Every resolve goes through the scope provider given to the constructor.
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
    internal class TestEngFactory:
        ITestEnvelopeFactory,
        ITestEnvelopeProcessingQueueFactory,
        ITransactionExecuteScriptMessageFactory,
        IWorkflowChainFactory
    {
        #region Members

        /// <summary>
        /// This is read on every use through _Scope, so the global scope is fetched from the
        /// provider at each resolve rather than cached.
        /// </summary>
        private IContainerScopeProvider _Container { get; set; }
        private ILifetimeScope _Scope => _Container.GlobalScope;

        /// <summary>
        /// ResolveOptional yields null when no directory is registered, and the parameter below
        /// then passes that null on to the resolved message.
        /// </summary>
        private IMicroserviceDirectory _MicroserviceDirectory => _Scope.ResolveOptional<IMicroserviceDirectory>();

        private TypedParameter _MicroserviceDirectoryParameter => new TypedParameter(typeof(IMicroserviceDirectory), _MicroserviceDirectory);

        #endregion

        #region Methods

        IList<ITestEnvelope> ITestEnvelopeFactory.Create(IList<IBaseTest> listTests, IReadOnlyDictionary<string, string> context)
        {
            IList<ITestEnvelope> listReturn = new List<ITestEnvelope>();

            foreach (var baseTest in listTests)
            {
                // A fresh copy for each test keeps one envelope's context changes from reaching
                // the others.
                var concreteContext = context.ToDictionary(entry => entry.Key, entry => entry.Value);
                var testEnvelope = _Scope.Resolve<ITestEnvelope>(new TypedParameter(typeof(IBaseTest), baseTest),
                                                                 new TypedParameter(typeof(IReadOnlyDictionary<string, string>), concreteContext));
                listReturn.Add(testEnvelope);
            }

            return listReturn;
        }

        IList<ITestEnvelope> ITestEnvelopeFactory.Create(IList<Tuple<IBaseTest, Exception>> listTestsWithEx, IReadOnlyDictionary<string, string> context)
        {
            var listReturn = new List<ITestEnvelope>();

            foreach (var (test, exception) in listTestsWithEx)
            {
                var concreteContext = context.ToDictionary(entry => entry.Key, entry => entry.Value);
                if (exception != null)
                {
                    // Dictionary.Add throws if the shared context already has this key. The value
                    // stored is the exception's type name, not its message.
                    concreteContext.Add("common.results.error.invalid-url", exception.GetType().Name);
                }

                // CreateTestEnvelope copies the context again, so the error entry added above
                // stays local to this test's envelope.
                var testEnvelope = CreateTestEnvelope(test, concreteContext);
                listReturn.Add(testEnvelope);
            }

            return listReturn;
        }

        public ITestEnvelope Create(IBaseTest baseTest, IReadOnlyDictionary<string, string> context)
        {
            return CreateTestEnvelope(baseTest, context);
        }

        public ITestEnvelope Create(ITestEnvelope envelope, IReadOnlyDictionary<string, string> context)
        {
            // The context is passed here without copying. The new envelope gets the old one's test
            // and then its results, through a cast that throws if the resolved envelope does not
            // implement ITestEnvelopeMutable.
            var newEnvelope = _Scope.Resolve<ITestEnvelope>(new TypedParameter(typeof(IBaseTest), envelope.Test),
                new TypedParameter(typeof(IReadOnlyDictionary<string, string>), context));
            ((ITestEnvelopeMutable)newEnvelope).TestResults = envelope.TestResults;

            return newEnvelope;
        }

        ITestEnvelopeProcessingQueue ITestEnvelopeProcessingQueueFactory.Create(TestProcessingQueueType type, MonitorSetId monitorSet, int maxDrains)
        {
            // The registration name is the enum member's name. maxDrains binds by parameter name,
            // so the queue constructor must use exactly that name.
            var key = type.ToString();
            var queue = _Scope.ResolveNamed<ITestEnvelopeProcessingQueue>(
                key,
                new TypedParameter(typeof(MonitorSetId), monitorSet),
                new NamedParameter("maxDrains", maxDrains)
            );

            return queue;
        }


        ITransactionExecuteScriptMessage ITransactionExecuteScriptMessageFactory.Create(ITestEnvelope testEnvelope)
        {
            return _Scope.Resolve<ITransactionExecuteScriptMessage>(_MicroserviceDirectoryParameter,
                new TypedParameter(typeof(ITestEnvelope), testEnvelope));
        }
        #endregion

        private ITestEnvelope CreateTestEnvelope(IBaseTest baseTest, IReadOnlyDictionary<string, string> context)
        {
            var concreteContext = context.ToDictionary(entry => entry.Key, entry => entry.Value);

            var testEnvelope = _Scope.Resolve<ITestEnvelope>(new TypedParameter(typeof(IBaseTest), baseTest),
                new TypedParameter(typeof(IReadOnlyDictionary<string, string>), concreteContext));

            return testEnvelope;
        }


        public TestEngFactory(IContainerScopeProvider scopeProvider)
        {
            _Container = scopeProvider;
        }

        /// <summary>
        /// Returns the workflow step resolved by name through ResolveWorkflow on the global scope.
        /// </summary>
        IWorkflowStep<ITestEnvelope> IWorkflowChainFactory.Create(string workflowName) => _Scope.ResolveWorkflow(workflowName);
    }
}

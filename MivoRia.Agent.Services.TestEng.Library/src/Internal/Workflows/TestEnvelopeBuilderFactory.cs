#region

using Autofac;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

#endregion


namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    /// <inheritdoc cref="ITestEnvelopeBuilderFactory" />
    internal class TestEnvelopeBuilderFactory : ITestEnvelopeBuilderFactory
    {

        protected ILifetimeScope    Scope { get; }

        public TestEnvelopeBuilderFactory(ILifetimeScope scope)
        {
            Scope = scope;
        }

        /// <inheritdoc />
        /// <summary>
        ///   Resolves ITestEnvelopeBuilder object from variety of dependencies passed on constructor.
        /// </summary>
        /// <returns>TestEnvelopeBuilder object</returns>
        public ITestEnvelopeBuilder Create()
        {
            // Each call resolves through the scope, so whether builders are shared depends on the
            // lifetime registered for ITestEnvelopeBuilder.
            var testEnvelopeBuilder = Scope.Resolve<ITestEnvelopeBuilder>();
            return testEnvelopeBuilder;
        }
    }
}

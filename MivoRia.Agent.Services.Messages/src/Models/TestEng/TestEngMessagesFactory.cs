/*
 * Builds test-engine messages by resolving them from the Autofac scope with the caller's values as
 * typed parameters. Nothing is checked here, so nulls reach the resolved constructors as given.
 */
using Autofac;

using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;

namespace MivoRia.Agent.Services.Messages.Models.TestEng;

internal class TestEngMessagesFactory : IExecuteTestMessageFactory, ITestResultAvailableMessageFactory
{
    protected ILifetimeScope Scope { get; }

    public TestEngMessagesFactory(ILifetimeScope globalScope) => Scope = globalScope;

    IExecuteTestMessage IExecuteTestMessageFactory.Create(MicroserviceAddress destination, ITestEnvelope testEnvelope)
    {
        return Scope.Resolve<IExecuteTestMessage>(new TypedParameter(destination.GetType(), destination), new TypedParameter(typeof(ITestEnvelope), testEnvelope));
    }

    ITestResultAvailableMessage ITestResultAvailableMessageFactory.Create(MicroserviceAddress destination, ITestEnvelope testEnvelope, string? statusMessage)
    {
        // A typed string parameter matches by type, so statusMessage fills any string parameter of
        // the chosen constructor; parameters left uncovered, such as a directory, fall to the
        // container.
        return Scope.Resolve<ITestResultAvailableMessage>(new TypedParameter(destination.GetType(), destination), new TypedParameter(typeof(ITestEnvelope), testEnvelope), new TypedParameter(typeof(string), statusMessage));
    }
}

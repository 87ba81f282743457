/*
 * Returns the IRuleSet registered in the Autofac scope under the given monitor type flag.
 */
using Autofac;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class DebugOnErrorRuleSetFactory : IDebugOnErrorRuleSetFactory
{
    protected ILifetimeScope Scope { get; }

    public DebugOnErrorRuleSetFactory(ILifetimeScope scope)
    {
        Scope = scope;
    }

    public IRuleSet Create(AvailableMonitorTypeFlags testMonitorType)
    {
        // Autofac matches the key by equality, so a combined flags value or an unregistered type
        // has no registration and the call throws.
        return Scope.ResolveKeyed<IRuleSet>(testMonitorType);
    }
}
